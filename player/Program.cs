using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player: loads the scene, runs about 30 frames a second on the main thread until quit, and reads
/// the user's input a line at a time: type PATH TEXT, click PATH, show [PATH], quit.
/// </summary>
public static class Program
{
    /// <summary>
    /// Set once in Main before any command runs; Find and Command both start from it.
    /// </summary>
    static GameObject canvas;

    public static int Main()
    {
        // The scripts point the ping at this machine.
        var pingip = Environment.GetEnvironmentVariable("PINGIP");
        if (!string.IsNullOrEmpty(pingip)) PlayerPrefs.SetString("pingip", pingip);
        // The reader thread queues lines here. TryTake below never blocks, so frames keep running
        // while no input arrives.
        var input = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            // End of input queues a quit, so closing stdin ends the player instead of looping
            // forever.
            input.Add("quit");
        }) { IsBackground = true }.Start();

        canvas = SceneBuilder.Build();
        canvas.SetActive(true);
        while (true)
        {
            Host.Frame();
            // Every queued line runs before the next frame, in the order it arrived.
            while (input.TryTake(out var line))
                if (!Command(line.Trim()))
                {
                    Host.Quit();
                    // Output is flushed first because Environment.Exit ends the process without
                    // returning through Main.
                    Console.Out.Flush();
                    Environment.Exit(0);
                }
            // This gives at most about 30 frames a second: 33 ms of sleep plus the time the frame
            // itself takes.
            Thread.Sleep(33);
        }
    }

    /// <summary>
    /// Transform.Find searches below the canvas, so a leading "Canvas/" is cut off:
    /// "Canvas/mainUI/setting" looks up "mainUI/setting". A path that is not found gives null.
    /// </summary>
    static Transform Find(string path) =>
        path == "" || path == "Canvas" ? canvas.transform : canvas.transform.Find(path.StartsWith("Canvas/") ? path.Substring(7) : path);

    static bool Command(string line)
    {
        // The line is split into at most three parts, so the text keeps its spaces: "type
        // Canvas/loginUI/username a b" sets "a b".
        var words = line.Split(new[] { ' ' }, 3);
        var target = words.Length > 1 ? Find(words[1]) : canvas.transform;
        switch (words[0])
        {
            case "quit":
                return false;
            case "show" when target != null:
                Show(target, "");
                break;
            // A null target or a missing component falls through to the usage message.
            case "type" when target?.GetComponent<InputField>() != null:
                target.GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                break;
            case "click" when target?.GetComponent<Button>() != null:
                target.GetComponent<Button>().onClick.Invoke();
                break;
            // A Button is checked first, so an object holding both a Button and a Toggle is
            // clicked as a button.
            case "click" when target?.GetComponent<Toggle>() != null:
                target.GetComponent<Toggle>().isOn = !target.GetComponent<Toggle>().isOn;
                break;
            case "":
                break;
            default:
                Console.WriteLine("usage: type PATH TEXT | click PATH | show [PATH] | quit  (no such object or command: " + line + ")");
                break;
        }
        return true;
    }

    static void Show(Transform t, string indent)
    {
        // The walk stops at the first inactive object and leaves out its whole subtree. If the
        // start object is inactive, nothing is printed.
        if (!t.gameObject.activeSelf) return;
        var s = indent + t.gameObject.name;
        if (t.GetComponent<Text>() != null) s += " \"" + t.GetComponent<Text>().text + "\"";
        if (t.GetComponent<InputField>() != null) s += " [" + t.GetComponent<InputField>().text + "]";
        if (t.GetComponent<Toggle>() != null) s += t.GetComponent<Toggle>().isOn ? " (on)" : " (off)";
        Console.WriteLine(s);
        foreach (Transform c in t) Show(c, indent + "  ");
    }
}
