using System;
using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>
    /// What the navigation, debug, CMS, rendering, device and service jobs' tests share: the typed
    /// debug command line, the overlay's buttons and a log recorder.
    /// </summary>
    public static class JobsPrefabs
    {
        /// <summary>The game loaded for a returning player.</summary>
        public static GameHost Load(GameHost host)
        {
            PlayerFlows.LoadReturningPlayer(host);
            return host;
        }

        /// <summary>Types a line into the debug overlay's prompt and taps its enter button.</summary>
        public static void Type(string line)
        {
            EventSystem.Type(com.dalvalin.space.DebugOverlay.Instance.inputField.gameObject, line);
            Tap("EnterButton");
            EngineLoop.RunFrames(2);
        }

        /// <summary>Taps the debug overlay's button of that name (NextCategoryButton, EnterButton...).</summary>
        public static void Tap(string button)
        {
            EventSystem.Tap(com.dalvalin.space.DebugOverlay.Instance.transform.Find(button).gameObject);
        }

        /// <summary>Enters a challenge as the debug command c does, until its room shows.</summary>
        public static RoomDesignScreen EnterRoom(GameHost host, int challengeId)
        {
            Type("c " + challengeId);
            host.RunUntil(() => ChallengeManager.Instance.CurrentChallenge?.Id == challengeId && !ChallengeManager.Instance.ChallengeLoading, "the room of challenge " + challengeId);
            EngineLoop.RunFrames(2);
            return (RoomDesignScreen)Engine.screen.OpenScreen;
        }

        /// <summary>Taps the debug overlay's button of that name, after turning the pages to its category.</summary>
        public static void Press(string category, string name)
        {
            EventSystem.Tap(Row<DebugButton>(category, name).button.gameObject);
        }

        /// <summary>Drags the slider along its width as far as that value.</summary>
        public static void Slide(Slider slider, float value)
        {
            float width = ((RectTransform)slider.transform).rect.width * slider.transform.lossyScale.x;
            EventSystem.Drag(slider.gameObject, new Vector2((value - slider.value) / (slider.maxValue - slider.minValue) * width, 0f));
        }

        public static T Row<T>(string category, string name) where T : Component
        {
            var overlay = com.dalvalin.space.DebugOverlay.Instance;
            for (int i = 0; overlay.categoryLabel.text != category && i < 20; i++)
            {
                Tap("NextCategoryButton");
            }
            EngineLoop.RunFrame();
            foreach (var row in overlay.container.GetComponentsInChildren<T>())
            {
                if (((Text)row.GetType().GetField("nameLabel").GetValue(row)).text == name)
                {
                    EngineLoop.RunFrame();
                    return row;
                }
            }
            throw new InvalidOperationException("No row " + name + " under " + category);
        }

        /// <summary>The game's log from now until disposed.</summary>
        public sealed class Log : IDisposable
        {
            public readonly List<string> Lines = new List<string>();
            public Log() { Application.logMessageReceived += Add; }
            void Add(string message, string stackTrace, LogType type) { Lines.Add(message); }
            public bool Has(string text) { return Lines.Exists(line => line != null && line.Contains(text)); }
            public void Dispose() { Application.logMessageReceived -= Add; }
        }
    }
}
