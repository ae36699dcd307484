/*
 * Plays the first interlude video with its voice line and keeps the next-stage button hidden until
 * the video reaches its end. Pressing the button loads DemoEnd in the demo build or Stage2 in the
 * full version.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Inter1Controller : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private Button nextStageButton;

    [Header("Voice")]
    [SerializeField] private AudioClip inter1Voice;

    private void Start()
    {
        if (nextStageButton != null)
        {
            nextStageButton.gameObject.SetActive(false);
        }

        // Unlike nextStageButton, videoPlayer is used without a null check, so it has to be
        // assigned in the Inspector.
        videoPlayer.loopPointReached += OnVideoFinished;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayVoice(inter1Voice);
        }

        videoPlayer.Play();
    }

    private void OnVideoFinished(VideoPlayer vp)
    {
        Debug.Log("Inter1動画終了");

        if (nextStageButton != null)
        {
            nextStageButton.gameObject.SetActive(true);
        }
    }

    public void NextStage()
    {
        // Reads GameSettings directly rather than through GameManager, so the demo flag is
        // followed even when no GameManager exists.
        if (GameSettings.Instance != null && GameSettings.Instance.taikenban)
        {
            Debug.Log("体験版モード：DemoEndへ移動します。");

            if (nextStageButton != null)
            {
                nextStageButton.gameObject.SetActive(false);
            }

            SceneManager.LoadScene("DemoEnd");
            return;
        }

        Debug.Log("製品版モード：Stage2へ移動します。");

        if (nextStageButton != null)
        {
            nextStageButton.gameObject.SetActive(false);
        }

        SceneManager.LoadScene("Stage2");
    }
}
