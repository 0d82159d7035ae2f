// The renderer's plain stand-in, in text: what the canvas shows, layer by layer (screens, overlays,
// the scrim behind modal popups, popups, toasters, tutorial), each open one headed "== name", as
// an indented list of the active objects (leaving out what a CanvasGroup has faded to alpha 0) that show text (Text, InputField) or take a tap or drag, by name; names that several shown objects share are numbered
// (Name#2). Once a room is loaded, its spawners with the item each one holds.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Display
{
    static List<(GameObject go, int depth, string label)> Shown()
    {
        var shown = new List<(GameObject, int, string)>();
        var layers = CanvasLayers.Instance;
        if (layers == null || !layers.gameObject.activeInHierarchy) return shown;
        foreach (var layer in new[] { layers.screens, layers.overlay, layers.scrim.transform, layers.popups, layers.effects, layers.tutorial })
            foreach (Transform child in layer.gameObject == layers.scrim ? new[] { layer } : (IEnumerable)layer)
                if (Seen(child))
                {
                    shown.Add((child.gameObject, 0, Label(child.gameObject) ?? ""));
                    foreach (Transform part in child) Walk(part, 1, shown);
                }
        var counts = shown.GroupBy(s => s.Item1.name).ToDictionary(g => g.Key, g => g.Count());
        var seen = new Dictionary<string, int>();
        for (int i = 0; i < shown.Count; i++)
        {
            var (go, depth, label) = shown[i];
            string name = go.name;
            if (counts[name] > 1) name += "#" + (seen[go.name] = seen.GetValueOrDefault(go.name) + 1);
            shown[i] = (go, depth, name + label);
        }
        return shown;
    }

    static void Walk(Transform t, int depth, List<(GameObject, int, string)> shown)
    {
        if (!Seen(t)) return;
        string label = Label(t.gameObject);
        if (label != null) shown.Add((t.gameObject, depth++, label));
        foreach (Transform child in t) Walk(child, depth, shown);
    }

    /// <summary>Active and not under a CanvasGroup faded to alpha 0, as a phone shows it.</summary>
    static bool Seen(Transform t)
    {
        return t.gameObject.activeInHierarchy && t.GetComponentsInParent<CanvasGroup>().All(g => g.alpha > 0f);
    }

    /// <summary>What the object shows or takes, or null if nothing.</summary>
    static string Label(GameObject go)
    {
        var field = go.GetComponent<InputField>();
        if (field != null && field.isActiveAndEnabled) return " [type] \"" + Short(field.text) + "\"";
        bool reached = EventSystem.Reaches(go);
        bool tap = reached && (Takes<IPointerClickHandler>(go) || Takes<IPointerDownHandler>(go)), drag = reached && Takes<IDragHandler>(go);
        var text = go.GetComponent<Text>();
        string shows = text != null && text.isActiveAndEnabled && text.text.Length > 0 ? ": \"" + Short(text.text) + "\"" : "";
        if (!tap && !drag && shows.Length == 0) return null;
        return (tap ? " [tap]" : "") + (drag ? " [drag]" : "") + shows;
    }

    static string Short(string text)
    {
        text = text.Replace("\n", " ");
        return text.Length > 100 ? text.Substring(0, 97) + "..." : text;
    }

    static bool Takes<T>(GameObject go) where T : class
    {
        return go.GetComponents<T>().Any(c => !(c is Behaviour b) || b.isActiveAndEnabled);
    }

    public static string Render()
    {
        var text = new StringBuilder("----\n");
        foreach (var (go, depth, label) in Shown()) text.Append(depth == 0 ? "== " : new string(' ', 2 * depth)).Append(label).Append('\n');
        var room = ChallengeManager.Instance == null ? null : ChallengeManager.Instance.RoomData;
        if (room != null && ScreenManager.Instance.OpenScreen is RoomDesignScreen)
            foreach (var spawner in room.Spawners)
            {
                var item = room.GetPreview(spawner) ?? (room.Items.TryGetValue(spawner, out var owned) ? owned : null);
                text.Append("room ").Append(spawner.name).Append(": ").Append(item == null ? "empty" : item.displayName)
                    .Append(room.GetPreview(spawner) != null ? " (preview)" : "").Append('\n');
            }
        return text.ToString().TrimEnd('\n');
    }

    /// <summary>A shown object by its shown name (Name#2 where several share it), its unique name, or its path from the canvas.</summary>
    public static GameObject Find(string name, out string error)
    {
        error = null;
        var shown = Shown();
        var exact = shown.Where(s => s.label.StartsWith(name + " [") || s.label.StartsWith(name + ":") || s.label == name).ToList();
        if (exact.Count == 1) return exact[0].go;
        var named = shown.Where(s => s.go.name == name).ToList();
        if (named.Count > 1) { error = name + " names " + named.Count + " objects: say " + name + "#1 to " + name + "#" + named.Count; return null; }
        var layers = CanvasLayers.Instance;
        var all = layers == null ? new List<Transform>() : layers.GetComponentsInChildren<Transform>().Where(t => t.name == name).ToList();
        var found = layers == null ? null : name.Contains('/') ? layers.transform.Find(name) : all.Count == 1 ? all[0] : null;
        if (found != null && Seen(found)) return found.gameObject;
        error = "No active object " + name;
        return null;
    }
}
