/*
 * Runs a timed scoring round that ends either in a clear screen or a move to GameOver. Start reads
 * the target score and limit (falling back to 600 and 90), hides the next-stage button, loops the
 * idle video and starts a title countdown, after which a coroutine takes one second off the clock
 * per tick. Judgments from TimingSliderController arrive at ShowJudgment, which passes them to
 * AddScore; reaching the target plays a clear sound, records the gallery unlock, pauses the video
 * and shows the button whose NextStage handler loads Reward. Reaction methods stop the slider and
 * play a one-shot clip, and OnVideoFinished restarts the idle loop and slider.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;
using UnityEngine.SceneManagement;

public class Stage4Controller : MonoBehaviour
{
    [SerializeField] private TMP_Text stageText;
    [SerializeField] private TMP_Text countdownText;
    [SerializeField] private TMP_Text judgmentText;
    [SerializeField] private TMP_Text scoreText;
    [SerializeField] private TMP_Text timerText;

    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private VideoClip idleVideo;
    [SerializeField] private VideoClip reactionVideoA;
    [SerializeField] private VideoClip reactionVideoB;
    [SerializeField] private VideoClip reactionVideoC;

    [SerializeField] private TimingSliderController timingSliderController;
    /// <summary>
    /// Hidden in Start and shown only by StageClear; its handler is NextStage.
    /// </summary>
    [SerializeField] private Button nextStageButton;

    [Header("Stage 4 Voice")]
    [SerializeField] private AudioClip voice1;
    [SerializeField] private AudioClip voice2;
    [SerializeField] private AudioClip voice3;
    [SerializeField] private AudioClip voice4;
    [SerializeField] private AudioClip voice5;
    [Header("BGM")]
    [SerializeField] private AudioClip mainBGM;

    [Header("SE")]
    [SerializeField] private AudioClip touchSE;
    /// <summary>
    /// Played once when the target is reached, before the stage texts change.
    /// </summary>
    [SerializeField] private AudioClip stageClearSE;

    /// <summary>
    /// Blocks new reactions while a clip plays; StageClear and TimeUp also set it so nothing plays
    /// after the end.
    /// </summary>
    private bool isReactionPlaying = false;
    /// <summary>
    /// Each end flag is set once, and StageClear and TimeUp each check both, so only one outcome
    /// can happen.
    /// </summary>
    private bool isStageClear = false;
    private bool isTimeUp = false;
    private int score = 0;
    private int greatCombo = 0;

    /// <summary>
    /// Filled in Start from GameSettings; remainingTime is the value the coroutine counts down and
    /// the timer text shows.
    /// </summary>
    private int requiredScore;
    private int timeLimit;
    private int remainingTime;

    void Start()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayBGM(mainBGM);
        }

        if (GameSettings.Instance != null)
        {
            requiredScore = GameSettings.Instance.stage4RequiredScore;
            timeLimit = GameSettings.Instance.stage4TimeLimit;
        }
        else
        {
            // GameSettingsがない場合の保険
            requiredScore = 600;
            timeLimit = 90;
        }

        // The idle loop raises this event at each wrap too; OnVideoFinished reacts only to
        // reaction clips.
        videoPlayer.loopPointReached += OnVideoFinished;

        // Hidden before play so it cannot be pressed until the target is reached.
        if (nextStageButton != null)
        {
            nextStageButton.gameObject.SetActive(false);
        }

        videoPlayer.isLooping = true;
        videoPlayer.clip = idleVideo;
        videoPlayer.Play();

        if (judgmentText != null)
        {
            judgmentText.text = "";
        }

        // Starting values are set before the texts are drawn, e.g. TIME: 90 and TENSION: 0 with no
        // settings.
        score = 0;
        greatCombo = 0;
        isStageClear = false;
        isReactionPlaying = false;
        isTimeUp = false;
        remainingTime = timeLimit;
        UpdateTimerText();
        UpdateScoreText();

        StartCoroutine(StartSequence());
    }

    IEnumerator StartSequence()
    {
        if (GameSettings.Instance != null)
        {
            stageText.text = GameSettings.Instance.stage4Name;
        }
        else
        {
            stageText.text = "STAGE 4";
        }

        // 2 s of title, three one-second numbers and 0.7 s of START!, so the clock starts 5.7 s
        // after Start.
        yield return new WaitForSeconds(2f);

        countdownText.text = "3";
        yield return new WaitForSeconds(1f);

        countdownText.text = "2";
        yield return new WaitForSeconds(1f);

        countdownText.text = "1";
        yield return new WaitForSeconds(1f);

        countdownText.text = "START!";
        yield return new WaitForSeconds(0.7f);

        countdownText.text = "";
        stageText.text = "";

        StartCoroutine(TimerCoroutine());
    }

    IEnumerator TimerCoroutine()
    {
        // With timeLimit 90 the loop runs 90 times; a limit of zero or less skips it and times out
        // as soon as the countdown ends.
        while (remainingTime > 0 && !isStageClear && !isTimeUp)
        {
            yield return new WaitForSeconds(1f);

            // Re-checked after each wait so that an end reached mid-second does not change the
            // displayed time.
            if (isStageClear || isTimeUp)
            {
                yield break;
            }

            remainingTime--;
            UpdateTimerText();
        }

        // The loop can also end on a flag; this guard keeps a cleared stage from timing out.
        if (remainingTime <= 0 && !isStageClear)
        {
            TimeUp();
        }
    }

    void UpdateTimerText()
    {
        if (timerText != null)
        {
            timerText.text = "TIME: " + remainingTime.ToString();
        }
    }

    void TimeUp()
    {
        if (isTimeUp || isStageClear)
        {
            return;
        }

        isTimeUp = true;
        Debug.Log("STAGE 4 TIME UP!");

        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        // Blocks reactions until GameOver loads, and the cancel stops a pending hide from firing
        // afterwards.
        isReactionPlaying = true;
        CancelInvoke(nameof(HideJudgment));

        if (judgmentText != null) judgmentText.text = "";

        // Freezes the current frame instead of clearing the video before the scene change.
        videoPlayer.Pause();

        if (stageText != null) stageText.text = "";
        if (countdownText != null) countdownText.text = "";

        // The RetryScene key tells a later scene which stage to reload; Save writes it out before
        // leaving.
        PlayerPrefs.SetString("RetryScene", "Stage4");
        PlayerPrefs.Save();

        Debug.Log("GameOverシーンへ移動します。リトライ先：Stage4");

        SceneManager.LoadScene("GameOver");
    }

    /// <summary>
    /// Same checks as PlayReaction; B and C differ only in the clip passed.
    /// </summary>
    public void PlayReactionA()
    {
        if (isReactionPlaying || isStageClear || isTimeUp)
        {
            return;
        }

        PlayReaction(reactionVideoA);
    }

    public void PlayReactionB()
    {
        if (isReactionPlaying || isStageClear || isTimeUp)
        {
            return;
        }

        PlayReaction(reactionVideoB);
    }

    public void PlayReactionC()
    {
        if (isReactionPlaying || isStageClear || isTimeUp)
        {
            return;
        }

        PlayReaction(reactionVideoC);
    }

    void PlayReaction(VideoClip reactionVideo)
    {
        if (isReactionPlaying || isStageClear || isTimeUp)
        {
            return;
        }

        // A missing clip logs and returns before any flag is set, so the slider keeps moving.
        if (reactionVideo == null)
        {
            Debug.LogError("リアクション動画が設定されていません。");
            return;
        }

        // Set first so a second call in the same frame is refused.
        isReactionPlaying = true;

        if (AudioManager.Instance != null) AudioManager.Instance.PlaySE(touchSE);

        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        // ボイスをランダム再生
        PlayRandomVoice();

        // Non-looping so the clip ends once and OnVideoFinished runs.
        videoPlayer.isLooping = false;
        videoPlayer.clip = reactionVideo;
        videoPlayer.Play();
    }
    void PlayRandomVoice()
    {
        AudioClip[] voices =
        {
        voice1,
        voice2,
        voice3,
        voice4,
        voice5
    };

        // The int overload of Random.Range excludes its upper bound, giving indexes 0 to 4.
        AudioClip selectedVoice = voices[Random.Range(0, voices.Length)];

        // An empty slot skips only the voice; the reaction clip still plays.
        if (selectedVoice == null)
        {
            Debug.LogWarning("Stage4のボイスが設定されていません。");
            return;
        }

        if (AudioManager.Instance != null) AudioManager.Instance.PlayVoice(selectedVoice);
    }

    void OnVideoFinished(VideoPlayer vp)
    {
        // A wrap of the idle clip also arrives here and is ignored by this clip check.
        if (vp.clip == reactionVideoA || vp.clip == reactionVideoB || vp.clip == reactionVideoC)
        {
            isReactionPlaying = false;

            // After the stage ends the reaction flag is dropped but the idle loop and slider stay
            // off.
            if (!isStageClear && !isTimeUp)
            {
                videoPlayer.isLooping = true;
                videoPlayer.clip = idleVideo;
                videoPlayer.Play();

                if (timingSliderController != null)
                {
                    timingSliderController.RestartSlider();
                }
            }
        }
    }

    public void ShowJudgment(string judgment)
    {
        Debug.Log("ShowJudgment呼び出し: " + judgment);

        // Without the text the judgment is neither shown nor scored.
        if (judgmentText == null)
        {
            Debug.LogError("Judgment Text が設定されていません。");
            return;
        }

        judgmentText.text = judgment;

        AddScore(judgment);

        // Each judgment restarts the 0.7 s delay so an earlier timer cannot clear a newer
        // judgment.
        CancelInvoke(nameof(HideJudgment));
        Invoke(nameof(HideJudgment), 0.7f);
    }

    public void AddScore(string judgment)
    {
        if (isStageClear || isTimeUp)
        {
            return;
        }

        // GREAT adds twice the run length, so runs of 1, 2 and 3 add 2, 4 and 6.
        if (judgment == "GREAT!")
        {
            greatCombo++;
            int bonus = greatCombo * 2;
            score += bonus;

            Debug.Log("GREAT COMBO: " + greatCombo + " / +" + bonus);
        }
        else if (judgment == "GOOD!")
        {
            score += 1;
            greatCombo = 0;
        }
        else if (judgment == "PERFECT!")
        {
            // Multiplies the whole score by 1.2 and rounds: 50 becomes 60, 7 becomes 8 (from 8.4
            // rounded down), 0 stays 0.
            score = Mathf.RoundToInt(score * 1.2f);
            greatCombo = 0;
        }
        else if (judgment == "MISS")
        {
            // MISS only breaks the GREAT run; an unknown string leaves score and run as they are.
            greatCombo = 0;
        }

        UpdateScoreText();

        Debug.Log("現在のスコア: " + score);

        CheckStageClear();
    }

    void CheckStageClear()
    {
        if (isStageClear || isTimeUp)
        {
            return;
        }

        // The target is met at or above requiredScore, e.g. 600 with the fallback.
        if (score >= requiredScore)
        {
            StageClear();
        }
    }

    void StageClear()
    {
        isStageClear = true;

        // Clear sound plays as soon as the target is reached.
        if (AudioManager.Instance != null ) AudioManager.Instance.PlaySE(stageClearSE);

        // ギャラリーのロックを解除
        PlayerPrefs.SetInt("GalleryUnlocked", 1);
        // The unlock stays set in PlayerPrefs across later sessions.
        PlayerPrefs.Save();

        Debug.Log("STAGE 4 CLEAR!");

        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        // Blocks reactions after the clear; the button is now the only way forward.
        isReactionPlaying = true;
        CancelInvoke(nameof(HideJudgment));

        if (judgmentText != null) judgmentText.text = "";
        if (stageText != null) stageText.text = "STAGE CLEAR";
        if (countdownText != null) countdownText.text = "";

        // Unlike stage 3 the scene does not change here; the video freezes and the button waits
        // for NextStage.
        videoPlayer.Pause();

        if (nextStageButton != null)
        {
            nextStageButton.gameObject.SetActive(true);
        }
    }

    void UpdateScoreText()
    {
        if (scoreText != null)
        {
            scoreText.text =
                "<size=50>TENSION:</size> " +
                "<size=70>" + score + "</size>";
        }
    }

    void HideJudgment()
    {
        if (judgmentText != null)
        {
            judgmentText.text = "";
        }
    }

    /// <summary>
    /// Hides the button before loading so it cannot be pressed twice while Reward loads.
    /// </summary>
    public void NextStage()
    {
        Debug.Log("Stage 4クリア → ご褒美ダンスへ移動します");

        if (nextStageButton != null)
        {
            nextStageButton.gameObject.SetActive(false);
        }

        SceneManager.LoadScene("Reward");
    }
}
