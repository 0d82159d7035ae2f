// Stand-in for the Tapjoy SDK for Unity: connecting and setting the user id succeed, and an
// offerwall placement gets content at once; showing it opens and closes a blank offerwall. No
// Tapjoy server is reached, so no currency is awarded.
using System;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action OnSetUserIDSuccess;
        public static event Action<string> OnSetUserIDFailure;
        public static event Action<string, int> OnAwardCurrencyResponse;
        public static event Action<string> OnAwardCurrencyResponseFailure;

        public static bool IsConnected { get; private set; }

        public static void Connect(string sdkKey)
        {
            IsConnected = true;
            OnConnectSuccess?.Invoke();
        }

        public static void SetUserID(string userId) { OnSetUserIDSuccess?.Invoke(); }
    }

    public class TJPlacement
    {
        public static event Action<TJPlacement> OnRequestSuccess;
        public static event Action<TJPlacement, string> OnRequestFailure;
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentShow;
        public static event Action<TJPlacement> OnContentDismiss;

        bool contentReady;

        public static TJPlacement CreatePlacement(string name) { return new TJPlacement(); }

        public void RequestContent()
        {
            contentReady = true;
            OnRequestSuccess?.Invoke(this);
            OnContentReady?.Invoke(this);
        }

        public bool IsContentReady() { return contentReady; }

        public void ShowContent()
        {
            contentReady = false;
            OnContentShow?.Invoke(this);
            OnContentDismiss?.Invoke(this);
        }
    }
}
