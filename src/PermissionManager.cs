/*
 * Requests storage permission on Android and acts on the result. A request is tagged with one of
 * two codes: one for the loading flow, one for the profile flow. The result comes back as JSON to
 * onRequestPermissionsResult, which checks whether every permission was granted and dispatches by
 * code. A grant goes on to load the game or open the camera roll. A denial shows a popup that
 * retries, opens app settings or continues, depending on whether the system still lets the app ask
 * again.
 */
using UnityEngine;
using Prime31;
using com.dalvalin.space;

public class PermissionManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first component to run Start and cleared in OnDestroy, so Instance is null before
	/// Start and after teardown.
	/// </summary>
	static PermissionManager instance = null;
	
	/// <summary>
	/// The two codes let the result handler tell which flow made the request; a result carrying any
	/// other code is logged and then ignored.
	/// </summary>
	public static int permissionRequestAtLoadCode = 78525;
	public static int permissionRequestAtProfileCode = 52587;
	public static string storagePermission = "android.permission.WRITE_EXTERNAL_STORAGE";
	/// <summary>
	/// PlayerPrefs key recording that the permanent-denial popup at load has already been shown.
	/// </summary>
	static string permanentDenyStr = "NeverAskAgainDeny";

	public static PermissionManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	void Start()
	{
		if(instance == null)
		{
			instance = this;
		}
	}

	void OnDestroy()
	{
		instance = null;
	}

	void onRequestPermissionsResult(string jsonString)
	{
		Debug.Log("Loading Manager: " + jsonString);
		var result = Json.decode<EtceteraAndroidManager.PermissionsResult>(jsonString);
		// canProceed stays true only if every entry in grantResults is true. An empty array leaves
		// it true, so that case proceeds as a grant.
		bool canProceed = true;
		for(int i = 0; i != result.grantResults.Length; ++i)
		{
			Debug.Log(result.permissions[i] + " " + result.grantResults[i]);
			if(!result.grantResults[i])
			{
				canProceed = false;
			}
		}
		
		if (result.requestCode == permissionRequestAtLoadCode)
		{
			HandleDenyPermissionFlowAtLoad(result, canProceed);
		}
		else if (result.requestCode == permissionRequestAtProfileCode)
		{
			HandleDenyPermissionFlowAtProfile(result, canProceed);
		}
	}

	void RequestPermissionAtLoad()
	{
		Engine.device.RequestPermissions(permissionRequestAtLoadCode);
	}

	void RequestPermissionAtProfile()
	{
		Engine.device.RequestPermissions(permissionRequestAtProfileCode);
	}

	void HandlePermissionDeny()
	{
		// SHOW PERMISSIONS issues the load request again, and its result comes back through
		// onRequestPermissionsResult; CONTINUE loads the game without the permission.
		PopupManager.Instance.MessageWithTwoButtons("ARE YOU SURE?", string.Empty,
		                                            "This permission is important to enable all of Design Home's features.",
		                                            "SHOW PERMISSIONS", "CONTINUE",
		                                            RequestPermissionAtLoad, LoadingManager.Instance.LoadGame);
	}

	void HandlePermanentPermissionDeny()
	{
		// The popup appears only on the first permanent denial; on later ones the game loads
		// straight away.
		if (!PlayerPrefs.HasKey(permanentDenyStr))
		{
			PopupManager.Instance.MessageWithTwoButtons("ARE YOU SURE?", string.Empty,
			                                            "This permission is important to enable all of Design Home's features. To adjust permissions later, go to App Settings on your device.",
			                                            "APP SETTINGS", "CONTINUE",
			                                            GoToAppSettingThenLoadGame, LoadingManager.Instance.LoadGame);
			// The key is written as soon as the popup is shown, not when a button is pressed.
			PlayerPrefs.SetInt(permanentDenyStr, 1);
		}
		else
		{
			LoadingManager.Instance.LoadGame();
		}
	}

	void GoToAppSettingThenLoadGame()
	{
		NanigansAPI.Instance.javaClass.CallStatic("GoToAppSetting");
		if (LoadingManager.Instance != null)
		{
			LoadingManager.Instance.LoadGame();
		}
	}

	void GoToAppSettingOnly()
	{
		NanigansAPI.Instance.javaClass.CallStatic("GoToAppSetting");
	}

	void HandleDenyPermissionFlowAtLoad(EtceteraAndroidManager.PermissionsResult result, bool canProceed)
	{
		Debug.Log("Handle Permission At Load");
		if(canProceed)
		{
			LoadingManager.Instance.LoadGame();
		}
		else
		{
			// Android returns true when the user denied but can still be asked again. False is
			// handled as a permanent denial, so that path offers app settings instead of a retry.
			bool shouldshow = Prime31.EtceteraAndroid.shouldShowRequestPermissionRationale(storagePermission);
			if (shouldshow)
			{
				HandlePermissionDeny();
			}
			else
			{
				HandlePermanentPermissionDeny();
			}
		}
	}

	void HandleDenyPermissionFlowAtProfile(EtceteraAndroidManager.PermissionsResult result, bool canProceed)
	{
		Debug.Log("Handle Permission At Profile");
		if (canProceed)
		{
			// A grant goes straight to choosing a picture.
			UserManager.OpenCameraRoll();
		}
		else
		{
			bool shouldshow = Prime31.EtceteraAndroid.shouldShowRequestPermissionRationale(storagePermission);
			if (shouldshow)
			{
				HandlePermissionDenyAtProfile();
			}
			else
			{
				HandlePermanentPermissionDenyAtProfile();
			}
		}
	}

	void HandlePermissionDenyAtProfile()
	{
		// CONTINUE has a null callback, so it only closes the popup and the profile picture stays
		// as it was.
		PopupManager.Instance.MessageWithTwoButtons("PERMISSION NEEDED", string.Empty,
		                                            "Design Home needs permission to read and write from your device in order to change your Profile Picture.",
		                                            "SHOW PERMISSIONS", "CONTINUE",
		                                            RequestPermissionAtProfile, null);
	}

	void HandlePermanentPermissionDenyAtProfile()
	{
		PopupManager.Instance.MessageWithTwoButtons("PERMISSION NEEDED", string.Empty,
		                                            "Design Home needs permission to read and write from your device in order to change your Profile Picture." +
		                                            "To adjust permissions later, go to App Settings on your device.",
		                                            "APP SETTINGS", "CONTINUE",
		                                            GoToAppSettingOnly, null);
	}
}
