/*
 * Adds the game's manager components to this GameObject, grouped by Engine.ProcessingMode, and
 * removes them again. LOADING adds infrastructure managers, SERVERRENDER adds only the item and
 * challenge managers, and GAME adds nothing. PROCESSING adds the gameplay managers, plus optional
 * SDK objects chosen by config flags. PROCESSING registers loadables with LoadingManager.Instance,
 * and in this class only the LOADING case adds a LoadingManager, so LOADING is expected to run
 * first. Deinit removes LoadingManager after PROCESSING, and DeinitGame destroys a fixed list of
 * managers immediately.
 */
using UnityEngine;
using Prime31;

namespace com.dalvalin.space
{
	public class SpaceStartup : MonoBehaviour
	{

		/// <summary>
		/// Each call adds components only for the given mode, so a full start-up calls this once
		/// per mode in turn.
		/// </summary>
		public void AddManagers(Engine.ProcessingMode mode)
		{
			switch (mode)
			{
				// LOADING adds the infrastructure managers: platform listeners, web service, assets,
				// popups and loading.
				case Engine.ProcessingMode.LOADING:
					gameObject.AddComponent<EtceteraEventListener>();
					gameObject.AddComponent<EtceteraAndroidEventListener>();
					gameObject.AddComponent<MemoryManager>();
					gameObject.AddComponent<PoolManager>();
					gameObject.AddComponent<PopupManager>();
					gameObject.AddComponent<LoginManager>();
					gameObject.AddComponent<WebServiceManager>();
					gameObject.AddComponent<AssetManager>();
					gameObject.AddComponent<AssetBundleManager>();
					gameObject.AddComponent<GamedataManager>();
					gameObject.AddComponent<ToasterManager>();
					gameObject.AddComponent<FacebookManager>();
					gameObject.AddComponent<LoadingManager>();
					gameObject.AddComponent<VersionManager>();
					gameObject.AddComponent<PermissionManager>();
					break;

				// Adds none of LOADING's infrastructure, only the item and challenge managers.
				case Engine.ProcessingMode.SERVERRENDER:
					gameObject.AddComponent<ItemManager>();
					gameObject.AddComponent<ChallengeManager>();
					break;
				
				case Engine.ProcessingMode.GAME:
					
					break;
				
				case Engine.ProcessingMode.PROCESSING:
					gameObject.AddComponent<UserLevelManager>();
					gameObject.AddComponent<StoreManager>();
					gameObject.AddComponent<IAPManager>();
					gameObject.AddComponent<ItemManager>();
					gameObject.AddComponent<ChallengeManager>();
					gameObject.AddComponent<UserManager>();
					gameObject.AddComponent<VotingManager>();
					gameObject.AddComponent<MailManager>();
					gameObject.AddComponent<TutorialManager>();
					gameObject.AddComponent<SharingManager>();
					gameObject.AddComponent<RateAppManager>();
					gameObject.AddComponent<SurveyManager>();

					// Each optional SDK is switched on by its own config key, and a missing key
					// counts as false.
					bool usingHelpshift = Util.GetBool(Engine.GameData.config, "FEATURE_HELPSHIFT", false);
					if (usingHelpshift) HelpShiftManager.CreateHelpShiftObject(); 

					bool usingAdjust = Util.GetBool(Engine.GameData.config, "FEATURE_SDK_ADJUST", false);
					if (usingAdjust) com.adjust.sdk.Adjust.CreateAdjustObject();

					bool usingTapjoy = Util.GetBool(Engine.GameData.config, "FEATURE_TAPJOY", false);
					if (usingTapjoy) TapjoyManager.CreateTapJoyObject();

					bool usingVideoAds = Util.GetBool(Engine.GameData.config, "FEATURE_VIDEO_ADS", false);
					// With video ads switched off, an existing ads manager instance is only marked
					// as not initialized, not destroyed.
					if (usingVideoAds) ZenmetorAdsManager.CreateZenmetorAdsObject();
					else if(ZenmetorAdsManager.Instance != null) ZenmetorAdsManager.Instance.isInitialized = false;
					
					// These lines come after the AddComponent calls above so the IAP and user
					// managers exist when they are registered as loadables.
					LoadingManager.Instance.RegisterLoadable(IAPManager.Instance);
					LoadingManager.Instance.RegisterLoadable(UserManager.Instance);
					break;
			}
		}

		/// <summary>
		/// Only PROCESSING has teardown, and it removes just LoadingManager. Object.Destroy defers
		/// the removal until later in the frame, so the component still exists for the rest of this
		/// call.
		/// </summary>
		public void Deinit(Engine.ProcessingMode mode)
		{
			switch (mode)
			{
				case (Engine.ProcessingMode.PROCESSING):
					Object.Destroy(GetComponent<LoadingManager>());
					break;
			}
		}

		/// <summary>
		/// DestroyImmediate removes each component before the next line runs, so every component is
		/// gone, in the listed order, by the time this method returns.
		/// </summary>
		public void DeinitGame()
		{
			DestroyImmediate(GetComponent<RateAppManager>());
			DestroyImmediate(GetComponent<SharingManager>());
			DestroyImmediate(GetComponent<MailManager>());
			DestroyImmediate(GetComponent<VotingManager>());
			DestroyImmediate(GetComponent<ChallengeManager>());
			DestroyImmediate(GetComponent<UserLevelManager>());
			DestroyImmediate(GetComponent<UserManager>());
			DestroyImmediate(GetComponent<ItemManager>());
			DestroyImmediate(GetComponent<IAPManager>());
			DestroyImmediate(GetComponent<StoreManager>());
			DestroyImmediate(GetComponent<PopupManager>());
			DestroyImmediate(GetComponent<LoadingManager>());
			DestroyImmediate(GetComponent<ToasterManager>());
			DestroyImmediate(GetComponent<GamedataManager>());
			DestroyImmediate(GetComponent<PoolManager>());
			DestroyImmediate(GetComponent<AssetBundleManager>());
			DestroyImmediate(GetComponent<AssetManager>());
			DestroyImmediate(GetComponent<WebServiceManager>());
			DestroyImmediate(GetComponent<MemoryManager>());
			DestroyImmediate(GetComponent<FacebookManager>());
			DestroyImmediate(GetComponent<EtceteraAndroidEventListener>());
			DestroyImmediate(GetComponent<EtceteraEventListener>());
			DestroyImmediate(GetComponent<VersionManager>());
			DestroyImmediate(GetComponent<TutorialManager>());
			DestroyImmediate(GetComponent<SurveyManager>());
			DestroyImmediate(GetComponent<PermissionManager>());
		}

	}

}
