// Stand-in for Prime31's Etcetera plug-in for Android: a device where the user has granted the
// permissions (a permission request is answered on the objects holding EtceteraAndroidEventListener).
// Web views, the e-mail composer, toasts and the store page are only logged; the user closes the
// web view. The album picker answers with the image file named by SPACE_ALBUM_PICTURE on the next
// frame, as the plug-in's callback arrives (albumChooserSucceededEvent with its full path); when
// that is not set, the user cancels the picker.
using System;
using System.IO;
using System.Linq;
using MovementEffects;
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

        public static void promptForPictureFromAlbum(string name)
        {
            string picture = Environment.GetEnvironmentVariable("SPACE_ALBUM_PICTURE");
            if (string.IsNullOrEmpty(picture))
            {
                Debug.Log("EtceteraAndroid album picker: cancelled");
                return;
            }
            string path = Path.GetFullPath(picture);
            Debug.Log("EtceteraAndroid album picker: " + path);
            Timing.CallDelayed(0f, () => EtceteraAndroidManager.RaiseAlbumChooserSucceeded(path));
        }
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

        internal static void RaiseAlbumChooserSucceeded(string path) { albumChooserSucceededEvent?.Invoke(path); }
    }

    public class EtceteraEventListener : MonoBehaviour { }

    public class EtceteraAndroidEventListener : MonoBehaviour { }
}
