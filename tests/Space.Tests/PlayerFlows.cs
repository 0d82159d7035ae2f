using System;
using System.Collections.Generic;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>What the jobs' tests start from, and what they read of the stand-ins' logs.</summary>
    public static class PlayerFlows
    {
        /// <summary>Loads a player who finished the old tutorial (every step saved), so the feed opens.</summary>
        public static void LoadReturningPlayer(GameHost host)
        {
            PlayerPrefs.SetInt(TutorialManager.kLegacyTutorial, 1);
            host.LoadToGame();
        }

        /// <summary>A returning player in the room of a live challenge.</summary>
        public static RoomDesignScreen EnterALiveRoom(GameHost host)
        {
            LoadReturningPlayer(host);
            return JobAssets.Enter(host, 204);
        }

        /// <summary>The device's back key, and the frames that handle it.</summary>
        public static void Back()
        {
            Input.PressKey(KeyCode.Escape);
            EngineLoop.RunFrames(2);
        }

        /// <summary>The log lines starting with prefix while the action runs, without the prefix.</summary>
        public static List<string> Logged(string prefix, Action action)
        {
            var lines = new List<string>();
            Application.LogCallback log = (text, stack, type) => { if (text.StartsWith(prefix)) lines.Add(text.Substring(prefix.Length)); };
            Application.logMessageReceived += log;
            try { action(); } finally { Application.logMessageReceived -= log; }
            return lines;
        }
    }
}
