/*
 * Static pass-throughs to the Crashlytics API for breadcrumb logs, custom key-value pairs and user
 * identity fields, so callers need not reference the library directly. The component does nothing
 * on Start.
 */
using UnityEngine;
using Fabric.Crashlytics;

namespace com.dalvalin.space
{
    public class CrashManager : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
        }
        #region calls
        public static void Log(string message){
			Fabric.Crashlytics.Crashlytics.Log(message);
		}
		public static void SetKeyValue(string key, string value){
			Fabric.Crashlytics.Crashlytics.SetKeyValue(key, value);
		}
		public static void SetUserID(string identifier){
			// Also echoes the identifier to the Unity console before sending it.
			Debug.Log("CrashManager::SetUserID(" + identifier + ")");
			Fabric.Crashlytics.Crashlytics.SetUserIdentifier(identifier);
		}
		public static void SetUserEmail(string email){
			Fabric.Crashlytics.Crashlytics.SetUserEmail(email);
		}
		public static void SetUserName(string name){
			Fabric.Crashlytics.Crashlytics.SetUserName(name);
		}
		#endregion
    }
}
