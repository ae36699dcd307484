/*
 * Plays the game-over video, voice and sound effect when the scene starts, and offers two exits.
 * Retry loads the scene name stored under RetryScene, and ReturnToTitle loads Title.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class GameOverController : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private VideoClip gameOverVideo;

    [Header("Voice")]
    [SerializeField] private AudioClip gameOverVoice;

    [Header("SE")]
    [SerializeField] private AudioClip gameOverSE;

    private void Start()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayVoice(gameOverVoice);
            AudioManager.Instance.PlaySE(gameOverSE);
        }
        if (videoPlayer != null && gameOverVideo != null)
        {
            videoPlayer.clip = gameOverVideo;
            videoPlayer.isLooping = false;
            videoPlayer.Play();

            Debug.Log("Game Over：gover.mp4を再生します");
        }
        else
        {
            Debug.LogError("VideoPlayer または gover.mp4 が設定されていません。");
        }
    }

    public void Retry()
    {
        // Falls back to Stage1 when no scene name has been stored. The stored name is loaded as it
        // is, so it has to name a scene in the build.
        string retryScene = PlayerPrefs.GetString("RetryScene", "Stage1");

        Debug.Log("リトライ：" + retryScene);

        SceneManager.LoadScene(retryScene);
    }

    public void ReturnToTitle()
    {
        Debug.Log("Game OverからTitleへ戻ります");

        SceneManager.LoadScene("Title");
    }
}
