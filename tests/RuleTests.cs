/*
 * Checks rules beneath the visible play: the exact ends of the judgment bands, how streaks and
 * PERFECT change the score, that only the first copy of each persistent manager survives, that
 * fading a stopped BGM leaves the saved volume, and how routing behaves without a GameManager.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on, where a slip would not show at once.
/// </summary>
public class RuleTests : GameTest
{
    [Fact]
    public void JudgmentBoundariesTakeTheBetterJudgment()
    {
        Load("Title");
        Load("Stage1");
        TimingSliderController timing = Find<TimingSliderController>("TimingSliderController");

        // 0.35 and 0.8 lie exactly 0.15 and 0.3 from the middle in float.
        foreach ((float value, string judgment) in new[]
        {
            (0.5f, "PERFECT!"), (0.54f, "PERFECT!"), (0.56f, "GREAT!"), (0.35f, "GREAT!"),
            (0.34f, "GOOD!"), (0.8f, "GOOD!"), (0.81f, "MISS"), (0f, "MISS"),
        })
        {
            // From the middle, 0.04 is PERFECT and 0.06 GREAT, 0.15 is still GREAT and 0.16 GOOD,
            // 0.3 is still GOOD and 0.31 MISS.
            Program.Slide("TimingSlider", value);
            Assert.Equal(judgment, timing.GetJudgment());
        }
    }

    [Fact]
    public void GreatStreaksGrowOtherJudgmentsResetThemAndPerfectMultipliesRounded()
    {
        Load("Title");

        for (int stage = 1; stage <= 4; stage++)
        {
            Load("Stage" + stage);

            // GOOD adds 1 and MISS adds nothing, and both end the streak. PERFECT scales the
            // total, turning 15 into 18 and 23 into 27.6, rounded to 28, so a PERFECT at 0 stays
            // 0.
            foreach ((float value, int score) in new[]
            {
                (0.5f, 0), (0.62f, 2), (0.62f, 6), (0.62f, 12), (0.75f, 13), (0.62f, 15),
                (0.5f, 18), (0.62f, 20), (0.9f, 20), (0.62f, 22), (0.75f, 23), (0.5f, 28),
            })
            {
                Tap(value);
                Assert.Equal(score, Score());
            }
        }
    }

    [Fact]
    public void ASecondGameManagerSettingsOrRouterDestroysItself()
    {
        Load("Title");
        GameManager game = GameManager.Instance;
        GameSettings settings = GameSettings.Instance;
        GameSceneManager router = GameSceneManager.Instance;
        settings.taikenban = false;

        Load("Title");

        Assert.Same(game, GameManager.Instance);
        Assert.Same(settings, GameSettings.Instance);
        Assert.Same(router, GameSceneManager.Instance);
        Assert.Single(Object.FindObjectsByType<GameManager>(FindObjectsInactive.Include));
        Assert.Single(Object.FindObjectsByType<GameSettings>(FindObjectsInactive.Include));
        Assert.Single(Object.FindObjectsByType<GameSceneManager>(FindObjectsInactive.Include));
        // Since taikenban was cleared before the reload, it still being false shows the surviving
        // GameSettings kept its state.
        Assert.False(GameSettings.Instance.taikenban);
    }

    [Fact]
    public void FadingStoppedBgmLeavesTheSavedVolume()
    {
        Load("Title");
        AudioManager.Instance.SetBGMVolume(0.4f);
        AudioManager.Instance.StopBGM();

        AudioManager.Instance.FadeOutBGM(1f);
        Program.Run(0.5f);
        Assert.Equal(0.4f, Bgm.volume);
        Program.Run(0.6f);
        Assert.Equal(0.4f, Bgm.volume);
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("BGMVolume", 1f));
    }

    [Fact]
    public void WithoutAGameManagerStageClearStaysAndInter1GoesOnToStage2()
    {
        Load("Title");
        Object.Destroy(GameManager.Instance.gameObject);
        // A frame runs so the GameManager is gone. Then StageClear(1) stays on Title, and
        // InterFinished(1) goes to Stage2 instead of DemoEnd.
        Program.Run(0f);

        GameSceneManager.Instance.StageClear(1);
        Program.Run(0f);
        Assert.Equal("Title", Scene);
        GameSceneManager.Instance.InterFinished(1);
        Program.Run(0f);
        Assert.Equal("Stage2", Scene);
    }
}
