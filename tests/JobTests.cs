/*
 * Drives each scene the way a player would, through Load, Program.Click, Hover, Slide and Run, and
 * checks the active scene, the clips on the BGM, voice and SE sources, the video, the on-screen
 * texts and the saved preferences. Program.Run advances play time by the given seconds. A scene
 * load asked for by a click takes effect only once a frame runs, so most clicks that change scene
 * are followed by Run(0f). Every test loads Title before anything else, and the base class gives
 * each test a fresh engine and an empty preferences file, so no test sees another's saves.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test for each job in shared/JOBS.md, in its order.
/// </summary>
public class JobTests : GameTest
{
    // The time limit of each stage in the build's settings.
    private static readonly (int, int)[] TimeLimits = { (1, 60), (2, 60), (3, 70), (4, 90) };

    [Fact]
    public void TitlePlaysItsBgmHidesThePanelsAndGreysTheGalleryWhileLocked()
    {
        Load("Title");

        Assert.Equal("title_bgm", Bgm.clip.name);
        Assert.True(Bgm.isPlaying);
        Assert.Null(GameObject.Find("OptionsPanel"));
        Assert.Null(GameObject.Find("ExitConfirmPanel"));
        Assert.False(Find<Button>("GalleryButton").interactable);
        // Alphas are compared to five decimal places. While locked, the button image sits at
        // 40/255 and the label at 70/255; once GalleryUnlocked is 1 they rise to 70/255 and
        // 120/255.
        Assert.Equal(40f / 255f, Find<Button>("GalleryButton").image.color.a, 5);
        Assert.Equal(70f / 255f, Find<TMP_Text>("GalleryLabel").color.a, 5);

        // The preference is set in memory without Save, and the next Load of Title reads it from
        // the same store.
        PlayerPrefs.SetInt("GalleryUnlocked", 1);
        Load("Title");

        Assert.True(Find<Button>("GalleryButton").interactable);
        Assert.Equal(70f / 255f, Find<Button>("GalleryButton").image.color.a, 5);
        Assert.Equal(120f / 255f, Find<TMP_Text>("GalleryLabel").color.a, 5);
    }

    [Fact]
    public void TitleButtonsPlayCursorAndStartSoundsButTheLockedGalleryIsSilent()
    {
        Load("Title");

        Program.Hover("StartButton");
        Assert.Equal(new[] { "cursor_se" }, SEs());
        Program.Click("OptionsButton");
        Assert.Equal(new[] { "start_se" }, SEs());
        // A button on a panel that was hidden at the start has its sounds too.
        Program.Hover("CloseOptionsButton");
        Assert.Equal(new[] { "cursor_se" }, SEs());

        Program.Hover("GalleryButton");
        // The handler is invoked directly, bypassing interactable, so the empty SE list shows that
        // neither the hover nor the handler itself plays a sound while locked.
        Find<Button>("GalleryButton").onClick.Invoke();
        Assert.Empty(SEs());
    }

    [Fact]
    public void OptionsSlidersSetSaveAndReapplyTheVolumes()
    {
        Load("Title");
        Program.Click("OptionsButton");
        Assert.NotNull(GameObject.Find("OptionsPanel"));
        Assert.Equal(1f, Find<Slider>("BGMSlider").value);

        // Each slider sets its source at once: 0.3 goes to BGM, 0.4 to voice and 0.5 to SE.
        Program.Slide("BGMSlider", 0.3f);
        Program.Slide("VoiceSlider", 0.4f);
        Program.Slide("SESlider", 0.5f);
        Assert.Equal(0.3f, Bgm.volume);
        Assert.Equal(0.4f, Voice.volume);
        Assert.Equal(0.5f, Program.Source("seSource").volume);
        Program.Click("CloseOptionsButton");
        Assert.Null(GameObject.Find("OptionsPanel"));

        // Restart resets the engine before loading Title, so these volumes can only come back from
        // the saved preferences, and the sliders opening at the same values shows the panel reads
        // them too.
        Restart();

        Assert.Equal(0.3f, Bgm.volume);
        Assert.Equal(0.4f, Voice.volume);
        Assert.Equal(0.5f, Program.Source("seSource").volume);
        Program.Click("OptionsButton");
        Assert.Equal(0.3f, Find<Slider>("BGMSlider").value);
        Assert.Equal(0.4f, Find<Slider>("VoiceSlider").value);
        Assert.Equal(0.5f, Find<Slider>("SESlider").value);
    }

    [Fact]
    public void ExitAsksFirstAndYesQuits()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        // The handler goes on a static event, so it is removed in finally; otherwise it would stay
        // attached for later tests.
        Application.quitting += onQuit;

        try
        {
            Load("Title");
            Program.Click("ExitButton");
            Assert.NotNull(GameObject.Find("ExitConfirmPanel"));
            Program.Click("ExitNoButton");
            Assert.Null(GameObject.Find("ExitConfirmPanel"));
            Assert.False(quit);

            Program.Click("ExitButton");
            Program.Click("ExitYesButton");
            Assert.True(quit);
        }
        finally
        {
            Application.quitting -= onQuit;
        }
    }

    [Fact]
    public void StartFadesTheTitleBgmPlaysThePrologueAndItsEndLoadsStage1()
    {
        Load("Title");
        Program.Click("StartButton");
        // The click only asks for Prologue; one zero-second frame lets that load happen.
        Program.Run(0f);

        Assert.Equal("Prologue", Scene);
        Assert.Equal("prologue_voice", Voice.clip.name);
        Assert.Equal("prol", Video.clip.name);
        Assert.True(Video.isPlaying);
        // Half a second in, the title BGM is still fading, with its volume between 0.3 and 0.7. By
        // 1.1 s it has stopped and its volume is back at 1, so the fade does not leave the source
        // muted.
        Program.Run(0.5f);
        Assert.True(Bgm.isPlaying);
        Assert.InRange(Bgm.volume, 0.3f, 0.7f);
        Program.Run(0.6f);
        Assert.False(Bgm.isPlaying);
        Assert.Equal(1f, Bgm.volume);

        // By about 5.1 s after the load the prologue has ended and Stage1 is active.
        Program.Run(4f);
        Assert.Equal("Stage1", Scene);
    }

    [Fact]
    public void StagesShowTheirNameCountDownAndRunTheirClock()
    {
        Load("Title");

        // Before any countdown, each stage shows its own BGM, STAGE n, and its full limit from
        // TimeLimits.
        foreach ((int stage, int limit) in TimeLimits)
        {
            Load("Stage" + stage);
            Assert.Equal("stage" + stage + "_bgm", Bgm.clip.name);
            Assert.Equal("STAGE " + stage, Text("StageText"));
            Assert.Equal("TIME: " + limit, Text("TimerText"));
        }

        Load("Stage1");
        foreach (string count in new[] { "3", "2", "1", "START!" })
        {
            // Two seconds after the load, 3 shows, and each further second brings the next count,
            // so START! appears 5 s in.
            Program.Run(count == "3" ? 2f : 1f);
            Assert.Equal(count, Text("CountdownText"));
        }

        // 0.7 s after START! both texts are empty and the clock still reads the full 60; one more
        // second gives 59.
        Program.Run(0.7f);
        Assert.Equal("", Text("CountdownText"));
        Assert.Equal("", Text("StageText"));
        Assert.Equal("TIME: 60", Text("TimerText"));
        Program.Run(1f);
        Assert.Equal("TIME: 59", Text("TimerText"));
    }

    [Fact]
    public void ATapJudgesTheSliderScoresAndPlaysOneReactionAtATime()
    {
        Load("Title");

        // Stages 1 and 4 take ReactionA, stage 2 ReactionB and stage 3 ReactionC.
        foreach ((int stage, string letter) in new[] { (1, "A"), (2, "B"), (3, "C"), (4, "A") })
        {
            Load("Stage" + stage);
            Slider slider = Find<Slider>("TimingSlider");
            // At 2.5 s, still inside the countdown, the slider is already moving: its value is
            // lower 0.1 s later.
            Program.Run(2.5f);
            float value = slider.value;
            Program.Run(0.1f);
            Assert.True(slider.value < value);

            // Drains earlier one-shots so the next check sees only this tap's sound.
            SEs();
            // 0.62 lies 0.12 from the middle, inside the GREAT band, and a first GREAT scores 2.
            Program.Slide("TimingSlider", 0.62f);
            Program.Click("Reaction" + letter);
            Assert.Equal("GREAT!", Text("JudgmentText"));
            Assert.Equal(2, Score());
            Assert.Equal(new[] { "touch_se" }, SEs());
            Assert.Matches("^stage" + stage + "_voice[1-5]$", Voice.clip.name);
            Assert.Equal("stage" + stage + "_reaction" + letter, Video.clip.name);
            Assert.True(Video.isPlaying);

            // A second tap on the other reaction button while the first reaction plays changes
            // nothing: the video, the sounds and the score stay the same.
            Program.Click(letter == "A" ? "ReactionB" : "ReactionA");
            Assert.Equal("stage" + stage + "_reaction" + letter, Video.clip.name);
            Assert.Empty(SEs());
            Assert.Equal(2, Score());

            // The judgment text is gone by 0.7 s. By 2.1 s the looping idle video has replaced the
            // reaction and the slider is back near its low end.
            Program.Run(0.7f);
            Assert.Equal("", Text("JudgmentText"));
            Program.Run(1.4f);
            Assert.Equal("stage" + stage + "_idle", Video.clip.name);
            Assert.True(Video.isLooping && Video.isPlaying);
            Assert.InRange(slider.value, 0f, 0.1f);
        }
    }

    [Fact]
    public void ReachingTheRequiredScoreClearsTheStage()
    {
        Load("Title");

        // n GREATs in a row score n(n+1): one short of each target, then over it.
        foreach ((int stage, int greats, string next) in new[] { (1, 12, "Inter1"), (2, 16, "Inter2"), (3, 20, "Inter3") })
        {
            // Stage1: eleven GREATs give 132 and keep the scene, and the twelfth brings 156 and
            // loads Inter1. Stage2 checks 240 against 272, and Stage3 checks 380 against 420.
            Load("Stage" + stage);
            Tap(0.62f, greats - 1);
            // One frame lets a clear's scene load happen before the check.
            Program.Run(0f);
            Assert.Equal("Stage" + stage, Scene);
            Tap(0.62f);
            Program.Run(0f);
            Assert.Equal(next, Scene);
        }

        // Stage4's 24 GREATs total 600 and clear it without leaving. The scene shows STAGE CLEAR,
        // plays the clear SE, saves the gallery unlock and stops the video; only NextStageButton
        // goes on to Reward.
        Load("Stage4");
        SEs();
        Tap(0.62f, 24);
        Program.Run(0f);
        Assert.Equal("Stage4", Scene);
        Assert.Equal("STAGE CLEAR", Text("StageText"));
        Assert.Contains("stage_clear_se", SEs());
        Assert.Equal(1, PlayerPrefs.GetInt("GalleryUnlocked", 0));
        Assert.False(Video.isPlaying);
        Program.Click("NextStageButton");
        Program.Run(0f);
        Assert.Equal("Reward", Scene);
    }

    [Fact]
    public void TimeUpSavesTheStageForRetryAndLoadsGameOver()
    {
        Load("Title");

        foreach ((int stage, int limit) in TimeLimits)
        {
            Load("Stage" + stage);
            // Run(limit + 5.2) covers the 5 s countdown and nearly all of the limit, leaving the
            // clock on 1. One more second ends it, loads GameOver and saves this stage as
            // RetryScene.
            Program.Run(limit + 5.2f);
            Assert.Equal("TIME: 1", Text("TimerText"));
            Program.Run(1f);
            Assert.Equal("GameOver", Scene);
            Assert.Equal("Stage" + stage, PlayerPrefs.GetString("RetryScene", ""));
        }
    }

    [Fact]
    public void InterludesShowNextWhenTheirVideoEndsAndRouteOn()
    {
        Load("Title");
        Load("Inter1");
        Assert.Equal("inter1_voice", Voice.clip.name);
        Assert.True(Video.isPlaying);
        // The button appears only after the interlude video has run, here within 5 s.
        Assert.Null(GameObject.Find("NextStageButton"));
        Program.Run(5f);
        Program.Click("NextStageButton");
        Program.Run(0f);
        Assert.Equal("DemoEnd", Scene);

        // With taikenban as a fresh start leaves it, Inter1 leads to DemoEnd; once it is cleared,
        // each interlude leads to the next stage.
        GameSettings.Instance.taikenban = false;

        foreach ((int inter, string next) in new[] { (1, "Stage2"), (2, "Stage3"), (3, "Stage4") })
        {
            Load("Inter" + inter);
            Program.Run(5f);
            Program.Click("NextStageButton");
            Program.Run(0f);
            Assert.Equal(next, Scene);
        }
    }

    [Fact]
    public void DemoEndFadesToBlackInItsLastSecondThenLoadsTitle()
    {
        Load("Title");
        Load("DemoEnd");
        Image image = Find<Image>("DemoEndImage");

        // Alpha is still 0 at 1.9 s, about half at 2.5 s, and Title is active by 3.1 s.
        Program.Run(1.9f);
        Assert.Equal(0f, image.color.a);
        Program.Run(0.6f);
        Assert.InRange(image.color.a, 0.4f, 0.7f);
        Program.Run(0.6f);
        Assert.Equal("Title", Scene);
    }

    [Fact]
    public void RewardPlaysTheClearAudioAndVideoThenLoadsTitle()
    {
        Load("Title");
        Load("Reward");

        Assert.Equal("clear_bgm", Bgm.clip.name);
        Assert.Equal("clear_voice", Voice.clip.name);
        // SEs() returns only the clear SE because the preceding loads played no one-shot.
        Assert.Equal(new[] { "clear_se" }, SEs());
        Assert.Equal("clear", Video.clip.name);
        Assert.True(Video.isPlaying);
        // Reward hands back to Title within 6 s on its own.
        Program.Run(6f);
        Assert.Equal("Title", Scene);
    }

    [Fact]
    public void GalleryOpensOnlyOnceUnlockedAndStopsItsAudioOnTheWayBack()
    {
        Load("Title");
        // While locked, the handler loads nothing, and even loading Gallery directly leaves Title
        // active.
        Find<Button>("GalleryButton").onClick.Invoke();
        Program.Run(0f);
        Assert.Equal("Title", Scene);
        Load("Gallery");
        Assert.Equal("Title", Scene);

        PlayerPrefs.SetInt("GalleryUnlocked", 1);
        Load("Title");
        Program.Click("GalleryButton");
        Program.Run(0f);
        Assert.Equal("Gallery", Scene);
        Assert.Equal("clear_bgm", Bgm.clip.name);
        Assert.Equal("clear_voice", Voice.clip.name);
        Assert.Contains("clear_se", SEs());
        Assert.Equal("clear", Video.clip.name);
        Assert.True(Video.isPlaying);

        // ReturnButton stops BGM and voice at once, before the frame that loads Title.
        Program.Click("ReturnButton");
        Assert.False(Bgm.isPlaying || Voice.isPlaying);
        Program.Run(0f);
        Assert.Equal("Title", Scene);

        Load("Gallery");
        // Left alone, the gallery returns to Title within 6 s and leaves its voice stopped.
        Program.Run(6f);
        Assert.Equal("Title", Scene);
        Assert.False(Voice.isPlaying);
    }

    [Fact]
    public void GameOverRetriesTheSavedSceneOrStage1AndReturnsToTitle()
    {
        Load("Title");
        Load("GameOver");
        Assert.Equal("gover", Video.clip.name);
        Assert.True(Video.isPlaying);
        Assert.Equal("gameover_voice", Voice.clip.name);
        Assert.Equal(new[] { "gameover_se" }, SEs());

        // RetryScene was never saved in this test's fresh preferences, so Retry falls back to
        // Stage1.
        Program.Click("RetryButton");
        Program.Run(0f);
        Assert.Equal("Stage1", Scene);

        PlayerPrefs.SetString("RetryScene", "Stage3");
        Load("GameOver");
        Program.Click("RetryButton");
        Program.Run(0f);
        Assert.Equal("Stage3", Scene);

        Load("GameOver");
        Program.Click("TitleButton");
        Program.Run(0f);
        Assert.Equal("Title", Scene);
    }

    [Fact]
    public void EachSceneFadesInOverOneSecond()
    {
        Load("Title");
        Image fade = Find<Image>("FadeImage");

        // The fade image starts nearly opaque, is about half at 0.5 s and fully clear by 1.1 s.
        Assert.InRange(fade.color.a, 0.95f, 1f);
        Program.Run(0.5f);
        Assert.InRange(fade.color.a, 0.4f, 0.6f);
        Program.Run(0.6f);
        Assert.Equal(0f, fade.color.a);
    }

    [Fact]
    public void TheCameraKeeps16By9InAnyWindow()
    {
        Load("Title");
        Camera camera = Find<Camera>("Main Camera");
        Assert.Equal(new Rect(0f, 0f, 1f, 1f), camera.rect);

        // An 800×800 window has aspect 1, below 16/9, so the view is letterboxed: height = 1 /
        // (16/9) = 0.5625 and y = (1 − 0.5625) / 2 = 0.21875.
        Program.Command("resize 800 800");
        Assert.Equal(0f, camera.rect.x);
        Assert.Equal(0.21875f, camera.rect.y, 5);
        Assert.Equal(1f, camera.rect.width);
        Assert.Equal(0.5625f, camera.rect.height, 5);

        // 3840×1080 has aspect 3.56, twice 16/9, so the view is pillarboxed: width = 0.5 and x =
        // 0.25.
        Program.Command("resize 3840 1080");
        Assert.Equal(0.25f, camera.rect.x, 5);
        Assert.Equal(0f, camera.rect.y);
        Assert.Equal(0.5f, camera.rect.width, 5);
        Assert.Equal(1f, camera.rect.height);

        // Without a camera Awake logs it, and the frames still run.
        new GameObject("NoCamera").AddComponent<AspectRatioController>();
        Program.Run(0.1f);
    }

    [Fact]
    public void OneAudioManagerLastsTheGameAndKeepsPlayingBgm()
    {
        Load("Title");
        AudioManager first = AudioManager.Instance;
        Program.Run(1f);

        Load("Title");
        Assert.Same(first, AudioManager.Instance);
        Assert.Single(UnityEngine.Object.FindObjectsByType<AudioManager>(FindObjectsInactive.Include));
        // A play time past 1 s shows that reloading Title neither restarted nor replaced the BGM
        // track.
        Assert.True(Bgm.time > 1f);

        AudioClip a = new AudioClip("a");
        AudioClip b = new AudioClip("b");
        // A second voice replaces the first, while SEs play as one-shots and both are recorded.
        first.PlayVoice(a);
        first.PlayVoice(b);
        Assert.Equal(b, Voice.clip);
        first.PlaySE(a);
        first.PlaySE(b);
        Assert.Equal(new[] { "a", "b" }, SEs());
    }

    [Fact]
    public void GameSceneManagerRoutesEachCallToItsScene()
    {
        Load("Title");
        GameSceneManager router = GameSceneManager.Instance;
        (Action call, string scene)[] routes =
        {
            (router.LoadPrologue, "Prologue"), (router.LoadTitle, "Title"),
            (() => router.LoadStage(1), "Stage1"), (() => router.LoadStage(2), "Stage2"),
            (() => router.LoadStage(3), "Stage3"), (() => router.LoadStage(4), "Stage4"),
            (() => router.LoadInter(1), "Inter1"), (() => router.LoadInter(2), "Inter2"),
            (() => router.LoadInter(3), "Inter3"), (router.LoadReward, "Reward"),
            (router.LoadGameOver, "GameOver"), (router.LoadDemoEnd, "DemoEnd"),
            (() => router.StageClear(1), "Inter1"), (() => router.StageClear(2), "Inter2"),
            (() => router.StageClear(3), "Inter3"), (() => router.StageClear(4), "Reward"),
            (router.LoadGallery, "Gallery"), (() => router.InterFinished(1), "DemoEnd"),
            (() => router.InterFinished(2), "Stage3"), (() => router.InterFinished(3), "Stage4"),
            (() => router.LoadStage(5), "Stage4"), (() => router.LoadInter(0), "Stage4"),
            (() => router.StageClear(5), "Stage4"), (() => router.InterFinished(4), "Stage4"),
        };

        // Each call gets one frame so its load happens. The out-of-range calls at the end load
        // nothing, so Stage4, the last scene reached, stays active.
        foreach ((Action call, string scene) in routes)
        {
            call();
            Program.Run(0f);
            Assert.Equal(scene, Scene);
        }

        // StageClear(4) in the list saved the unlock. With taikenban cleared, InterFinished(1)
        // goes to Stage2 instead of DemoEnd.
        Assert.Equal(1, PlayerPrefs.GetInt("GalleryUnlocked", 0));
        GameSettings.Instance.taikenban = false;
        router.InterFinished(1);
        Program.Run(0f);
        Assert.Equal("Stage2", Scene);
    }

    [Fact]
    public void GameManagerKeepsTheRunAndTheSavedGalleryUnlock()
    {
        Load("Title");
        GameManager game = GameManager.Instance;

        // StartGame sets stage 1 and AddScore sums, so 5 + 3 = 8; StartStage(3) changes the stage
        // and zeroes the score.
        game.StartGame();
        game.AddScore(5);
        game.AddScore(3);
        Assert.Equal((1, 8, true), (game.currentStage, game.currentScore, game.isPlaying));
        game.StartStage(3);
        Assert.Equal((3, 0), (game.currentStage, game.currentScore));
        game.EndGame();
        Assert.False(game.isPlaying);

        Assert.True(game.IsTaikenban());
        GameSettings.Instance.taikenban = false;
        Assert.False(game.IsTaikenban());

        // The unlock survives Restart, so it comes back from the saved preferences.
        Assert.False(game.IsGalleryUnlocked());
        game.UnlockGallery();
        Assert.True(game.IsGalleryUnlocked());
        Restart();
        Assert.True(GameManager.Instance.IsGalleryUnlocked());
    }
}
