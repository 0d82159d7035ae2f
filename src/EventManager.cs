/*
 * Static publish/subscribe registry: each GameEvent maps to a multicast Action<object> that
 * AddListener extends, RemoveListener shrinks and Invoke calls with an optional payload.
 */
using System.Collections.Generic;
using System;
using com.dalvalin.space;

public class EventManager {
	private static Dictionary<GameEvent, Action<object>> gameEvents = new Dictionary<GameEvent, Action<object>>();

	public static void AddListener(GameEvent e, Action<object> handler) {
		if (!gameEvents.ContainsKey(e)) {
			gameEvents.Add(e, handler);
		} else {
			gameEvents[e] += handler;
		}
	}

	public static void RemoveListener(GameEvent e, Action<object> handler) {
		if (gameEvents.ContainsKey(e)) {
			gameEvents[e] -= handler;
		}
	}

	public static void Invoke(GameEvent e, object o = null) {
		// Removing every handler leaves the key mapped to null, hence the null check.
		if (gameEvents.ContainsKey(e) && gameEvents[e] != null) {
			gameEvents[e](o);
		}
	}

	public static void ClearEvents() {
		gameEvents = new Dictionary<GameEvent, Action<object>>();
	}
}
