/*
 * Drives MEC Timing coroutines that walk the game's UI: they pass the loading screen as a guest,
 * enter live challenges or a room picked by id, try every search-list item in each free spawner,
 * and submit the challenge through its popups. CheckSpawnerItems is the top-level loop: it picks a
 * random live challenge, runs SelectAllItems and SubmitChallenge, then fetches the live list
 * again, and it mails the log when that list comes back empty. SelectAllItems gathers the items
 * whose load brought up the error dialog. PrintMissing appends them to the file whose path Awake
 * sets, so Awake has to run before any report is written.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using com.dalvalin.space;
using MovementEffects;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace Automation
{
	public class AutomationCheckAllFurniture : MonoBehaviour {

		private AutomationCoroutines AutoRoutines = new AutomationCoroutines ();
		private AutomationNUF AutoNUF = new AutomationNUF ();
		private AutomationMethods test = new AutomationMethods ();
		private AutomationParams AutoParam = new AutomationParams ();
		private AutomationLiveChallenges live = new AutomationLiveChallenges ();
		private AutomationFileLogger FileLogger = new AutomationFileLogger ();
		private AutomationMail Automail = new AutomationMail ();
		private string filePath;
		private void Awake()
		{	
			// Each Awake makes a new timestamped file name, and later PrintMissing calls append to
			// it. string.Format with no arguments returns the pattern unchanged, and hyphens
			// separate hour and minute instead of colons.
			filePath = Application.persistentDataPath + "/AutomationLogging " + DateTime.Now.ToString (string.Format ("MMM ddd d HH-mm tt yyyy"));
		}
	
		public IEnumerator<float> CheckSpawnerItems () {

			GameObject root = GameObject.Find ("Root");

			// When the loading screen is up, clicking its guest button gets past it. Without the
			// click, the wait below would not end.
			if (test.FindGameobject ("LoadingScreen")) {

				LoadingScreen loadingScreen = root.GetComponentInChildren<LoadingScreen> (); 
				loadingScreen.guestButton.onClick.Invoke ();
			}

			yield return Timing.WaitUntilTrue (() => test.FindGameobject ("ChallengeFeedScreen") || test.FindGameobject ("RoomDesignScreen"));


			// The live list is fetched once before the branch, and again after every submission
			// inside each loop.
			List <ChallengeData> liveList = live.LiveChallengesList ();


			yield return 0f;
			// A tutorial popup means the new-user flow runs first. Its challenge, voting, item
			// pass and submit are appended into one coroutine, so they run one after another.
			if (test.FindGameobject ("TutorialPopup")) 
			{
				yield return Timing.WaitUntilDone (Timing.RunCoroutine (AutoNUF.NUFChallenge ().Append(AutoNUF.NUFVoting()).Append(SelectAllItems()).Append(SubmitChallenge())));

				if (test.FindGameobject ("ContinueButton")) {

					Button ContinueButton = GameObject.Find (AutoParam.continuebutton).GetComponent<Button> ();
					yield return Timing.WaitForSeconds (0.8f);
					ContinueButton.onClick.Invoke ();
					yield return Timing.WaitForSeconds (0.8f);
				}
				yield return Timing.WaitForSeconds (2f);
			
				// The loop ends only when LiveChallengesList returns an empty list. It depends on
				// submitted challenges dropping out of that list.
				while (liveList.Count > 0) 
				{
					// The integer Random.Range excludes its upper bound, so with 3 live challenges
					// k is 0, 1 or 2.
					int k = UnityEngine.Random.Range (0, liveList.Count);

					FileLogger.Log ("Challenge number : " + k);
					FileLogger.Log ("Challenge name : " + liveList [k].Title);
					Debug.Log ("Value of k : " + k);
					Debug.LogError ("Challenge id : " + liveList [k].Id);
					Debug.Log ("Total Live list count:" + liveList.Count);
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (AutoRoutines.ScrollContent (liveList [k].Title)));
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (AutoRoutines.EnterChallenge (liveList [k].Title)));
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (SelectAllItems ()));
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (SubmitChallenge ()));

					yield return Timing.WaitForSeconds (2f);
					liveList = live.LiveChallengesList ();
				}
			}
			else 
			{
				while (liveList.Count > 0) 
				{
					int k = UnityEngine.Random.Range (0, liveList.Count);
					FileLogger.Log ("Challenge number : " + k);
					FileLogger.Log ("Challenge name : " + liveList [k].Title);
					Debug.Log ("Value of k : " + k);
					Debug.Log ("Challenge Name : " + liveList [k].Title);
					Debug.Log ("Total Live list count:" + liveList.Count);
					// The same steps as the tutorial branch, except that scrolling and entering
					// are appended into a single coroutine here.
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (AutoRoutines.ScrollContent (liveList [k].Title).Append (AutoRoutines.EnterChallenge (liveList [k].Title))));
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (SelectAllItems ()));
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (SubmitChallenge ()));
					yield return Timing.WaitForSeconds (2f);
					liveList = live.LiveChallengesList ();
				}
			}
			Debug.LogError ("Live Challenges Completed");
			// Runs once, after the live list is empty, and sends the whole file log.
			Automail.mail (FileLogger.ReadLog ());
		}

		/// <summary>
		/// Assumes a room is already open or opening. SelectAllItems waits until the design screen
		/// appears.
		/// </summary>
		public IEnumerator<float> CheckParticularRoom()
		{
			yield return Timing.WaitUntilDone (Timing.RunCoroutine (SelectAllItems ()));
		}

		/// <summary>
		/// Passes the guest login and waits for a screen the same way CheckSpawnerItems does, then
		/// enters the challenge with id indx and tests its spawners.
		/// </summary>
		public IEnumerator<float> CheckTestRoom(int indx)
		{
			GameObject root = GameObject.Find ("Root");

			if (test.FindGameobject ("LoadingScreen")) {

				LoadingScreen loadingScreen = root.GetComponentInChildren<LoadingScreen> (); 
				loadingScreen.guestButton.onClick.Invoke ();
			}

			yield return Timing.WaitUntilTrue (() => test.FindGameobject ("ChallengeFeedScreen") || test.FindGameobject ("RoomDesignScreen"));

			yield return Timing.WaitUntilDone (Timing.RunCoroutine (EnterTestRoom(indx)));
			yield return Timing.WaitUntilDone (Timing.RunCoroutine (SelectAllItems ()));
		}

		/// <summary>
		/// Looks up the id in ChallengeManager's dictionary. If the id is not there, it builds a
		/// Daily challenge with version 1 and that id, and stores it in
		/// Engine.GameData.challengeDict before entering.
		/// </summary>
		public IEnumerator<float> EnterTestRoom(int index)
		{			
			ChallengeData challengeData = null;
			Dictionary<int, ChallengeData> dict = ChallengeManager.Instance.challengeDict;
			if (dict.ContainsKey(index))
			{
				Debug.LogError("Challenge Room found");
				challengeData = dict[index];
			}
			else
			{
				Debug.LogError("unable to load challenge with id " + index + ", trying customer challenge");
				challengeData = new ChallengeData();
				challengeData.Category = ChallengeCategory.Daily;
				challengeData.Id = index;
				challengeData.Version = 1;
				Engine.GameData.challengeDict[index] = challengeData;
			}
			if (challengeData == null) 
			{
				Debug.LogError("Test Room not Found");
			}

			// Expiration is switched off before entering, so the room can be opened no matter how
			// old the challenge is.
			ChallengeManager.Instance.disableChallengeExpiration = true;
			ChallengeManager.Instance.TryEnterChallenge(challengeData, string.Empty, false, null);
			// Only a fixed 0.8 s wait follows the enter request. CheckTestRoom relies on
			// SelectAllItems waiting for the design screen.
			yield return Timing.WaitForSeconds (0.8f);	
		}

		public IEnumerator<float> SubmitChallenge()
		{
			// FinishChallenge is given the finish button and search bar names from
			// AutomationParams.
			yield return Timing.WaitUntilDone (Timing.RunCoroutine (AutoRoutines.FinishChallenge (AutoParam.finishbutton, AutoParam.searchbar)));
			yield return Timing.WaitForSeconds (0.8f);

		
			// The popup steps below run only while a scrim is present. Each one checks for its own
			// object first, so absent popups are skipped.
			if (test.FindGameobject ("Scrim")) 
			{
				GameObject popUps = GameObject.Find ("Popups");
				ChallengeInfoPopup InfoPopUp = popUps.GetComponentInChildren <ChallengeInfoPopup> ();
				InfoPopUp.footerButton.GetComponent<Button> ().onClick.Invoke ();
				yield return Timing.WaitForSeconds (0.8f);

				if (test.FindGameobject ("SubmitPopup")) 
				{
					SubmitPopup PopUpContinue = popUps.GetComponentInChildren <SubmitPopup> ();
					PopUpContinue.OnExitPressed ();
					yield return Timing.WaitForSeconds (0.8f);
				}

				if (test.FindGameobject ("BuyButton")) 
				{
					GameObject BuyPopUp = popUps.GetComponentInChildren <OOCPopup> ().gameObject;
					Button[] OOCChildren = BuyPopUp.GetComponentsInChildren <Button> ();

					// Every button named BuyButton inside the OOC popup is clicked, with a 0.8 s
					// wait after each.
					foreach (Button O in OOCChildren) 
					{
						if (O.gameObject.name == "BuyButton") 
						{
							O.onClick.Invoke ();
							yield return Timing.WaitForSeconds (0.8f);
						}
					}
				}

				// The submit popup is checked a second time because it may appear after the buy
				// step.
				if (test.FindGameobject ("SubmitPopup")) 
				{
					SubmitPopup PopUpContinue = popUps.GetComponentInChildren <SubmitPopup> ();
					PopUpContinue.OnExitPressed ();
					yield return Timing.WaitForSeconds (0.8f);
				}

				if (test.FindGameobject ("UserLevelUpPopup")) 
				{
					GameObject PopUps = GameObject.Find ("UserLevelUpPopup");
					Button[] Children = PopUps.GetComponentsInChildren <Button> ();

					foreach (Button c in Children) 
					{
						if (c.gameObject.name == "ContinueButton") {

							c.onClick.Invoke ();
							yield return Timing.WaitForSeconds (0.8f);
						}
					}
				}
			}
		}

		/// <summary>
		/// For every free spawner in the current room, this method places each search-list item of
		/// the matching category in turn, and records an item as missing when the error dialog
		/// appears after it is set.
		/// </summary>
		public IEnumerator<float> SelectAllItems()
		{
			yield return Timing.WaitUntilTrue (() => test.FindGameobject ("RoomDesignScreen"));
	
			if (test.FindGameobject (AutoParam.RoomDesignScreen)) 
			{
				GameObject searchBarGO = GameObject.Find ("SearchBar");
				SearchBar searchBar = searchBarGO.GetComponent<SearchBar> ();
				// The candidates come from the search bar's filtered list, not from
				// ItemManager.availableItems.
				List <FurnitureData> AllItems = searchBar.filteredDataList;

				ChallengeData challengeData = ChallengeManager.Instance.CurrentChallenge;
				List<FurnitureData> items = ItemManager.availableItems;
				List<FurnitureData> missingItems = new List<FurnitureData>();
				RoomData roomData = ChallengeManager.Instance.RoomData;
				items = items.FindAll ((FurnitureData item) => 
					{
						return (item.storeStartTime < CSTime.Now) && (item.contentStatus != string.Empty) && (item.contentStatus != "-");
					});
				List<RuleData> requirements = new List<RuleData> ();

				foreach (int ruleIndex in challengeData.Requirements) {
					requirements.Add (ChallengeManager.Instance.GetRuleByID (ruleIndex));

				}

				// Repeats until every spawner holds furniture. Each pass handles the first free
				// spawner, because the predicate accepts any spawner.
				while (roomData.FurntitureCount != roomData.Spawners.Count) {
					yield return Timing.WaitForSeconds (3f);
					
					ObjectSpawnerBehavior spawner = roomData.FindFreeSpawner((ObjectSpawnerBehavior s)=>true);
					// The lambda captures this pass's spawner, so candidates are chosen by that
					// spawner's category mask.
					Predicate<FurnitureData> predicate = (FurnitureData furn) => { return ItemManager.CompareCategory (furn.categoryMask, spawner.category); };
					List<FurnitureData> spawnerItems = AllItems.FindAll (predicate);
					Debug.LogError ("TOTAL SPAWNER COUNT :"+spawnerItems.Count);
					for (int i = 0; i < spawnerItems.Count; i++) {
						roomData.SetItem (spawner, spawnerItems [i]);
						Debug.LogError (i);
						yield return Timing.WaitForSeconds (0.8f);
						
						// When the error button is visible, the item did not load. Clicking it
						// dismisses the dialog before the next item is set.
						if (test.FindButtons (AutoParam.button0) != null) {
							GenericButton err = GameObject.Find (AutoParam.button0).GetComponent<GenericButton> ();
							err.button.onClick.Invoke ();
							yield return Timing.WaitForSeconds (0.8f);
							Debug.LogError ("Item not Found!!");
							// The same item can be added again for each spawner in which it is
							// tried.
							missingItems.Add (spawnerItems [i]);
						}
					}

					// Leaves the slot filled with the first item that loaded so the while condition
					// advances; stops if no item in the search list can fill the spawner.
					int fillIndex = spawnerItems.FindIndex ((FurnitureData f) => !missingItems.Contains (f));
					if (fillIndex < 0) {
						break;
					}
					roomData.SetItem (spawner, spawnerItems [fillIndex]);
					yield return Timing.WaitForSeconds (0.8f);
					Debug.LogError ("EXITED");
				}
				// Also runs after the break, so missing items found so far are still written.
				PrintMissing (missingItems);
			}
		}

		private void PrintMissing(List <FurnitureData> ItemsMissing)
		{
			// The second argument true opens the file in append mode, so successive reports pile
			// up in the one file.
			using (StreamWriter  writer = new StreamWriter (filePath, true)) {
				writer.WriteLine (" ");
				writer.WriteLine("TOTAL MISSING COUNT : " + ItemsMissing.Count);
				// An empty list writes a single success line instead of the table.
				if (ItemsMissing == null || ItemsMissing.Count == 0) {
					writer.WriteLine ("\n All items loaded successfully ,no missing items in the warehouse");
				} 
				else 
				{
					writer.WriteLine ("\n");
					writer.WriteLine ("Item ID\t\t\tITEM NAME");
					for (int i = 0; i < ItemsMissing.Count; i++) {
						// Writes one row per missing entry: the id and display name, separated by
						// tabs.
						writer.WriteLine(ItemsMissing [i].id + "\t\t\t" +  ItemsMissing [i].displayName);
					}
				}

			writer.Close ();
			}
		}

		/// <summary>
		/// Returns the log path set in Awake. It is null if Awake has not run.
		/// </summary>
		public string path()
		{
			return filePath;
		}
	}
}
