/*
 * Bridges the app to Pinterest through static calls on a native Java class and public callback
 * methods that take the response string. A single shared instance keeps the image to pin, the
 * user's boards and the start times of pending requests. PinItButton stores the pin data, then
 * starts either the permission request or the board fetch. The board callback opens the board
 * picker, CreatePin sends the pin, and its callback reports the result. Board-creation and login
 * results reach other code through the static events.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

namespace com.dalvalin.space {

	public class PinterestManager : MonoBehaviour {

		/// <summary>
		/// Set by the first Awake and cleared in OnDestroy; the static methods dereference it, so
		/// CreatePinterestObject must have run first.
		/// </summary>
		public static PinterestManager instance;

		public List<PinterestBoard> userBoards = new List<PinterestBoard>();

		private bool userResponded;
		private string userId;
		private string userFirstName;

		private string designHomeBoardId;

		private string pinDesc;
		private byte[] pinImageByte;
		private string pinURL;

		private Texture2D pinTex;
		private int orgTexHeight;
		private int orgTexWidth;

		private string pinnedBoardName;

		private DateTime createPinStartTime;
		private DateTime getBoardStartTime;

		/// <summary>
		/// In seconds; board and pin callbacks arriving later than this after their request are
		/// ignored entirely.
		/// </summary>
		private double timeAllowedForResponse = 9;

		/// <summary>
		/// Substring whose presence in a callback message marks the response as an error.
		/// </summary>
		private static string errorMessage = "DSHomeMessageError";

		/// <summary>
		/// A stored user id is what marks the user as logged in; Logout deletes both keys.
		/// </summary>
		private static string playerPrefsUserId = "PinterestUserId";
		private static string playerPrefsFirstName = "PinterestUserFirstName";

		public static event Action<string, string> OnCreateBoardSuccess;
		public static event Action<string> OnCreateBoardFail;
		public static event Action<string> OnCreatePinDone;
		public static event Action OnPinterestLoginSuccess;


		/// <summary>
		/// Each Raise helper checks for null first, so firing with no subscribers does nothing
		/// instead of throwing.
		/// </summary>
		private static void RaiseOnCreateBoardSuccess(string boardId, string name) {
			if (OnCreateBoardSuccess != null) {
				OnCreateBoardSuccess (boardId, name);
			}
		}

		private static void RaiseOnCreateBoardFail(string message) {
			if (OnCreateBoardFail != null) {
				OnCreateBoardFail (message);
			}
		}

		private static void RaiseOnCreatePinDone(string boardName) {
			if (OnCreatePinDone != null) {
				OnCreatePinDone (boardName);
			}
		}

		private static void RaiseOnLoginSuccess() {
			if (OnPinterestLoginSuccess != null) {
				OnPinterestLoginSuccess ();
			}
		}
		
		/// <summary>
		/// Only the first instance becomes the shared one; later copies stay alive but are not
		/// referenced by the static methods.
		/// </summary>
		void Awake() {
			if (instance == null) {
				instance = this;
			}
		}

		void Start () {
			Init();
		}

		public void Init() {
			
		}

		/// <summary>
		/// Loads the prefab from Resources and instantiates it; its Awake then fills instance.
		/// </summary>
		public static void CreatePinterestObject() {
			if (instance == null) {
				GameObject pinterestObject = Resources.Load<GameObject> ("World/Prefabs/PinterestObject");
				GameObject tempInstance = (GameObject)GameObject.Instantiate (pinterestObject);
				tempInstance.name = pinterestObject.name;
			} else {
				Debug.Log ("PinterestObject already existed");
			}
		}

		/// <summary>
		/// A null texture only dismisses the popup and stores nothing. Otherwise logged-out users
		/// are asked for permission, and logged-in users go straight to the board list.
		/// </summary>
		public static void PinItButton(string imageDesc, byte[] imageByte, string imageURL, Texture2D tex) {
			if (tex == null) {
				PopupManager.Instance.DismissPopup ();

				return;
			}

			instance.SetPinInfo (imageDesc, imageByte, imageURL, tex);

			if (!PlayerPrefs.HasKey (playerPrefsUserId)) {
				Login ();
			}
			else {
				GetBoardList ();
			}
		}

		// check if user is authorized
		public bool IsAuthorized() {
			return PlayerPrefs.HasKey (playerPrefsUserId);
		}

		IEnumerator TestPopup() {

			PopupManager.Instance.OpenLoading (10);

			yield return new WaitForSeconds (2f);

			PopupManager.Instance.DismissPopup ();
		}

		/// <summary>
		/// Halves the texture in place with integer division, for example 1024x768 becomes 512x384
		/// and a 101-pixel side becomes 50. The original size is kept in orgTexWidth and
		/// orgTexHeight.
		/// </summary>
		private void SetPinInfo(string imageDesc, byte[] imageByte, string imageURL, Texture2D tex) {
			pinDesc = imageDesc;
			pinImageByte = imageByte;
			pinURL = imageURL;
			pinTex = tex;


			orgTexHeight = pinTex.height;
			orgTexWidth = pinTex.width;

			// default shrink the texture to the half of its size for future use (display on popup)
			int texWidth = pinTex.width/2;
			int texHeight = pinTex.height/2;

			TextureScale.Bilinear (pinTex, texWidth, texHeight);
		}

		public void ClearPinInfo() {
			pinDesc = string.Empty;
			pinImageByte = null;
			pinURL = string.Empty;
			pinTex = null;
		}

		public string GetPinDesc() {
			return pinDesc;
		}

		public byte[] GetPinImage() {
			return pinImageByte;
		}

		public string GetPinURL() {
			return pinURL;
		}

		public string GetUserFirstName() {
			if (PlayerPrefs.HasKey (playerPrefsFirstName)) {
				return PlayerPrefs.GetString (playerPrefsFirstName);
			}

			return string.Empty;
		}

		public static void CreatePin(string boardId, string boardName) {
			// Recorded so OnCreatePinCallback can measure how long the response took.
			instance.createPinStartTime = CSTime.ToDateTime (CSTime.Now);

			PopupManager.Instance.DismissPopup ();
			instance.pinnedBoardName = boardName;

			// The pin fields are passed here before ClearPinInfo empties them; pinnedBoardName is
			// kept for the success message.
			NanigansAPI.Instance.javaClass.CallStatic ("CreatePinterestPin", "base64", instance.pinDesc, boardId, instance.pinImageByte, instance.pinURL);

			PopupManager.Instance.OpenLoading (10);

			instance.ClearPinInfo ();
		}

		public static void Login() {
			PopupManager.Instance.DismissPopup ();
			NanigansAPI.Instance.javaClass.CallStatic ("PinterestAskPermission");
		}

		/// <summary>
		/// Removes the stored login keys, so IsAuthorized turns false and the next PinItButton asks
		/// for permission again.
		/// </summary>
		public static void Logout() {
			PlayerPrefs.DeleteKey (playerPrefsUserId);
			PlayerPrefs.DeleteKey (playerPrefsFirstName);

			NanigansAPI.Instance.javaClass.CallStatic ("Logout");
		}

		public static void GetBoardList() {
			instance.getBoardStartTime = CSTime.ToDateTime (CSTime.Now);

			NanigansAPI.Instance.javaClass.CallStatic ("GetBoardList", "name,image");
		}

		public static void GetBoardPins(string boardId, string boardFields) {
			NanigansAPI.Instance.javaClass.CallStatic ("GetBoardPins", boardId, boardFields);
		}

		public static void CreateBoard(string name, string desc) {
			NanigansAPI.Instance.javaClass.CallStatic ("CreatePinterestBoard", name, desc);
		}

		public static void GetPinterestMe() {
			NanigansAPI.Instance.javaClass.CallStatic ("GetMe");
		}

		public void OnPinterestPermissionCallback(string message) {
			userResponded = true;

			Debug.Log ("Pinterest Permission callback: "+userResponded+" "+userId);
		}

		/// <summary>
		/// Parses the user JSON, persists id and first name, and raises the login event. A missing
		/// key is stored as an empty string.
		/// </summary>
		public void OnPinterestSuccess(string message) {
			PopupManager.Instance.DismissPopup ();

			Debug.Log ("Pinterest Success: "+message);

			Dictionary<string, object> dict = Json.Deserialize (message) as Dictionary<string, object>;

			userId = Util.GetString (dict, "id", string.Empty);
			userFirstName = Util.GetString (dict, "first_name", string.Empty);

			PlayerPrefs.SetString (playerPrefsUserId, userId);
			PlayerPrefs.SetString (playerPrefsFirstName, userFirstName);

			RaiseOnLoginSuccess ();
		}

		public void OnPinterestFail(string message) {
			PopupManager.Instance.DismissPopup ();

			// Only this marker gets a user-facing message; other failures are just logged.
			if (message.Contains("DSHomeNoPinterestInstalled")) {
				PopupManager.Instance.Message ("Pinterest", "Pinterest App not installed", "Please install the Pinterest app and try again");
			}
		
			Debug.Log ("Pinterest Failure: "+message);
		}

		public void OnGetMeCallback(string message) {
			Debug.Log ("Pinterest OnGetme: "+message);
		}

		public void OnGetMyBoardsCallback(string message) {
			// A response slower than timeAllowedForResponse, for example 10 seconds against 9,
			// skips everything below, and the loading popup is not dismissed here.
			TimeSpan gap = (CSTime.ToDateTime (CSTime.Now)).Subtract (getBoardStartTime);

			double passedSecond = gap.TotalSeconds;

			Debug.Log ("Second Passed GetBoard: " + passedSecond);

			if (passedSecond <= timeAllowedForResponse) {
				PopupManager.Instance.DismissPopup ();

				// Cleared before the error check, so a failed fetch leaves the list empty.
				userBoards.Clear ();

				if (IsError (message)) {
					Debug.LogError ("Get Boards Fail: " + message);

					PopupManager.Instance.Message ("Share To Pinterest", "There was an error trying to get Pinterest boards. Please try again!");
				} else {
					string getBoardResponse;

					// A bare array such as [{...}] is wrapped as {"userBoards": [{...}]} so both
					// response shapes parse the same way.
					if (!message.Contains ("\"userBoards\"")) {
						getBoardResponse = "{\"userBoards\": " + message + "}";
					} else {
						getBoardResponse = message;
					}


					Dictionary<string, object> dict = Json.Deserialize (getBoardResponse) as Dictionary<string, object>;
					List<object> boardList = Util.GetList (dict, "userBoards");

					for (int i = 0; i < boardList.Count; i++) {
						// An entry that is not a JSON object is passed as null.
						PinterestBoard board = new PinterestBoard (boardList [i] as Dictionary<string, object>);

						userBoards.Add (board);
					}

					PopupManager.Instance.OpenPinterestBoard (pinTex, userBoards);
				}
			}
        }

		public void OnGetBoardPinsCallback(string message) {
			Debug.Log ("OnGetBoardPinsCallback: "+message);
		}

		public void OnCreatePinCallback(string message) {
			TimeSpan gap = (CSTime.ToDateTime (CSTime.Now)).Subtract (createPinStartTime);

			double passedSecond = gap.TotalSeconds;

			Debug.Log ("Second Passed CreatePin: " + passedSecond);

			// Same timeout rule as the board callback, measured from createPinStartTime.
			if (passedSecond <= timeAllowedForResponse) {
				PopupManager.Instance.DismissPopup ();
				if (IsError (message)) {
					PopupManager.Instance.Message ("Share To Pinterest", "There was an error trying to pin the image. Please try again!");
				} else {
					PopupManager.Instance.Message ("Share To Pinterest", "Image has been pinned to board \"" + pinnedBoardName + "\"");
				}

				Debug.Log ("Pinterest OnCreatePin: " + message);
			}
		}

		/// <summary>
		/// Has no timeout check; the outcome is reported only through the board events.
		/// </summary>
		public void OnCreateBoardCallback(string message) {
			if (IsError (message)) {
				Debug.Log ("Create Board Failed: " + message);

				RaiseOnCreateBoardFail (message);
			} else {
				Dictionary<string, object> dict = Json.Deserialize (message) as Dictionary<string, object>;
				
				string boardId = Util.GetString (dict, "id", string.Empty);
				string boardName = Util.GetString (dict, "name", string.Empty);

				RaiseOnCreateBoardSuccess (boardId, boardName);
			}
		}

		// Check whether the callback returns an error message
		private bool IsError(string message) {
			// Relies on the native side embedding the marker text; a null message would throw.
			return message.Contains (errorMessage);
		}

		public void ClearTexture() {
			Destroy (pinTex);
		}

		/// <summary>
		/// Only the registered instance clears the static reference, so destroying a duplicate
		/// leaves the live one in place.
		/// </summary>
		void OnDestroy() {
			if (instance != this) {
				return;
			}
			instance = null;
			userBoards.Clear ();
		}
	}
}
