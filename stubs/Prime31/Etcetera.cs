// Stand-in for Prime31's Etcetera plug-in for Android: a device where the user has granted the
// permissions (a permission request is answered on the objects holding EtceteraAndroidEventListener).
// Web views, the e-mail composer, toasts and the store page are only logged; the user closes the
// web view and cancels the album picker.
using System;
using System.Linq;
using UnityEngine;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        public static bool checkSelfPermission(string permission) { return true; }

        public static bool shouldShowRequestPermissionRationale(string permission) { return false; }

        public static void requestPermissions(string[] permissions, int requestCode)
        {
            string json = MiniJSON.Json.Serialize(new EtceteraAndroidManager.PermissionsResult { requestCode = requestCode, permissions = permissions, grantResults = permissions.Select(p => true).ToArray() });
            foreach (var listener in UnityEngine.Object.FindObjectsOfType<EtceteraAndroidEventListener>())
                listener.SendMessage("onRequestPermissionsResult", json, SendMessageOptions.DontRequireReceiver);
        }

        public static void showCustomWebView(string url, bool disableTitle, bool disableBackButton)
        {
            Debug.Log("EtceteraAndroid web view: " + url + " (closed)");
            EtceteraAndroidManager.RaiseWebViewCancelled();
        }

        public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
        {
            Debug.Log("EtceteraAndroid e-mail to " + toAddress + ": " + subject + "\n" + text);
        }

        public static void showToast(string text, bool useShortDuration) { Debug.Log("EtceteraAndroid toast: " + text); }

        public static void openReviewPageInPlayStore(bool openedFromAppStore) { Debug.Log("EtceteraAndroid: store review page"); }

        public static void promptForPictureFromAlbum(string name) { Debug.Log("EtceteraAndroid album picker: cancelled"); }
    }

    public static class EtceteraAndroidManager
    {
        public class PermissionsResult
        {
            public int requestCode;
            public string[] permissions;
            public bool[] grantResults;
        }

        public static event Action webViewCancelledEvent;
        public static event Action<string> albumChooserSucceededEvent;

        internal static void RaiseWebViewCancelled() { webViewCancelledEvent?.Invoke(); }
    }

    public class EtceteraEventListener : MonoBehaviour { }

    public class EtceteraAndroidEventListener : MonoBehaviour { }
}
