/*
 * Runs the game headless from standard input: it registers the scene builders and loads Title,
 * then turns each typed line into a click, hover, slider change, wait or window resize, runs
 * frames after it and prints a text snapshot. Snapshots collect components from active objects,
 * read AudioManager's private sources by reflection, and clear the one-shot list each time.
 * Quitting is noticed through Application.quitting, which ends the loop before anything more is
 * printed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The host: loads Title, runs frames of 1/60 s, and plays typed commands one a line until the
/// input ends or the game quits, printing the screen after each.
/// </summary>
public static class Program
{
    private const float FrameTime = 1f / 60f;

    private const string Usage = "commands: click NAME | hover NAME | slide NAME VALUE | wait SECONDS | resize WIDTH HEIGHT";

    public static void Main()
    {
        bool quit = false;
        // The loop tests this local before each read and before each print, so a command that
        // quits prints nothing further.
        Application.quitting += () => quit = true;

        Scenes.Register();
        SceneManager.LoadScene("Title");
        // Run(0f) still runs one frame, plus one more after any frame that reports a scene load,
        // so the first snapshot shows Title after its Start.
        Run(0f);
        Console.WriteLine(Show());

        string line;

        // ReadLine gives null at the end of input, which ends the program; quit is tested first,
        // so no line is read after the game quits.
        while (!quit && (line = Console.ReadLine()) != null)
        {
            if (!Command(line))
            {
                Console.WriteLine(Usage);
            }
            else if (!quit)
            {
                Console.WriteLine(Show());
            }
        }
    }

    /// <summary>
    /// Plays one typed command and the frames after it; false when the line is no command.
    /// </summary>
    public static bool Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float seconds = 0f;

        switch (words.Length > 0 ? words[0] : "")
        {
            case "click" when words.Length == 2:
                Click(words[1]);
                break;
            case "hover" when words.Length == 2:
                Hover(words[1]);
                break;
            // Invariant culture makes "0.5" parse in any locale; "0,5" fails and the line counts
            // as no command.
            case "slide" when words.Length == 3 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value):
                Slide(words[1], value);
                break;
            case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds):
                // Only the frames below.
                break;
            // Zero or negative sizes, extra words or non-numbers fall through to default and print
            // the usage.
            case "resize" when words.Length == 3 && int.TryParse(words[1], out int width) && int.TryParse(words[2], out int height) && width > 0 && height > 0:
                Screen.SetResolution(width, height, false);
                break;
            default:
                return false;
        }

        // Frames run after the action, so whatever the click or slide changed has had at least one
        // frame of Start and Update before Show.
        Run(seconds);
        return true;
    }

    /// <summary>
    /// Runs frames for that much time, at least one; a scene that the last frame loaded gets its
    /// first frame too, so that its Start has run.
    /// </summary>
    public static void Run(float seconds)
    {
        // One second is 1 / (1/60), which rounds up to 60 frames; zero or a negative time still
        // gives one frame.
        int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime));
        bool loaded = false;

        // A load on the final frame, or a chain of loads, keeps the loop going one frame past each
        // load.
        for (int i = 0; i < frames || loaded; i++)
        {
            loaded = Engine.Frame(FrameTime);
        }
    }

    public static void Click(string name)
    {
        // Find returns the first active object with that name, so a missing button, or one under
        // an inactive panel, reports as not shown.
        Button button = Shown<Button>(name);

        if (button == null || !button.interactable)
        {
            Console.WriteLine(name + " is not shown or not clickable");
            return;
        }

        // Listeners are called directly, without pointer events, so hover handlers don't fire on a
        // click.
        button.onClick.Invoke();
    }

    public static void Hover(string name)
    {
        GameObject target = GameObject.Find(name);

        if (target == null)
        {
            Console.WriteLine(name + " is not shown");
            return;
        }

        // Every component on this object that handles pointer enter gets its own empty event data;
        // nothing on parents or children is reached.
        foreach (IPointerEnterHandler handler in target.GetComponents<IPointerEnterHandler>())
        {
            handler.OnPointerEnter(new PointerEventData());
        }
    }

    public static void Slide(string name, float value)
    {
        Slider slider = Shown<Slider>(name);

        if (slider == null)
        {
            Console.WriteLine(name + " is not shown");
            return;
        }

        slider.value = value;
    }

    /// <summary>
    /// One of AudioManager's sources: bgmSource, seSource or voiceSource.
    /// </summary>
    public static AudioSource Source(string field)
    {
        // A name that is not a private instance field of AudioManager makes GetField return null
        // and the call throw.
        return (AudioSource)typeof(AudioManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AudioManager.Instance);
    }

    /// <summary>
    /// What the screen shows and the speakers play, in one block; the SEs are those played since
    /// the last block.
    /// </summary>
    public static string Show()
    {
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("== " + SceneManager.GetActiveScene().name + " ==");
        screen.AppendLine("texts: " + List(Shown<TMP_Text>().Where(t => t.text != ""), t => t.gameObject.name + " \"" + t.text + "\""));
        screen.AppendLine("buttons: " + List(Shown<Button>(), b => b.gameObject.name + (b.interactable ? "" : " (not clickable)")));
        screen.AppendLine("sliders: " + List(Shown<Slider>(), s => s.gameObject.name + " " + Number(s.value)));
        screen.AppendLine("video: " + List(Shown<VideoPlayer>().Where(v => v.clip != null), v => v.clip.name + (v.isPlaying ? " playing" : " stopped")));

        if (AudioManager.Instance != null)
        {
            AudioSource bgm = Source("bgmSource");
            AudioSource voice = Source("voiceSource");
            AudioSource se = Source("seSource");
            screen.AppendLine("bgm: " + Playing(bgm) + ", volume " + Number(bgm.volume));
            screen.AppendLine("voice: " + Playing(voice) + ", volume " + Number(voice.volume));
            screen.AppendLine("se: " + List(se.oneShots, c => c.name) + ", volume " + Number(se.volume));
            // Clearing here, and only here, limits the next block to the sound effects played
            // since this one.
            se.oneShots.Clear();
        }

        // First throws when no active Camera exists; each scene builder adds Main Camera through
        // Common.
        Rect rect = Shown<Camera>().First().rect;
        screen.AppendLine("camera: x " + Number(rect.x) + " y " + Number(rect.y) + " width " + Number(rect.width) + " height " + Number(rect.height));
        screen.Append("images: " + List(Shown<Image>(), i => i.gameObject.name + " alpha " + Number(i.color.a)));
        return screen.ToString();
    }

    private static T Shown<T>(string name) where T : Component
    {
        GameObject target = GameObject.Find(name);
        return target == null ? null : target.GetComponent<T>();
    }

    private static T[] Shown<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Exclude);
    }

    private static string List<T>(System.Collections.Generic.IEnumerable<T> items, Func<T, string> show)
    {
        string list = string.Join(", ", items.Select(show));
        // An empty list prints as "none", as in "buttons: none".
        return list == "" ? "none" : list;
    }

    private static string Playing(AudioSource source)
    {
        return source.clip == null ? "none" : source.clip.name + (source.isPlaying ? " playing" : " stopped");
    }

    private static string Number(float value)
    {
        return value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
