/*
 * Runs one timed scoring stage. Start reads the goal and limit from GameSettings, or uses 250
 * points and 60 seconds when there is no instance, then starts the looping idle video and a
 * countdown coroutine that launches the per-second timer. Reaction calls stop the timing slider
 * and play a non-looping clip with a sound effect and a random voice, and the clip's end restores
 * the idle loop and slider. Judgment strings are shown, scored and hidden after 0.7 s. The
 * isStageClear and isTimeUp flags are checked everywhere, so only the first of reaching the goal
 * (load Inter2) or running out of time (load GameOver) takes effect.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using TMPro;
using UnityEngine.SceneManagement;

public class Stage2Controller : MonoBehaviour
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

    [Header("Stage 2 Voice")]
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
    /// Blocks new reactions while one plays. StageClear and TimeUp also set it, so no reaction
    /// starts after the stage ends.
    /// </summary>
    private bool isReactionPlaying = false;
    private bool isStageClear = false;
    private bool isTimeUp = false;

    private int score = 0;
    /// <summary>
    /// Length of the current GREAT streak. Any other recognised judgment resets it.
    /// </summary>
    private int greatCombo = 0;
    private int requiredScore;
    private int timeLimit;
    /// <summary>
    /// Seconds left. It starts at timeLimit and is lowered once per second by TimerCoroutine.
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
            requiredScore = GameSettings.Instance.stage2RequiredScore;
            timeLimit = GameSettings.Instance.stage2TimeLimit;
        }
        else
        {
            requiredScore = 250;
            timeLimit = 60;
        }

        // This event also fires at each idle loop boundary, which OnVideoFinished ignores by
        // checking the clip.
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

        // The timer text shows the full limit throughout the countdown, since ticking begins only
        // afterwards.
        remainingTime = timeLimit;
        UpdateTimerText();
        UpdateScoreText();

        StartCoroutine(StartSequence());
    }

    IEnumerator StartSequence()
    {
        if (GameSettings.Instance != null)
        {
            stageText.text = GameSettings.Instance.stage2Name;
        }
        else
        {
            stageText.text = "STAGE 2";
        }

        // 2 s of stage name, three 1 s digits and 0.7 s of "START!" add up to about 5.7 s before
        // ticking starts.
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

            // If the stage ended during the wait, exit without deducting a second or calling
            // TimeUp.
            if (isStageClear || isTimeUp)
            {
                yield break;
            }

            remainingTime--;
            UpdateTimerText();
        }

        // A limit of 60 gives 60 ticks before TimeUp. A non-positive limit skips the loop and ends
        // the stage right after the countdown.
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
        // Ensures only one of clear or time-up requests a scene load.
        if (isTimeUp || isStageClear)
        {
            return;
        }

        isTimeUp = true;

        Debug.Log("STAGE 2 TIME UP!");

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

        // The current clip is frozen on its frame while the GameOver scene loads.
        videoPlayer.Pause();

        if (stageText != null)
        {
            stageText.text = "";
        }

        if (countdownText != null)
        {
            countdownText.text = "";
        }

        // The retry target is stored and written to disk before leaving the scene.
        PlayerPrefs.SetString("RetryScene", "Stage2");
        PlayerPrefs.Save();

        Debug.Log("GameOverシーンへ移動します。リトライ先：Stage2");
        SceneManager.LoadScene("GameOver");
    }

    public void PlayReactionA()
    {
        // Same guard as PlayReaction, so a call during a reaction or after the stage ends does
        // nothing.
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

        // Returning before the flag is set leaves later reactions possible after a missing clip.
        if (reactionVideo == null)
        {
            Debug.LogError("リアクション動画が設定されていません。");
            return;
        }

        // Set before playback so further taps are ignored until the clip finishes.
        isReactionPlaying = true;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySE(touchSE);
        }

        if (timingSliderController != null)
        {
            timingSliderController.StopSlider();
        }

        PlayRandomVoice();

        // A non-looping clip reaches its end and raises loopPointReached, which returns to idle.
        videoPlayer.isLooping = false;
        videoPlayer.clip = reactionVideo;
        videoPlayer.Play();
    }

    void PlayRandomVoice()
    {
        AudioClip[] voices = { voice1, voice2, voice3, voice4, voice5 };
        // Index 0 to 4, because the int overload excludes its maximum. An unassigned slot only
        // logs a warning; no other voice is picked.
        AudioClip selectedVoice = voices[Random.Range(0, voices.Length)];

        if (selectedVoice == null)
        {
            Debug.LogWarning("Stage2のボイスが設定されていません。");
            return;
        }

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayVoice(selectedVoice);
        }
    }

    void OnVideoFinished(VideoPlayer vp)
    {
        // Only the end of a reaction clip resumes play. Idle loop boundaries do nothing here.
        if (vp.clip == reactionVideoA || vp.clip == reactionVideoB || vp.clip == reactionVideoC)
        {
            isReactionPlaying = false;

            // The flag is always cleared, but idle video and slider restart only while the stage
            // runs.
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

        // After the stage ends AddScore returns early, so the judgment text updates but the score
        // does not.
        AddScore(judgment);

        // Restarting the invoke gives each judgment a full 0.7 s instead of being hidden by an
        // older pending call.
        CancelInvoke("HideJudgment");
        Invoke("HideJudgment", 0.7f);
    }

    public void AddScore(string judgment)
    {
        if (isStageClear || isTimeUp)
        {
            return;
        }

        // GREAT streaks add 2, 4, 6 and so on. GOOD adds 1. PERFECT scales the score by 1.2 and
        // rounds (100 becomes 120). MISS adds nothing. Unknown strings only refresh the text and
        // check for a clear.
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

        // The stage clears on the first judgment that brings the score to the goal or above. With
        // a goal of 250, a score of 220 followed by PERFECT gives 264.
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
        // Setting the flag first makes scoring, reactions, TimeUp and the timer loop return early
        // from here on.
        isStageClear = true;

        Debug.Log("STAGE 2 CLEAR!");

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

        Debug.Log("Inter2シーンへ移動します。");
        SceneManager.LoadScene("Inter2");
    }

    void UpdateScoreText()
    {
        if (scoreText != null)
        {
            // Rich-text size tags draw the label smaller than the number.
            scoreText.text =
                "<size=50>TENSION:</size> <size=70>" + score + "</size>";
        }
    }

    /// <summary>
    /// Called only by name through Invoke and CancelInvoke, so renaming breaks both silently.
    /// </summary>
    void HideJudgment()
    {
        if (judgmentText != null)
        {
            judgmentText.text = "";
        }
    }
}
