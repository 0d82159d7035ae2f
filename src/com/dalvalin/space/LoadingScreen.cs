/*
 * Runs the startup screen: it shows a randomly chosen splash image and a version label, then
 * either the login and guest buttons or the loading bar. Start skips the buttons when
 * FacebookManager is already logged in or the user has declined before. Otherwise the buttons lead
 * to StartLoadingTransisition, which fades in the gradient and bar and then calls StartLoading.
 * StartLoading starts LoadingManager and a coroutine that copies its progress onto the bar every
 * frame. The overlays are hidden while the screen is enabled, and the splash texture is released
 * on destroy.
 */
using System.Collections.Generic;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public class LoadingScreen : UIScreen
    {
        /// <summary>
        /// Resources folder prefix, joined with one entry of splashImageNames.
        /// </summary>
        private const string splashPath = "UI/Textures/Splash/";

        public ImageLoader splashImage;
        public Image loadingBarFill;
        public Image loadingBar;
        public Image buttonGradiant;
        public Button facebookButton;
        public Button guestButton;
        public Text loadingProgressInfo;
        public Text versionInfo;
        /// <summary>
        /// The full path is kept so OnDestroy removes the same texture that Awake loaded.
        /// </summary>
        private string splashImageName = string.Empty;

        #region Unity event functions

        private void Awake()
        {
            // The integer Range excludes its upper bound, so the index always falls within
            // splashImageNames.
            int randomResult = UnityEngine.Random.Range(0, splashImageNames.Length);
            splashImageName = splashPath + splashImageNames[randomResult];
            splashImage.SetData(splashImageName, DownloadType.Resources);

            if (versionInfo != null)
            {
                SafeSet.SetText(versionInfo, "v" + VersionManager.GetVersion().version);

                versionInfo.gameObject.SetActive(true);
            }
        }

        private void Start()
        {
            if (FacebookManager.Instance.IsLoggedIn ||
                FacebookManager.Instance.UserDeclinedLoggingIn)
            {
                StartLoading();
                Color colour = buttonGradiant.color;
                // Same 0.7 alpha that _FadeIn fades toward, so skipping the buttons gives the same
                // gradient tint.
                colour.a = 0.7f;
                buttonGradiant.color = colour;
            }
        }

        private IEnumerator<float> _UpdateLoadBar()
        {
            // Keeps running until the fill image or LoadingManager is gone. Mathf.Max stops the
            // bar from moving back: progress 0.6 followed by 0.55 stays at 0.6.
            while (loadingBarFill != null && LoadingManager.Instance != null)
            {
                loadingBarFill.fillAmount = Mathf.Max(loadingBarFill.fillAmount, LoadingManager.Instance.CalculateProgress());
                loadingProgressInfo.text = LoadingManager.Instance.GetLoadingProgressInfo();
                // Yielding 0 waits one frame under Timing.
                yield return 0;
            }
        }

        private void OnEnable()
        {
            // The overlays (footer, header) stay hidden while the loading screen is shown.
            CanvasLayers.Instance.ShowOverlay(false);
        }

        private void OnDisable()
        {
            CanvasLayers.Instance.ShowOverlay(true);
        }

        private void OnDestroy()
        {
            splashImage.Clear();
            // Releases the texture by the path chosen in Awake.
            AssetManager.RemoveTexture(splashImageName);
        }


        #endregion

        #region  Public Methods

        public void StartLoading()
        {
            LoadingManager.Instance.StartLoading();
            facebookButton.gameObject.gameObject.SetActive(false);
            guestButton.gameObject.gameObject.SetActive(false);
            loadingBar.gameObject.SetActive(true);
            loadingProgressInfo.gameObject.SetActive(true);
            // The coroutine runs alongside loading; it does not block StartLoading.
            Timing.RunCoroutine(_UpdateLoadBar());
        }

        public void DisplayFriendsListUpdatePopup()
        {
            // The same action serves as the OK button and as the back-button override, so Back
            // behaves like OK. Loading starts only once EnsureFullyLoggedIn calls back.
            System.Action popupResult = () => {
                FacebookManager.Instance.EnsureFullyLoggedIn(() =>
                    {
                        StartLoading();
                        Color colour = buttonGradiant.color;
                        colour.a = 0.7f;
                        buttonGradiant.color = colour;
                    });

                Engine.input.backButtonOverride = null;
                PopupManager.Instance.DismissPopup();
            };

            Engine.input.backButtonOverride = popupResult;
            PopupManager.Instance.QueuePopup("GenericPopup",
                                             delegate(PopupBase popupBase)
                {
                    (popupBase as GenericPopup).SetData(new GenericPopup.Message()
                        {
                            title = "INTRODUCING BORROWING!",
                            text = "To start borrowing items from your\nfriends, we need to refresh your\nFacebook connection.",
                            showCloseButton = false,
                            boldText = string.Empty,
                            buttonDatas = new GenericButton.Data[]{new GenericButton.Data("OK", popupResult)}
                        });
                });
        }

        public void OnPlayAsGuestPressed()
        {
            // Start checks this flag, so later launches go straight to loading.
            FacebookManager.Instance.UserDeclinedLoggingIn = true;
            StartLoadingTransisition();
        }

        public void StartLoadingTransisition()
        {
            // Append runs StartLoading only after the 0.25-second fade finishes.
            Timing.RunCoroutine(_FadeIn(0.25f).Append(StartLoading));
        }

        private IEnumerator<float> _FadeIn(float timeToTake)
        {
            // The gradient's alpha goes to 0.7 while the bar goes from transparent to its own
            // alpha, both at elapsed/timeToTake. The last step can run slightly past 1, which
            // Color.Lerp clamps.
            float startTime = Timing.LocalTime;
            Color gradiantColorStart = buttonGradiant.color;
            Color gradiantColorEnd = buttonGradiant.color;
            gradiantColorEnd.a = 0.7f;
            loadingBar.gameObject.SetActive(true);
            Color loadingBarColorStart = loadingBar.color;
            loadingBarColorStart.a = 0f;
            Color loadingBarColorEnd = loadingBar.color;

            while (startTime + timeToTake >= Timing.LocalTime)
            {
                yield return 0;
                buttonGradiant.color = Color.Lerp(gradiantColorStart, gradiantColorEnd, (Timing.LocalTime - startTime) / timeToTake);
                loadingBar.color = Color.Lerp(loadingBarColorStart, loadingBarColorEnd, (Timing.LocalTime - startTime) / timeToTake);
            }

            // Puts the gradient back to the colour it had before the fade.
            buttonGradiant.color = gradiantColorStart;
        }

        public void OnFacebookLoginPressed()
        {
            // The toaster and the transition run only in the post-login callback.
            FacebookManager.Instance.EnsureFullyLoggedIn(() => { StartLoadingTransisition(); ToasterManager.DisplayLogInToaster(1, true); });
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Splash names appended to splashPath; Awake picks one at random.
        /// </summary>
        string[] splashImageNames = new string[]
        {
            "CH_LOADING_BEACHPATIO_2048",
            "CH_LOADING_LIBRARY_2048",
            "CH_LOADING_MARBLE_2048",
            "CH_LOADING_PALMSPRINGS_2048",
            "CH_LOADING_RUSTIC_2048",
            "CH_LOADING_VICTORIAN_2048"
        };
        #endregion
    }
}
