/*
 * Runs one timed scoring round. Start plays the BGM, reads the target score and time limit (or
 * uses fixed fallbacks), loops the idle video and runs a title countdown before a one-second timer
 * coroutine begins. TimingSliderController passes each tap's judgment to ShowJudgment, which shows
 * it and hands it to AddScore. Reaching requiredScore loads the Inter3 scene; the timer hitting
 * zero stores Stage3 as the retry scene and loads GameOver. The public reaction methods stop the
 * slider and play a touch sound, a random voice and a one-shot clip, and OnVideoFinished later
 * restores the idle loop and restarts the slider.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;
using UnityEngine.SceneManagement;

public class Stage3Controller : MonoBehaviour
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

    [Header("Stage 3 Voice")]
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
    /// Set while a reaction clip plays and also when the stage ends, so PlayReaction refuses new
    /// reactions; only OnVideoFinished clears it.
    /// </summary>
    private bool isReactionPlaying = false;
    /// <summary>
    /// End flags: each is set once, by StageClear or TimeUp, and both of those methods check both
    /// flags, so at most one outcome runs.
    /// </summary>
    private bool isStageClear = false;
    private bool isTimeUp = false;
    private int score = 0;
    private int greatCombo = 0;
    /// <summary>
    /// Target and limit are filled in Start; remainingTime counts down from timeLimit once per
    /// second after the countdown.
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
            requiredScore = GameSettings.Instance.stage3RequiredScore;
            timeLimit = GameSettings.Instance.stage3TimeLimit;
        }
        else
        {
            // GameSettingsがない場合の保険
            requiredScore = 400;
            timeLimit = 70;
        }

        // Subscribed once here; the looping idle clip also raises this event each time it wraps,
        // and OnVideoFinished filters that out by checking the clip.
        videoPlayer.loopPointReached += OnVideoFinished;

        videoPlayer.isLooping = true;
        videoPlayer.clip = idleVideo;
        videoPlayer.Play();

        if (judgmentText != null)
        {
            judgmentText.text = "";
        }

        // Resets the round's state before the first UI refresh, so the texts show starting values,
        // e.g. TIME: 70 when no settings exist.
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
            stageText.text = GameSettings.Instance.stage3Name;
        }
        else
        {
            stageText.text = "STAGE 3";
        }
        

        // Title shows alone for 2 s, then 3, 2 and 1 for a second each and START! for 0.7 s, 5.7 s
        // in all before the clock starts.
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
        // Ticks once per second; with timeLimit 70 the body runs 70 times and exits at zero. A
        // limit of zero or less skips the loop and goes straight to TimeUp.
        while (remainingTime > 0 && !isStageClear && !isTimeUp)
        {
            yield return new WaitForSeconds(1f);

            // Re-checked after the wait so that a clear or time-up during that second does not
            // take another second off the display.
            if (isStageClear || isTimeUp)
            {
                yield break;
            }

            remainingTime--;
            UpdateTimerText();
        }

        // The loop can also end through a flag change; this guard keeps a cleared stage from
        // timing out as well.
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
        // Makes the method run at most once and never after a clear.
        if (isTimeUp || isStageClear)
        {
            return;
        }

        isTimeUp = true;
        Debug.Log("STAGE 3 TIME UP!");

        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        // Marking a reaction as playing blocks PlayReaction until the GameOver scene replaces this
        // one.
        isReactionPlaying = true;
        // Drops a pending hide so no delayed call touches the judgment text after it is cleared
        // here.
        CancelInvoke(nameof(HideJudgment));

        if (judgmentText != null) judgmentText.text = "";
        if (stageText != null) stageText.text = "";
        if (countdownText != null) countdownText.text = "";

        // Stores under the RetryScene key which scene a retry should load, and writes it out
        // before leaving.
        PlayerPrefs.SetString("RetryScene", "Stage3");
        PlayerPrefs.Save();

        Debug.Log("GameOverシーンへ移動します。リトライ先：Stage3");

        SceneManager.LoadScene("GameOver");
    }

    /// <summary>
    /// Checks the same flags as PlayReaction before passing its clip; B and C differ only in the
    /// clip they pass.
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

        // A missing clip logs an error and returns before isReactionPlaying is set, so the slider
        // is not stopped.
        if (reactionVideo == null)
        {
            Debug.LogError("リアクション動画が設定されていません。");
            return;
        }

        // Set before any audio or video work so a second call in the same frame is rejected.
        isReactionPlaying = true;

        if (AudioManager.Instance != null) AudioManager.Instance.PlaySE(touchSE);

        // The slider stays stopped for the length of the clip; OnVideoFinished restarts it.
        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        // ボイスをランダム再生
        PlayRandomVoice();

        // Looping is turned off so the clip ends and raises loopPointReached.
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

        // Random.Range with int bounds excludes the upper bound, so any index from 0 to 4 can be
        // drawn.
        AudioClip selectedVoice = voices[Random.Range(0, voices.Length)];

        // An unassigned slot is only warned about; the reaction video still plays without a voice.
        if (selectedVoice == null)
        {
            Debug.LogWarning("Stage3のボイスが設定されていません。");
            return;
        }

        if (AudioManager.Instance != null) AudioManager.Instance.PlayVoice(selectedVoice);
    }

    void OnVideoFinished(VideoPlayer vp)
    {
        // Only the end of a reaction clip counts; a wrap of the idle clip falls through without
        // changing anything.
        if (vp.clip == reactionVideoA || vp.clip == reactionVideoB || vp.clip == reactionVideoC)
        {
            isReactionPlaying = false;

            // After a clear or time-up the flag is still dropped, but the idle loop and slider are
            // not restarted.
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

        // With no judgment text the method returns before AddScore, so the tap is not scored at
        // all.
        if (judgmentText == null)
        {
            Debug.LogError("Judgment Text が設定されていません。");
            return;
        }

        judgmentText.text = judgment;

        AddScore(judgment);

        // Each judgment restarts the 0.7 s hide delay, so a quick second tap is not cleared early
        // by the first tap's timer.
        CancelInvoke(nameof(HideJudgment));
        Invoke(nameof(HideJudgment), 0.7f);
    }

    public void AddScore(string judgment)
    {
        if (isStageClear || isTimeUp)
        {
            return;
        }

        // GREAT adds twice the current run length: three in a row give 2, 4 and 6, for 12 in
        // total.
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
            // PERFECT scales the whole score by 1.2 and rounds: 10 becomes 12, 3 becomes 4 (from
            // 3.6), and 0 stays 0.
            score = Mathf.RoundToInt(score * 1.2f);
            greatCombo = 0;
        }
        else if (judgment == "MISS")
        {
            // MISS only resets the run; any other string changes nothing but still refreshes the
            // text and runs the clear check.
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

        // Clears as soon as the score reaches or passes the target, e.g. 400 with the fallback
        // values.
        if (score >= requiredScore)
        {
            StageClear();
        }
    }

    void StageClear()
    {
        isStageClear = true;

        Debug.Log("STAGE 3 CLEAR!");

        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        isReactionPlaying = true;
        CancelInvoke(nameof(HideJudgment));

        if (judgmentText != null) judgmentText.text = "";
        if (stageText != null) stageText.text = "";
        if (countdownText != null) countdownText.text = "";

        Debug.Log("Inter3シーンへ移動します。");

        // Loads Inter3 at once; unlike TimeUp, no retry scene is stored.
        SceneManager.LoadScene("Inter3");
    }

    void UpdateScoreText()
    {
        if (scoreText != null)
        {
            // Rich-text size tags draw the label at 50 and the number at 70.
            scoreText.text =
                "<size=50>TENSION:</size> " +
                "<size=70>" + score + "</size>";
        }
    }

    /// <summary>
    /// Reached only through Invoke from ShowJudgment, 0.7 s after the latest judgment.
    /// </summary>
    void HideJudgment()
    {
        if (judgmentText != null)
        {
            judgmentText.text = "";
        }
    }
}
