using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

// The engine's state is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a clean engine with its own, empty preferences file, and plays through the
/// start's scenes and commands.
/// </summary>
public abstract class GameTest
{
    private static readonly string prefsFile = Path.Combine(Path.GetTempPath(), "playerprefs-tests-" + Environment.ProcessId + ".txt");

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
        File.Delete(prefsFile);
        Engine.Reset();
        Scenes.Register();
    }

    protected static string Scene
    {
        get { return SceneManager.GetActiveScene().name; }
    }

    protected static AudioSource Bgm
    {
        get { return Program.Source("bgmSource"); }
    }

    protected static AudioSource Voice
    {
        get { return Program.Source("voiceSource"); }
    }

    protected static VideoPlayer Video
    {
        get { return Find<VideoPlayer>("VideoPlayer"); }
    }

    protected static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Program.Run(0f);
    }

    // A new run of the program: what was saved is read again.
    protected static void Restart()
    {
        Engine.Reset();
        Load("Title");
    }

    protected static T Find<T>(string name)
    {
        GameObject found = GameObject.Find(name);
        return found == null ? default : found.GetComponent<T>();
    }

    protected static string Text(string name)
    {
        return Find<TMP_Text>(name).text;
    }

    protected static int Score()
    {
        return int.Parse(Regex.Match(Text("ScoreText"), "<size=70>(\\d+)</size>").Groups[1].Value);
    }

    // The SEs played since the last call.
    protected static string[] SEs()
    {
        AudioSource se = Program.Source("seSource");
        string[] names = se.oneShots.Select(c => c.name).ToArray();
        se.oneShots.Clear();
        return names;
    }

    // Each tap waits out its 2 s reaction, since a tap while the bar is held scores nothing.
    protected static void Tap(float sliderValue, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            Program.Slide("TimingSlider", sliderValue);
            Program.Click("ReactionA");
            Program.Run(2.1f);
        }
    }
}
