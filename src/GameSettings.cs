/*
 * Holds Inspector-tuned values for the build mode and for each stage's goal score, time limit and
 * display name, shared through a single instance that survives scene loads. taikenban decides
 * whether a run ends after the first interlude. When no instance exists, GameManager and
 * Inter1Controller treat the game as the full version.
 */
using UnityEngine;

public class GameSettings : MonoBehaviour
{
    public static GameSettings Instance { get; private set; }

    [Header("Game Mode")]
    [Tooltip("true = 体験版 / false = 完全版")]
    public bool taikenban = true;

    [Header("Stage Settings")]
    [Tooltip("ゲームのステージ数")]
    public int stageCount = 4;

    [Header("Stage Score")]
    [Tooltip("Stage 1のクリア必要スコア")]
    public int stage1RequiredScore = 150;

    [Tooltip("Stage 2のクリア必要スコア")]
    public int stage2RequiredScore = 250;

    [Tooltip("Stage 3のクリア必要スコア")]
    public int stage3RequiredScore = 400;

    [Tooltip("Stage 4のクリア必要スコア")]
    public int stage4RequiredScore = 600;

    [Header("Stage Time")]
    [Tooltip("Stage 1の制限時間（秒）")]
    public int stage1TimeLimit = 60;

    [Tooltip("Stage 2の制限時間（秒）")]
    public int stage2TimeLimit = 60;

    [Tooltip("Stage 3の制限時間（秒）")]
    public int stage3TimeLimit = 70;

    [Tooltip("Stage 4の制限時間（秒）")]
    public int stage4TimeLimit = 90;

    [Header("Stage Names")]
    [Tooltip("Stage 1の表示名")]
    public string stage1Name = "STAGE 1";

    [Tooltip("Stage 2の表示名")]
    public string stage2Name = "STAGE 2";

    [Tooltip("Stage 3の表示名")]
    public string stage3Name = "STAGE 3";

    [Tooltip("Stage 4の表示名")]
    public string stage4Name = "STAGE 4";

    [Header("Game Resolution")]
    public int screenWidth = 1920;
    public int screenHeight = 1080;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
