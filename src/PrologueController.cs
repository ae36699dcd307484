/*
 * Fades out any playing music over one second, starts the prologue voice, and loads Stage1 when
 * the video reaches its end.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class PrologueController : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;

    [SerializeField] private AudioClip prologueVoice;

    private void Start()
    {
        // Play is not called here, so playback depends on the VideoPlayer's own settings.
        videoPlayer.loopPointReached += OnVideoFinished;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.FadeOutBGM(1f);
            AudioManager.Instance.PlayVoice(prologueVoice);
        }
    }

    private void OnVideoFinished(VideoPlayer vp)
    {
        Debug.Log("prol.mp4終了 → Stage1へ移動します");

        SceneManager.LoadScene("Stage1");
    }
}
