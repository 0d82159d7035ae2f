/*
 * Drives Facebook login from a scene singleton: it initializes the SDK, requests read permissions,
 * and saves the token in WebServiceManager and the user id and first name in PlayerPrefs. LogIn
 * stores a one-shot callback that UserDataRecieved clears and runs after a successful login, while
 * errors go to CannotConnect. When the user_friends permission is missing, EnsureFullyLoggedIn and
 * RefreshPermissionsIfNeeded revoke permissions, log out and log in again. IsLoggedIn and the
 * guest flag come from PlayerPrefs keys, not the SDK session.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Facebook.Unity;

namespace com.dalvalin.space
{
	public class FacebookManager : MonoBehaviour
	{
	#region Manager
		public static FacebookManager Instance;

		private Action OnDataRecievedCallback;

		private Uri inviteImageUri;
		private Uri appLinkUri;

		private void Awake ()
		{
			if (Instance != null) {
				Debug.LogError ("DUPLICATE MANAGER ERROR " + this);
			} else {
				Instance = this;
			}
		}

		private void Start ()
		{
			if (!FB.IsInitialized) {
				// Once init completes, an existing session's token is copied so web calls can use
				// it without a new login.
				FB.Init (SetTokenIfLoggedIn);
			}
		}
		
		private void SetTokenIfLoggedIn ()
		{
			if ( FB.IsLoggedIn ) {
				WebServiceManager.facebookLoginToken = AccessToken.CurrentAccessToken.TokenString;
			}
		}

		// logs you out no matter what
		public void LogOut()
		{
			FB.LogOut ();
			PlayerPrefs.DeleteKey("FacebookID");
			PlayerPrefs.DeleteKey("FirstName");
			// Also clears the guest flag, leaving the user neither logged in nor a guest.
			UserDeclinedLoggingIn = false;
		}
		
		// initialize if needed, then try to log in
		public void LogIn(System.Action onDataRecieved)
		{
			// Overwrites any pending callback; only the latest one runs once login returns.
			OnDataRecievedCallback = onDataRecieved;
			
			if (!FB.IsInitialized) {
				FB.Init (SendLogInCommand);
			} else {
				SendLogInCommand();
			}
		}
		
		// Will make sure you have all the permissions and info you need before calling callback
		public void EnsureFullyLoggedIn(System.Action onDataRecieved)
		{
			if (FB.IsLoggedIn) {

				// if there's a problem, reset everything and retry
				if ( !CheckIfTokenIsAuthorizedForFriendsList() ) {
					// Permissions are revoked before logout; the retried LogIn gets the caller's
					// callback directly, so no second permission check follows.
					ClearPermissions();
					LogOut();
					LogIn(onDataRecieved);
				
				// if not, go ahead and request your info
				} else if ( onDataRecieved != null ) {
					onDataRecieved();
				}

			// if not logged in, do so (set action to also check permissions)
			} else {
				// Wraps the callback so that after login the permission check runs again before
				// the caller's action.
				LogIn(() => EnsureFullyLoggedIn(onDataRecieved));
			}
		}

		private void SendLogInCommand ()
		{
			if ( FB.IsInitialized ) {
				FB.LogInWithReadPermissions (new System.Collections.Generic.List<string>{ "public_profile", "email", "user_birthday", "user_friends" }, UserDataRecieved);
			} else {
				CannotConnect("Init returned, but Facebook is not initialized.");
			}
		}
		
		private void UserDataRecieved(ILoginResult loginResult)
		{
			// A cancelled login without error does nothing: the guest flag and the pending
			// callback are left as they were.
			if ( loginResult.Error != null ) {
				CannotConnect(loginResult.Error);
			} else if ( !loginResult.Cancelled ) {

				UserDeclinedLoggingIn = false;
				WebServiceManager.facebookLoginToken = loginResult.AccessToken.TokenString;

				PlayerPrefs.SetString("FacebookID", loginResult.AccessToken.UserId);

				// request name
				FB.API("/me?fields=first_name", HttpMethod.GET, NameRecieved);

				// Cleared before running, so it fires at most once; it may run before the
				// asynchronous name request stores FirstName.
				Action callback = OnDataRecievedCallback;
				OnDataRecievedCallback = null;
				if ( callback != null ) {
					callback();
				}
			}
		}
		
		// if current permissions dont have friends list, try to log in again
		public void RefreshPermissionsIfNeeded()
		{
			if ( !CheckIfTokenIsAuthorizedForFriendsList() ) {
				ClearPermissions();
				LogOut();
				// Reuses whatever callback is still pending, which is null if the last login
				// already ran it.
				LogIn(OnDataRecievedCallback);
			}
		}
		
		// check if you are authorized for friends list
		public bool CheckIfTokenIsAuthorizedForFriendsList()
		{
			bool flag = false;
			
			foreach ( string p in AccessToken.CurrentAccessToken.Permissions ) {
				if ( p == "user_friends" ) {
					flag = true;
				}
			}
			
			return flag;
		}
		
	#endregion
		
	#region FB Interface
		public bool IsLoggedIn {
			get {
				// Reflects the stored FacebookID, not the SDK session, so it stays true across
				// restarts until LogOut deletes the key.
				return PlayerPrefs.HasKey("FacebookID");
			}
		}
		
		public bool UserDeclinedLoggingIn {
			get {
				return PlayerPrefs.HasKey("PlayingAsGuest");
			} set {
				if ( value ) {
					PlayerPrefs.SetInt("PlayingAsGuest", 1);
				} else {
					PlayerPrefs.DeleteKey("PlayingAsGuest");
				}
			}
		}
		
		public void InviteFriends (string sourceScreen)
		{
			PixlogManager.Instance.LogInviteButtonPressedEvent (sourceScreen, 0, true);

			string message = "Come play Design Home!";
			//Add filter for invites to people not playing the game.
			List<object> filters = new List<object> { "app_non_users"};
			FB.AppRequest (message, null , filters, null, default(int?), string.Empty, "Invite Friends to Design Home", result => InviteFriendsCallback (result, sourceScreen));
		}
		
		void InviteFriendsCallback (IAppRequestResult result, string sourceScreen)
		{
			Debug.Log ("FB.AppRequest result:" + result.RawResult);
			
			//Count Request Recepients
			int numRecepients = 0;
			// numRecepients stays 0 when the result is null, lacks a to entry, or that entry is
			// not a string array.
			if (result != null && result.ResultDictionary.ContainsKey("to")) {
				string[] recepients = result.ResultDictionary ["to"] as string[];
				if( recepients != null ) {
					numRecepients = recepients.Length;
				}
			}

			PixlogManager.Instance.LogInviteButtonPressedEvent (sourceScreen, numRecepients, false);
		}
		
		public void ClearPermissions()
		{
			FB.API ("me/permissions", HttpMethod.DELETE);
		}
		
		private void NameRecieved(IGraphResult result)
		{
			object firstName;
			if ( result != null && string.IsNullOrEmpty(result.Error) && result.ResultDictionary != null
				&& result.ResultDictionary.TryGetValue("first_name", out firstName) && firstName != null ) {
				PlayerPrefs.SetString("FirstName", firstName.ToString());
			}
		}
		
		private void CannotConnect(string reason)
		{
			// With no network, connection-lost handling replaces the error popup and the session
			// is kept.
			if ( !WebServiceManager.CheckConnectionAvailable() ) {
				WebServiceManager.HandleConnectionLost();
			} else {
				PopupManager.Instance.Message("COULD NOT CONNECT", reason);
				Debug.LogWarning("Unable to connect to facebook.");
				if (FB.IsLoggedIn) {
					ClearPermissions();
					LogOut();
				}
			}
		}
	#endregion
		
	#region Logging
		
		//set for the semantics for the CovetHome IAB -> DesignHome stat
		public void FBLogPurchase (string productID, string priceCurrency, float priceAmount)
		{
			Dictionary<string, object> semantics = new Dictionary<string, object> ();
			// Example: productID "gems_100" gives the entry CovetHome_gems_100 = gems_100.
			semantics ["CovetHome_" + productID] = productID;

			FB.LogPurchase (priceAmount, priceCurrency, semantics);
		}
		
	#endregion
	}
}
