// The start: does the host's part for the TV station's scripts. It builds the scene, runs the player
// loop in real time, and takes typed lines as the user's input (see the README for the commands).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Runs the TV station without a window: Main builds the scene, optionally takes the chat host and
/// port from two arguments, and steps the engine about every 15 ms with the real elapsed time. A
/// background thread queues typed lines, and the loop passes them one at a time to Command. Command
/// presses keys, clicks, types, slides, waits, prints the tree, or answers an open file dialog. The
/// loop ends on Application.Quit, or once input has closed and no wait or frame gate is pending.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scene.PrepareWorkingFolder();
        Scene scene = Scene.Build();
        if (args.Length == 2)
        {
            scene.twitchStream.host = args[0];
            scene.twitchStream.port = int.Parse(args[1]);
        }

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0, busyUntil = 0;
        int nextFrame = 0;
        // With input closed, the loop still runs until both gates open, so a final "wait 5" keeps
        // frames going for five seconds before the program exits.
        while (!Engine.quitting && !(lines.IsCompleted && clock.Elapsed.TotalSeconds >= busyUntil && Engine.frameCount >= nextFrame))
        {
            if (Engine.frameCount >= nextFrame && clock.Elapsed.TotalSeconds >= busyUntil && lines.TryTake(out string line))
            {
                try
                {
                    busyUntil = clock.Elapsed.TotalSeconds + Command(line.Trim());
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                // Two frames must pass before the next line. At frame 10, "key E" sets nextFrame
                // to 12; Input.Press puts E down on frame 11 and up on frame 12, and only then is
                // the next line taken.
                nextFrame = Engine.frameCount + 2;
            }
            Thread.Sleep(15);
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;
        }
    }

    // Returns the seconds to wait before the next line.
    public static double Command(string line)
    {
        // While a load dialog waits, every line goes to it as the answer, whether it looks like a
        // command or is empty.
        if (FileBrowser.IsOpen)
        {
            FileBrowser.Submit(line);
            return 0;
        }
        // The line splits into at most three words, so the third keeps its spaces: "type
        // SeriesInventory/Name Late Night" sets the text "Late Night".
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "key":
                Input.Press(words[1].Split('+').Select(Key).ToArray());
                break;
            case "click":
                Click(Find(words[1]), words.Length > 2 ? int.Parse(words[2]) : 1);
                break;
            case "type":
                TMP_InputField field = Find(words[1]).GetComponent<TMP_InputField>();
                field.text = words.Length > 2 ? words[2] : "";
                // Setting text fires no event, so onEndEdit is raised by hand, as if the user had
                // left the field.
                field.onEndEdit.Invoke(field.text);
                break;
            case "slide":
                Find(words[1]).GetComponent<Slider>().value = float.Parse(words[2], CultureInfo.InvariantCulture);
                break;
            case "wait":
                return double.Parse(words[1], CultureInfo.InvariantCulture);
            case "show":
                foreach (GameObject root in Engine.roots)
                    Show(root, "");
                break;
            case null:
                break;
            default:
                Console.WriteLine("commands: key K[+K], click PATH [2], type PATH TEXT, slide PATH VALUE, wait SECONDS, show");
                break;
        }
        return 0;
    }

    static KeyCode Key(string name)
    {
        return name.ToLower() == "ctrl" ? KeyCode.LeftControl : Enum.Parse<KeyCode>(name, true);
    }

    // A path names an active root, then each child by its name or its index.
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        // GameObject.Find searches every active object, not only roots, so "AddShowing/Save" works
        // without naming LPanel. A first name that isn't found gives null, and .transform then
        // throws.
        Transform found = GameObject.Find(parts[0]).transform;
        // A numeric part takes the child at that index among all children, active or not, so a
        // child named "2" can't be reached by name. A name part takes the first active child with
        // that name.
        foreach (string part in parts.Skip(1))
            found = int.TryParse(part, out int index) ? found.GetChild(index)
                : found.Cast<Transform>().First(child => child.gameObject.activeSelf && child.gameObject.name == part);
        if (!found.gameObject.activeInHierarchy)
            throw new InvalidOperationException(path + " is not active");
        return found.gameObject;
    }

    static void Click(GameObject target, int clicks)
    {
        Button button = target.GetComponent<Button>();
        for (int count = 1; count <= clicks; count++)
        {
            // onClick fires only on an interactable button, but click handlers are called either
            // way, with clickCount 1 and then 2 for "click PATH 2".
            if (button != null && button.interactable)
                button.onClick.Invoke();
            target.GetComponent<IPointerClickHandler>()?.OnPointerClick(new PointerEventData { clickCount = count });
        }
    }

    static void Show(GameObject go, string indent)
    {
        if (!go.activeSelf)
            return;
        string line = indent + go.name;
        if (go.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI label)
            line += " \"" + label.text + "\"";
        if (go.GetComponent<TMP_InputField>() is TMP_InputField field)
            line += " [" + field.text + "]";
        if (go.GetComponent<Slider>() is Slider slider)
            line += " = " + slider.value;
        if (go.GetComponent<Button>() is Button button && !button.interactable)
            line += " (disabled)";
        if (go.GetComponent<VideoPlayer>() is VideoPlayer video)
            line += " video: " + (video.isPlaying ? "playing " : "stopped ") + video.url + " " + video.time.ToString("F1") + "/" + video.length.ToString("F1") + " s, volume " + video.GetDirectAudioVolume(0);
        Console.WriteLine(line);
        foreach (Transform child in go.transform)
            Show(child.gameObject, indent + "  ");
    }
}
