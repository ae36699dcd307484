/*
 * Builds every scene from code: Register maps each scene name to a builder in Engine.Scenes, and
 * each builder makes game objects, adds the game's controllers and UI components, writes their
 * serialized fields by reflection and wires button listeners. Builders run while the engine holds
 * back Awake, so all fields are in place before any script wakes. Each builder starts with Common;
 * the four stages share one builder and the three interludes another, with a number that picks
 * field and clip names. Clips come from a name-keyed cache, so one name gives the same object in
 * every scene and on every reload.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Builds each scene's objects with the game's controllers and fills their serialized fields by
/// name, as loading a scene file would. Clips are blank placeholders, made once and shared.
/// </summary>
public static class Scenes
{
    private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    public static void Register()
    {
        Engine.Scenes["Title"] = Title;
        Engine.Scenes["Prologue"] = Prologue;
        // Each stage gets its own controller type but the same layout; the number picks names, so
        // 3 gives clips such as stage3_bgm.
        Engine.Scenes["Stage1"] = () => Stage(Make<Stage1Controller>("Stage1Controller"), 1);
        Engine.Scenes["Stage2"] = () => Stage(Make<Stage2Controller>("Stage2Controller"), 2);
        Engine.Scenes["Stage3"] = () => Stage(Make<Stage3Controller>("Stage3Controller"), 3);
        Engine.Scenes["Stage4"] = () => Stage(Make<Stage4Controller>("Stage4Controller"), 4);
        Engine.Scenes["Inter1"] = () => Inter(Make<Inter1Controller>("Inter1Controller"), 1);
        Engine.Scenes["Inter2"] = () => Inter(Make<Inter2Controller>("Inter2Controller"), 2);
        Engine.Scenes["Inter3"] = () => Inter(Make<Inter3Controller>("Inter3Controller"), 3);
        Engine.Scenes["Reward"] = Reward;
        Engine.Scenes["Gallery"] = Gallery;
        Engine.Scenes["GameOver"] = GameOver;
        Engine.Scenes["DemoEnd"] = DemoEnd;
    }

    private static void Title()
    {
        Common();

        GameObject audio = new GameObject("AudioManager");
        AudioSource bgm = audio.AddComponent<AudioSource>();
        AudioSource se = audio.AddComponent<AudioSource>();
        AudioSource voice = audio.AddComponent<AudioSource>();
        // Three sources on one object make GetComponent<AudioSource> return the first, bgm, so
        // AudioManager is given each source by its own field.
        Set(audio.AddComponent<AudioManager>(), ("bgmSource", bgm), ("seSource", se), ("voiceSource", voice));
        // Of all the builders, only Title creates the AudioManager and these manager objects.
        Make<GameSettings>("GameSettings");
        Make<GameManager>("GameManager");
        Make<GameSceneManager>("GameSceneManager");

        TitleController title = Make<TitleController>("TitleController");
        Button("StartButton", title.StartGame);
        Button gallery = Button("GalleryButton", title.OpenGallery);
        // Of Title's buttons only this one has an Image and a child label, so snapshots list its
        // alpha and its text.
        gallery.gameObject.AddComponent<Image>();
        Make<TMP_Text>("GalleryLabel", gallery.transform).text = "GALLERY";
        Button("OptionsButton", title.OpenOptions);
        Button("ExitButton", title.OpenExitConfirm);

        GameObject options = new GameObject("OptionsPanel");
        // The sliders and the close button are children of the panel, so an inactive panel hides
        // them from Find and from the snapshot.
        Slider bgmSlider = Make<Slider>("BGMSlider", options.transform);
        Slider voiceSlider = Make<Slider>("VoiceSlider", options.transform);
        Slider seSlider = Make<Slider>("SESlider", options.transform);
        Button("CloseOptionsButton", title.CloseOptions, options.transform);

        GameObject exit = new GameObject("ExitConfirmPanel");
        Button("ExitYesButton", title.ExitGame, exit.transform);
        Button("ExitNoButton", title.CloseExitConfirm, exit.transform);

        Set(title, ("titleBGM", Audio("title_bgm")), ("cursorSE", Audio("cursor_se")), ("startSE", Audio("start_se")),
            ("optionsPanel", options), ("bgmSlider", bgmSlider), ("voiceSlider", voiceSlider), ("seSlider", seSlider),
            ("exitConfirmPanel", exit));
    }

    private static void Prologue()
    {
        Common();
        // The video player gets its clip at once and, through the stub's default playOnAwake,
        // starts playing when it wakes.
        Set(Make<PrologueController>("PrologueController"), ("videoPlayer", Player(Video("prol", 5))), ("prologueVoice", Audio("prologue_voice")));
    }

    private static void Stage(MonoBehaviour stage, int number)
    {
        Common();
        string prefix = "stage" + number;

        TimingSliderController timing = Make<TimingSliderController>("TimingSliderController");
        // The field name follows the number: Stage2 writes stage2Controller on the timing
        // controller.
        Set(timing, ("timingSlider", Make<Slider>("TimingSlider")), (prefix + "Controller", stage));

        // The player starts with no clip; the idle and reaction clips go into separate fields of
        // the controller.
        Set(stage, ("stageText", Make<TMP_Text>("StageText")), ("countdownText", Make<TMP_Text>("CountdownText")),
            ("judgmentText", Make<TMP_Text>("JudgmentText")), ("scoreText", Make<TMP_Text>("ScoreText")),
            ("timerText", Make<TMP_Text>("TimerText")), ("videoPlayer", Player(null)),
            ("idleVideo", Video(prefix + "_idle", 4)), ("reactionVideoA", Video(prefix + "_reactionA", 2)),
            ("reactionVideoB", Video(prefix + "_reactionB", 2)), ("reactionVideoC", Video(prefix + "_reactionC", 2)),
            ("mainBGM", Audio(prefix + "_bgm")), ("touchSE", Audio("touch_se")), ("timingSliderController", timing));

        for (int i = 1; i <= 5; i++)
        {
            // Fills voice1 to voice5, so for Stage1 the clip stage1_voice3 goes into voice3.
            Set(stage, ("voice" + i, Audio(prefix + "_voice" + i)));
        }

        foreach (string letter in new[] { "A", "B", "C" })
        {
            // Each pass's lambda captures its own letter, so ReactionB judges timing first and
            // then calls PlayReactionB by name.
            Button("Reaction" + letter, () =>
            {
                timing.Judge();
                Call(stage, "PlayReaction" + letter);
            });
        }

        // Only the fourth stage gets the clear sound and a NextStageButton here.
        if (stage is Stage4Controller clear)
        {
            Set(clear, ("stageClearSE", Audio("stage_clear_se")), ("nextStageButton", Button("NextStageButton", clear.NextStage)));
        }
    }

    private static void Inter(MonoBehaviour inter, int number)
    {
        Common();
        // Names follow the number: Inter2 gets video inter2 and field inter2Voice with clip
        // inter2_voice; NextStage is called by name because inter is typed only as MonoBehaviour.
        Set(inter, ("videoPlayer", Player(Video("inter" + number, 5))), ("inter" + number + "Voice", Audio("inter" + number + "_voice")),
            ("nextStageButton", Button("NextStageButton", () => Call(inter, "NextStage"))));
    }

    private static void Reward()
    {
        Common();
        // The "clear" video is the same cached 6-second clip that Gallery stores as clearVideo.
        Set(Make<RewardController>("RewardController"), ("videoPlayer", Player(Video("clear", 6))),
            ("clearVoice", Audio("clear_voice")), ("clearBGM", Audio("clear_bgm")), ("clearSE", Audio("clear_se")));
    }

    private static void Gallery()
    {
        Common();
        GalleryController gallery = Make<GalleryController>("GalleryController");
        Set(gallery, ("videoPlayer", Player(null)), ("clearVideo", Video("clear", 6)),
            ("clearVoice", Audio("clear_voice")), ("clearBGM", Audio("clear_bgm")), ("clearSE", Audio("clear_se")));
        Button("ReturnButton", gallery.ReturnToTitle);
    }

    private static void GameOver()
    {
        Common();
        GameOverController gameOver = Make<GameOverController>("GameOverController");
        Set(gameOver, ("videoPlayer", Player(null)), ("gameOverVideo", Video("gover", 4)),
            ("gameOverVoice", Audio("gameover_voice")), ("gameOverSE", Audio("gameover_se")));
        Button("RetryButton", gameOver.Retry);
        Button("TitleButton", gameOver.ReturnToTitle);
    }

    private static void DemoEnd()
    {
        Common();
        Image image = Make<Image>("DemoEndImage");
        image.color = new Color(0f, 0f, 0f, 0f);
        Set(Make<DemoEndController>("DemoEndController"), ("fadeImage", image));
    }

    // Every scene has the 16:9 camera and the full-screen image that fades in.
    private static void Common()
    {
        Camera camera = Make<Camera>("Main Camera");
        camera.gameObject.AddComponent<AspectRatioController>();
        Image fade = Make<Image>("FadeImage");
        fade.color = new Color(0f, 0f, 0f, 1f);
        fade.gameObject.AddComponent<FadeIn>();
    }

    private static T Make<T>(string name, Transform parent = null) where T : Component, new()
    {
        GameObject gameObject = new GameObject(name);
        // A null parent leaves the object at the root, where the next scene load destroys it
        // unless it is kept on load.
        gameObject.transform.SetParent(parent);
        return gameObject.AddComponent<T>();
    }

    private static Button Button(string name, UnityAction onClick, Transform parent = null)
    {
        Button button = Make<Button>(name, parent);
        button.onClick.AddListener(onClick);
        return button;
    }

    private static VideoPlayer Player(VideoClip clip)
    {
        VideoPlayer player = Make<VideoPlayer>("VideoPlayer");
        player.clip = clip;
        return player;
    }

    private static AudioClip Audio(string name)
    {
        // Audio and video clips share one key space, so a name must not serve both, or the cast in
        // Asset throws.
        return Asset(name, () => new AudioClip(name));
    }

    private static VideoClip Video(string name, double length)
    {
        // The length given on first use sticks; later calls with the same name get that clip
        // whatever length they pass.
        return Asset(name, () => new VideoClip(name, length));
    }

    private static T Asset<T>(string name, System.Func<T> make) where T : Object
    {
        if (!assets.TryGetValue(name, out Object asset))
        {
            assets[name] = asset = make();
        }

        return (T)asset;
    }

    private static void Set(object target, params (string field, object value)[] fields)
    {
        foreach ((string field, object value) in fields)
        {
            // Private fields declared on a base class are not found; a wrong name makes GetField
            // return null and SetValue throw, and a value of the wrong type throws too.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }

    // A button's call set in the editor, by method name.
    private static void Call(object target, string method)
    {
        // GetMethod sees public methods only; a missing name makes it return null and the call
        // throw.
        target.GetType().GetMethod(method).Invoke(target, null);
    }
}
