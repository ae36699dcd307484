/*
 * Starts the clear music, voice line and sound effect through the shared AudioManager, and returns
 * to Title when the reward video reaches its end. The video is not started here, and the
 * end-of-video handler is removed again in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class RewardController : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;

    [Header("Voice")]
    [SerializeField] private AudioClip clearVoice;

    [Header("BGM")]
    [SerializeField] private AudioClip clearBGM;

    [Header("SE")]
    [SerializeField] private AudioClip clearSE;

    private void Start()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayBGM(clearBGM);
        }
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayVoice(clearVoice);
        }
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySE(clearSE);
        }

        if (videoPlayer != null)
        {
            videoPlayer.loopPointReached += OnVideoFinished;
        }
    }

    private void OnVideoFinished(VideoPlayer vp)
    {
        Debug.Log("ご褒美ダンス終了 → Titleへ戻ります");

        // The clear BGM is not stopped before leaving, so it keeps playing into Title unless
        // another clip replaces it.
        SceneManager.LoadScene("Title");
    }

    private void OnDestroy()
    {
        if (videoPlayer != null)
        {
            videoPlayer.loopPointReached -= OnVideoFinished;
        }
    }
}
