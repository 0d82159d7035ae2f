// Stand-in for the Kochava attribution SDK: events and identity links go to the log; the device
// id is generated once and kept under persistentDataPath; no attribution ever arrives, so the
// attribution callback is never called.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Kochava
{
    public delegate void AttributionCallback(string data);

    public static void SetAttributionCallback(AttributionCallback callback) { }

    public static string GetKochavaDeviceId()
    {
        var path = Path.Combine(Application.persistentDataPath, "kochava-device-id");
        if (!File.Exists(path)) File.WriteAllText(path, "KA" + System.Guid.NewGuid().ToString("N"));
        return File.ReadAllText(path);
    }

    public static void FireEvent(string eventName, string eventData) { Debug.Log("Kochava event " + eventName + ": " + eventData); }

    public static void IdentityLink(Dictionary<string, object> identities) { Debug.Log("Kochava identity link: " + MiniJSON.Json.Serialize(identities)); }
}
