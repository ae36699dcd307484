/*
 * Holds the current run's stage, score and playing flag, plus a gallery-unlocked flag mirrored in
 * PlayerPrefs, in a single instance that persists across scene loads. Later copies destroy
 * themselves. Awake reads the flag from storage, and UnlockGallery saves it.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    private const string GalleryUnlockedKey = "GalleryUnlocked";

    public int currentScore { get; private set; }
    public int currentStage { get; private set; } = 1;
    public bool isPlaying { get; private set; }
    public bool isGalleryUnlocked { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        LoadGalleryStatus();
    }

    public void StartGame()
    {
        currentStage = 1;
        currentScore = 0;
        isPlaying = true;
    }

    public void AddScore(int amount)
    {
        currentScore += amount;
    }

    /// <summary>
    /// Starting a stage resets the score, so scores count per stage rather than across the whole
    /// run.
    /// </summary>
    public void StartStage(int stage)
    {
        currentStage = stage;
        currentScore = 0;
    }

    public void EndGame()
    {
        isPlaying = false;
    }

    /// <summary>
    /// 体験版かどうか
    /// </summary>
    public bool IsTaikenban()
    {
        // When no GameSettings instance exists, the game is treated as the full version.
        return GameSettings.Instance != null &&
               GameSettings.Instance.taikenban;
    }

    /// <summary>
    /// ギャラリー解放
    /// </summary>
    public void UnlockGallery()
    {
        isGalleryUnlocked = true;

        PlayerPrefs.SetInt(GalleryUnlockedKey, 1);
        PlayerPrefs.Save();
    }

    private void LoadGalleryStatus()
    {
        isGalleryUnlocked = PlayerPrefs.GetInt(GalleryUnlockedKey, 0) == 1;
    }

    public bool IsGalleryUnlocked()
    {
        return isGalleryUnlocked;
    }
}
