/*
 * Moves between scenes by name from one persistent instance. The names are public fields, so they
 * can be changed in the Inspector without touching the loading code. StageClear sends a cleared
 * stage to its interlude, or, after stage 4, unlocks the gallery and loads Reward. InterFinished
 * sends a finished interlude to the next stage, and in the demo build the game ends after the
 * first interlude.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameSceneManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in the first instance's Awake. Duplicates from later scenes are destroyed, so the
    /// first instance's name fields stay in effect.
    /// </summary>
    public static GameSceneManager Instance { get; private set; }

    [Header("Scene Names")]
    public string titleScene = "Title";
    public string prologueScene = "Prologue";

    public string stage1Scene = "Stage1";
    public string inter1Scene = "Inter1";
    public string stage2Scene = "Stage2";
    public string inter2Scene = "Inter2";
    public string stage3Scene = "Stage3";
    public string inter3Scene = "Inter3";
    public string stage4Scene = "Stage4";

    public string rewardScene = "Reward";
    public string galleryScene = "Gallery";
    public string gameOverScene = "GameOver";
    public string demoEndScene = "DemoEnd";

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

    // ==========================================
    // 基本シーン遷移
    // ==========================================

    public void LoadTitle()
    {
        SceneManager.LoadScene(titleScene);
    }

    public void LoadPrologue()
    {
        SceneManager.LoadScene(prologueScene);
    }

    /// <summary>
    /// Only stages 1 to 4 load a scene; any other number logs a warning and leaves the current
    /// scene in place.
    /// </summary>
    public void LoadStage(int stage)
    {
        switch (stage)
        {
            case 1:
                SceneManager.LoadScene(stage1Scene);
                break;

            case 2:
                SceneManager.LoadScene(stage2Scene);
                break;

            case 3:
                SceneManager.LoadScene(stage3Scene);
                break;

            case 4:
                SceneManager.LoadScene(stage4Scene);
                break;

            default:
                Debug.LogWarning("存在しないステージです: " + stage);
                break;
        }
    }

    /// <summary>
    /// Interludes sit only between stages, so only 1 to 3 are valid; 0 or 4 just logs a warning.
    /// </summary>
    public void LoadInter(int inter)
    {
        switch (inter)
        {
            case 1:
                SceneManager.LoadScene(inter1Scene);
                break;

            case 2:
                SceneManager.LoadScene(inter2Scene);
                break;

            case 3:
                SceneManager.LoadScene(inter3Scene);
                break;

            default:
                Debug.LogWarning("存在しないInterです: " + inter);
                break;
        }
    }

    public void LoadReward()
    {
        SceneManager.LoadScene(rewardScene);
    }

    public void LoadGallery()
    {
        SceneManager.LoadScene(galleryScene);
    }

    public void LoadGameOver()
    {
        SceneManager.LoadScene(gameOverScene);
    }

    public void LoadDemoEnd()
    {
        SceneManager.LoadScene(demoEndScene);
    }

    // ==========================================
    // ステージクリア処理
    // ==========================================
    public void StageClear(int stage)
    {
        // Without a GameManager no transition happens at all, even for stages 1 to 3, which do not
        // otherwise use it.
        if (GameManager.Instance == null)
        {
            Debug.LogWarning("GameManagerが存在しません。");
            return;
        }

        // 現在クリアしたステージに対応するInterへ移動
        if (stage == 1) // Stage1クリア
        {
            LoadInter(1);
        }
        else if (stage == 2) // Stage2クリア
        {
            LoadInter(2);
        }
        else if (stage == 3) // Stage3クリア
        {
            LoadInter(3);
        }
        else if (stage == 4) // Stage4クリア
        {
            // The unlock is saved before leaving, so the Gallery scene's PlayerPrefs check already
            // sees it.
            GameManager.Instance.UnlockGallery();
            LoadReward();
        }
        else
        {
            Debug.LogWarning("存在しないステージです: " + stage);
        }
    }

    // ==========================================
    // Inter終了処理
    // ==========================================
    public void InterFinished(int inter)
    {
        if (inter == 1) // Inter1終了後にStage2へ移動
        {
            // In the demo build the player stops after the first interlude. Without a GameManager
            // this check is skipped and Stage 2 loads.
            if (GameManager.Instance != null &&
                GameManager.Instance.IsTaikenban())
            {
                EndDemo();
                return;
            }

            LoadStage(2);
        }
        else if (inter == 2) // Inter2終了後にStage3へ移動
        {
            LoadStage(3);
        }
        else if (inter == 3) // Inter3終了後にStage4へ移動
        {
            LoadStage(4);
        }
        else
        {
            Debug.LogWarning("存在しないInterです: " + inter);
        }
    }

    private void EndDemo()
    {
        Debug.Log("体験版終了");
        LoadDemoEnd();
    }
}
