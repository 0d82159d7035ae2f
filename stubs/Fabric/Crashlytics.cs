// Stand-in for Fabric's Crashlytics: there is no crash-report service, so what it is given goes
// to the log.
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void Log(string message) { Debug.Log("Crashlytics: " + message); }
        public static void SetKeyValue(string key, string value) { Debug.Log("Crashlytics key " + key + " = " + value); }
        public static void SetUserIdentifier(string identifier) { Debug.Log("Crashlytics user id: " + identifier); }
        public static void SetUserEmail(string email) { Debug.Log("Crashlytics user e-mail: " + email); }
        public static void SetUserName(string name) { Debug.Log("Crashlytics user name: " + name); }
    }
}
