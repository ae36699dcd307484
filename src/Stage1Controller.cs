/*
 * Runs one timed scoring stage. Start reads the score goal and time limit, falling back to 150
 * points and 60 seconds when GameSettings.Instance is null, then starts the looping idle video and
 * a countdown coroutine that in turn starts a one-second timer coroutine. PlayReactionA, B and C
 * swap in a non-looping reaction clip and stop the timing slider, and OnVideoFinished restores the
 * idle loop and restarts the slider. ShowJudgment shows a judgment string, scores it through
 * AddScore and hides it after 0.7 seconds. Every path checks the shared isStageClear and isTimeUp
 * flags, so only the first of stage clear (load Inter1) or time up (load GameOver) takes effect.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using TMPro;
using UnityEngine.SceneManagement;

public class Stage1Controller : MonoBehaviour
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

    [Header("Stage 1 Voice")]
    [SerializeField] private AudioClip voice1;
    [SerializeField] private AudioClip voice2;
    [SerializeField] private AudioClip voice3;
    [SerializeField] private AudioClip voice4;
    [SerializeField] private AudioClip voice5;

    [Header("BGM")]
    [SerializeField] private AudioClip mainBGM;

    [Header("SE")]
    [SerializeField] private AudioClip touchSE;

    [SerializeField] private TimingSliderController timingSliderController;

    /// <summary>
    /// True while a reaction clip plays, which blocks new reactions. StageClear and TimeUp also set
    /// it, so no reaction can start once the stage has ended.
    /// </summary>
    private bool isReactionPlaying = false;
    private bool isStageClear = false;
    private bool isTimeUp = false;

    private int score = 0;
    /// <summary>
    /// Counts consecutive "GREAT!" judgments. "GOOD!", "PERFECT!" and "MISS" each reset it to zero.
    /// </summary>
    private int greatCombo = 0;
    private int requiredScore;
    private int timeLimit;
    /// <summary>
    /// Whole seconds left, counted down from timeLimit by TimerCoroutine and shown by
    /// UpdateTimerText.
    /// </summary>
    private int remainingTime;

    void Start()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayBGM(mainBGM);
        }

        if (GameSettings.Instance != null)
        {
            requiredScore = GameSettings.Instance.stage1RequiredScore;
            timeLimit = GameSettings.Instance.stage1TimeLimit;
        }
        else
        {
            requiredScore = 150;
            timeLimit = 60;
        }

        // loopPointReached also fires at the end of each idle loop, so OnVideoFinished filters by
        // clip.
        videoPlayer.loopPointReached += OnVideoFinished;
        videoPlayer.isLooping = true;
        videoPlayer.clip = idleVideo;
        videoPlayer.Play();

        if (judgmentText != null)
        {
            judgmentText.text = "";
        }

        score = 0;
        greatCombo = 0;
        isStageClear = false;
        isReactionPlaying = false;
        isTimeUp = false;

        // The timer text shows the full limit during the countdown, because TimerCoroutine starts
        // only after it.
        remainingTime = timeLimit;
        UpdateTimerText();
        UpdateScoreText();

        StartCoroutine(StartSequence());
    }

    IEnumerator StartSequence()
    {
        if (GameSettings.Instance != null)
        {
            stageText.text = GameSettings.Instance.stage1Name;
        }
        else
        {
            stageText.text = "STAGE 1";
        }

        // The stage name shows for 2 s, then "3", "2" and "1" for 1 s each and "START!" for 0.7 s.
        // That makes about 5.7 s before the timer starts.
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
        while (remainingTime > 0 && !isStageClear && !isTimeUp)
        {
            yield return new WaitForSeconds(1f);

            // Re-checking after the wait keeps a second from being deducted, or TimeUp being
            // called, when the stage ended during that second.
            if (isStageClear || isTimeUp)
            {
                yield break;
            }

            remainingTime--;
            UpdateTimerText();
        }

        // With timeLimit 60 the loop deducts 60 times and then calls TimeUp. A limit of 0 or less
        // skips the loop, so time runs out right after the countdown.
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
        // Makes TimeUp a no-op after a clear or an earlier time-up, so only one scene load is
        // requested.
        if (isTimeUp || isStageClear)
        {
            return;
        }

        isTimeUp = true;

        Debug.Log("STAGE 1 TIME UP!");

        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        // Locks out reactions. CancelInvoke drops a pending HideJudgment so it cannot fire before
        // the scene changes.
        isReactionPlaying = true;

        CancelInvoke("HideJudgment");

        if (judgmentText != null)
        {
            judgmentText.text = "";
        }

        if (stageText != null)
        {
            stageText.text = "";
        }

        if (countdownText != null)
        {
            countdownText.text = "";
        }

        // Stores the scene the game-over screen should retry and saves it to disk before the scene
        // load.
        PlayerPrefs.SetString("RetryScene", "Stage1");
        PlayerPrefs.Save();

        Debug.Log("GameOverシーンへ移動します。リトライ先：Stage1");
        SceneManager.LoadScene("GameOver");
    }

    public void PlayReactionA()
    {
        // Each public entry point applies the same guard before passing its clip on. PlayReaction
        // repeats the guard for direct calls.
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

        // A missing clip returns before the flag is set, so later reactions can still start.
        if (reactionVideo == null)
        {
            Debug.LogError("リアクション動画が設定されていません。");
            return;
        }

        // Set before playback so repeated taps are ignored until OnVideoFinished clears it.
        isReactionPlaying = true;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySE(touchSE);
        }

        PlayRandomVoice();

        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        // Turning looping off lets the reaction clip end and raise loopPointReached, which leads
        // back to the idle loop.
        videoPlayer.isLooping = false;
        videoPlayer.clip = reactionVideo;
        videoPlayer.Play();
    }

    void PlayRandomVoice()
    {
        AudioClip[] voices = { voice1, voice2, voice3, voice4, voice5 };
        // The int overload of Random.Range excludes the upper bound, so the index is 0 to 4 and
        // each slot is equally likely. An empty slot plays no voice; another slot is not tried.
        AudioClip selectedVoice = voices[Random.Range(0, voices.Length)];

        if (selectedVoice == null)
        {
            Debug.LogWarning("Stage1のボイスが設定されていません。");
            return;
        }

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayVoice(selectedVoice);
        }
    }

    void OnVideoFinished(VideoPlayer vp)
    {
        // Only the end of a reaction clip counts. The idle clip's loop ends fall through with no
        // effect.
        if (vp.clip == reactionVideoA || vp.clip == reactionVideoB || vp.clip == reactionVideoC)
        {
            isReactionPlaying = false;

            // The flag is cleared in every case, but the idle loop and slider restart only while
            // the stage is still running.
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

        if (judgmentText == null)
        {
            Debug.LogError("Judgment Text が設定されていません。");
            return;
        }

        judgmentText.text = judgment;

        // AddScore guards on its own, so after the stage ends the text still appears but the score
        // does not change.
        AddScore(judgment);

        // Cancelling before re-invoking restarts the 0.7 s window. Otherwise an earlier call's
        // timer would blank a newer judgment early.
        CancelInvoke("HideJudgment");
        Invoke("HideJudgment", 0.7f);
    }

    public void AddScore(string judgment)
    {
        if (isStageClear || isTimeUp)
        {
            return;
        }

        // Consecutive GREATs add 2, 4, 6 and so on (three in a row add 12). GOOD adds 1. PERFECT
        // multiplies the total by 1.2, rounded (50 becomes 60, 0 stays 0). MISS adds nothing. An
        // unrecognised string changes nothing but still refreshes the text and checks for a clear.
        if (judgment == "GREAT!")
        {
            greatCombo++;
            int addPoint = greatCombo * 2;
            score += addPoint;

            Debug.Log("GREAT COMBO: " + greatCombo + " / +" + addPoint);
        }
        else if (judgment == "GOOD!")
        {
            score += 1;
            greatCombo = 0;
        }
        else if (judgment == "PERFECT!")
        {
            score = Mathf.RoundToInt(score * 1.2f);
            greatCombo = 0;
        }
        else if (judgment == "MISS")
        {
            greatCombo = 0;
        }

        UpdateScoreText();

        Debug.Log("現在のスコア: " + score);

        // Checking after every change clears the stage on the first judgment that reaches the
        // goal. For example, with a goal of 150, a score of 140 followed by PERFECT gives 168.
        CheckStageClear();
    }

    void CheckStageClear()
    {
        if (isStageClear || isTimeUp)
        {
            return;
        }

        if (score >= requiredScore)
        {
            StageClear();
        }
    }

    void StageClear()
    {
        // The flag is set first, so AddScore, TimeUp, reactions and the timer loop all stop once
        // the stage is cleared.
        isStageClear = true;

        Debug.Log("STAGE 1 CLEAR!");

        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        isReactionPlaying = true;

        CancelInvoke("HideJudgment");

        if (judgmentText != null)
        {
            judgmentText.text = "";
        }

        if (stageText != null)
        {
            stageText.text = "";
        }

        if (countdownText != null)
        {
            countdownText.text = "";
        }

        Debug.Log("Inter1シーンへ移動します。");
        SceneManager.LoadScene("Inter1");
    }

    void UpdateScoreText()
    {
        if (scoreText != null)
        {
            // TextMeshPro rich-text size tags render the label smaller than the number.
            scoreText.text =
                "<size=50>TENSION:</size> <size=70>" + score + "</size>";
        }
    }

    /// <summary>
    /// Reached only through Invoke and CancelInvoke by its string name, so renaming the method
    /// silently breaks both calls.
    /// </summary>
    void HideJudgment()
    {
        if (judgmentText != null)
        {
            judgmentText.text = "";
        }
    }
}
