/*
 * Plays the second interlude video with its voice line and shows the next-stage button only after
 * the video ends. The button's handler hides the button again and loads Stage3, with no demo
 * check.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Inter2Controller : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private Button nextStageButton;

    [Header("Voice")]
    [SerializeField] private AudioClip inter2Voice;

    private void Start()
    {
        if (nextStageButton != null)
        {
            nextStageButton.gameObject.SetActive(false);
        }

        // videoPlayer is used without a null check, so it has to be set in the Inspector.
        videoPlayer.loopPointReached += OnVideoFinished;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayVoice(inter2Voice);
        }

        videoPlayer.Play();
    }

    private void OnVideoFinished(VideoPlayer vp)
    {
        Debug.Log("Inter2動画終了");

        if (nextStageButton != null)
        {
            nextStageButton.gameObject.SetActive(true);
        }
    }

    public void NextStage()
    {
        Debug.Log("Stage3へ移動します");

        if (nextStageButton != null)
        {
            nextStageButton.gameObject.SetActive(false);
        }

        SceneManager.LoadScene("Stage3");
    }
}
