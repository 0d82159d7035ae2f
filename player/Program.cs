// The start: what Unity's player does for the game's scene and no more. It points the game's data
// folder and its fixed hosts at this machine, creates the scene's GameObject carrying EngineConfig
// and Engine (whose Awake boots the game), and runs the player loop at its frame rate until
// Application.Quit or SPACE_RUN_SECONDS.
using System;
using System.IO;
using com.dalvalin.space;
using UnityEngine;

static class Program
{
    static void Main()
    {
        Default("SPACE_DATA_DIR", Path.Combine(Directory.GetCurrentDirectory(), "player-data"));
        Default("SPACE_SERVER", "http://127.0.0.1:5055");

        var engineObject = new GameObject("Engine");
        engineObject.SetActive(false);
        var config = engineObject.AddComponent<EngineConfig>();
        config.assetMode = AssetMode.ProductionMode;
        config.filterItems = true;
        engineObject.AddComponent<Engine>();
        engineObject.SetActive(true);

        float.TryParse(Environment.GetEnvironmentVariable("SPACE_RUN_SECONDS"), out float seconds);
        EngineLoop.Run(seconds);
    }

    static void Default(string name, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
    }
}
