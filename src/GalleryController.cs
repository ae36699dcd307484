/*
 * Plays the clear video with its music, voice and sound effect, but only after the gallery has
 * been unlocked in PlayerPrefs; otherwise it sends the player back to Title. When the video
 * reaches its end, or when ReturnToTitle is called, the shared audio is stopped and Title loads.
 * The end-of-video handler is removed again in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class GalleryController : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private VideoClip clearVideo;

    [Header("Voice")]
    [SerializeField] private AudioClip clearVoice;

    [Header("BGM")]
    [SerializeField] private AudioClip clearBGM;

    [Header("SE")]
    [SerializeField] private AudioClip clearSE;

    private void Start()
    {
        // Reads the same key that GameManager.UnlockGallery writes, so this check works even when
        // no GameManager exists in the session.
        if (PlayerPrefs.GetInt("GalleryUnlocked", 0) != 1)
        {
            Debug.Log("ギャラリーはまだ解放されていません。Titleへ戻ります。");
            SceneManager.LoadScene("Title");
            return;
        }
        if (videoPlayer != null)
        {
            videoPlayer.loopPointReached += OnVideoFinished;
        }

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayBGM(clearBGM);
            AudioManager.Instance.PlayVoice(clearVoice);
            AudioManager.Instance.PlaySE(clearSE);
        }
        if (videoPlayer != null && clearVideo != null)
        {
            videoPlayer.clip = clearVideo;
            videoPlayer.isLooping = false;
            videoPlayer.Play();

            Debug.Log("ギャラリー：clear.mp4を再生します");
        }
        else
        {
            Debug.LogError("VideoPlayer または clear.mp4 が設定されていません。");
        }
    }

    private void OnVideoFinished(VideoPlayer vp)
    {
        Debug.Log("ギャラリー動画終了 → Titleへ戻ります");

        // The AudioManager outlives this scene, so without this step the looping clear BGM would
        // carry on into Title.
        StopGalleryAudio();
        SceneManager.LoadScene("Title");
    }

    public void ReturnToTitle()
    {
        Debug.Log("GalleryからTitleへ戻ります");

        StopGalleryAudio();

        if (videoPlayer != null)
        {
            videoPlayer.Stop();
        }

        SceneManager.LoadScene("Title");
    }

    private void StopGalleryAudio()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.StopBGM();
            AudioManager.Instance.StopVoice();
            AudioManager.Instance.StopSE();
        }
    }

    private void OnDestroy()
    {
        if (videoPlayer != null)
        {
            videoPlayer.loopPointReached -= OnVideoFinished;
        }
    }
}
