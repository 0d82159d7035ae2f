// The start: what Unity's player does for the game's scene and no more. It points the game's data
// folder and its fixed hosts at this machine, creates the scene's objects (GameScene: the Engine
// object, whose Awake boots the game, and the objects beside it), and runs the player loop. It then does the phone's part:
// it prints what the screen shows (Display) and delivers the player's actions, read from standard
// input one per line, through the engine's EventSystem and Input; after each it runs the game's
// frames until the game settles. "quit", or the end of the input, quits as the player does.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;

static class Program
{
    static void Main()
    {
        Default("SPACE_DATA_DIR", Path.Combine(Directory.GetCurrentDirectory(), "player-data"));
        Default("SPACE_SERVER", "http://127.0.0.1:5055");

        GameScene.Create();

        Settle(1f);
        Console.WriteLine(Display.Render());
        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            string error = Act(line.Trim());
            if (error != null) Console.WriteLine(error);
            else Console.WriteLine(Display.Render());
        }
        Application.Quit();
        EngineLoop.SendQuit();
    }

    /// <summary>Carries out one action; the line saying why it could not, or null.</summary>
    static string Act(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string error = null, name;
        GameObject target;
        switch (words[0])
        {
            case "tap" when words.Length >= 2:
                name = string.Join(' ', words, 1, words.Length - 1);
                if ((target = Display.Find(name, out error)) != null && !EventSystem.Tap(target)) error = name + " takes no tap";
                break;
            case "drag" when words.Length >= 4 && float.TryParse(words[^2], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx)
                && float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy):
                name = string.Join(' ', words, 1, words.Length - 3);
                if ((target = Display.Find(name, out error)) != null && !EventSystem.Drag(target, new Vector2(dx, dy))) error = name + " takes no drag";
                break;
            case "type" when words.Length >= 3:
                string text = line.Substring(line.IndexOf(words[1], 5, StringComparison.Ordinal) + words[1].Length + 1);
                if ((target = Display.Find(words[1], out error)) != null && !EventSystem.Type(target, text)) error = words[1] + " takes no typing";
                break;
            case "back" when words.Length == 1:
                Input.PressKey(KeyCode.Escape);
                break;
            case "network" when words.Length == 2 && (words[1] == "off" || words[1] == "on"):
                Application.internetReachability = words[1] == "on" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                break;
            case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                Settle(seconds);
                return null;
            case "screen" when words.Length == 1:
                return null;
            case "quit" when words.Length == 1:
                Application.Quit();
                return null;
            default:
                return "Unknown command: " + line + " (tap <name>, drag <name> <dx> <dy>, type <name> <text>, back, network off|on, wait <seconds>, screen, quit)";
        }
        if (error != null) return error;
        Settle(1f);
        return null;
    }

    /// <summary>The game runs at least that long, then until no web request is in flight, for ten seconds at most.</summary>
    static void Settle(float seconds)
    {
        EngineLoop.RunSettled(seconds, seconds + 10f);
    }

    static void Default(string name, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
    }
}
