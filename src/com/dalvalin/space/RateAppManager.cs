/*
 * Decides when to prompt the player to rate the app and keeps the outcome in PlayerPrefs. Awake
 * restores the rated flag, the rated version and the last prompt time, and it clears the rated
 * flag when the configured rate version compares as changed. ShouldRateApp combines the flag with
 * a backoff measured from the last prompt. LaunchRateApp and DontPromptAnyMore both set the flag
 * so that the prompt stops.
 */
using UnityEngine;

namespace com.dalvalin.space
{
	public class RateAppManager : MonoBehaviour 
	{
		public static RateAppManager Instance;

		private long lastRatingPromptTime;
		private bool appHasBeenRated = false;
		private bool submissionPrompt = false;
		private string versionRated;

        #region Unity Callbacks

        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("DUPLICATE MANAGER ERROR " + this);
                return;
            }
            Instance = this;

            versionRated = PlayerPrefs.GetString(GameConstants.PlayerPrefKeys.LastVersionRated);
            appHasBeenRated = PlayerPrefs.GetInt(GameConstants.PlayerPrefKeys.RateUs) == 1;
            string lastTimeString = PlayerPrefs.GetString(GameConstants.PlayerPrefKeys.LastRateUsPromptTime);

            if (string.IsNullOrEmpty(versionRated))
            {
                versionRated = "0";
            }

            if (!string.IsNullOrEmpty(lastTimeString))
            {
                // A stored value that fails to parse leaves lastRatingPromptTime at zero, as if
                // the player had never been prompted.
                long.TryParse(lastTimeString, out lastRatingPromptTime);
            }

            string currentClientVersion = Util.GetString(Engine.GameData.config, "RATE_APP_VERSION", string.Empty);
            if (string.IsNullOrEmpty(currentClientVersion))
            {
                currentClientVersion = "0";
            }

            // A positive comparison of the stored rated version against the configured one resets
            // the rated flag and stores the configured version, so the prompt can show again.
            if (VersionManager.CompareVersion(versionRated, currentClientVersion) > 0)
            {
                PlayerPrefs.SetString(GameConstants.PlayerPrefKeys.LastVersionRated, currentClientVersion);
                PlayerPrefs.SetInt(GameConstants.PlayerPrefKeys.RateUs, 0);
                appHasBeenRated = false;
            }
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        #endregion

        public bool ShouldRateApp()
		{
            // With no prompt recorded the time is zero, so this becomes true once CSTime.Now
            // exceeds 172800; after ShowPopup stamps a time of, say, 1000, it stays false until
            // Now passes 173800.
            return !appHasBeenRated && ((lastRatingPromptTime + 172800L) < CSTime.Now);
        }

        public void DontPromptAnyMore()
        {
            appHasBeenRated = true;
            PlayerPrefs.SetInt(GameConstants.PlayerPrefKeys.RateUs, 1);
        }

		public void LaunchRateApp()
		{
            appHasBeenRated = true;

            // Rate it
            RateAppAndroid();
            PlayerPrefs.SetInt(GameConstants.PlayerPrefKeys.RateUs, 1);
		}

		private void RateAppAndroid()
		{
			Prime31.EtceteraAndroid.openReviewPageInPlayStore(false);
		}

        private void RateAppIOS()
        {

        }

        public void ShowPopup(long backoff)
        {
            // Only a positive backoff records the prompt time; otherwise the popup is queued
            // without restarting the wait.
            if(backoff > 0)
            {
                lastRatingPromptTime = CSTime.Now;
                PlayerPrefs.SetString(GameConstants.PlayerPrefKeys.LastRateUsPromptTime, lastRatingPromptTime.ToString());
            }

            PopupManager.Instance.QueuePopup("RateAppPopup", null);
        }

        public void ClearKeys()
        {
            PlayerPrefs.DeleteKey(GameConstants.PlayerPrefKeys.LastRateUsPromptTime);
            PlayerPrefs.DeleteKey(GameConstants.PlayerPrefKeys.RateUs);
            PlayerPrefs.DeleteKey(GameConstants.PlayerPrefKeys.LastVersionRated);
            versionRated = "0";
            lastRatingPromptTime = 0;
            appHasBeenRated = false;
        }
    }
}
