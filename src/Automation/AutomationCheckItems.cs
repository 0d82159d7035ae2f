/*
 * Waits for the feed or design screen, scrolls to and enters one random live challenge, then fills
 * the room spawner by spawner. For each free spawner it selects it, tries every item in
 * ItemManager.availableItems whose category matches, and dismisses the error dialog after failed
 * loads. It then puts back the first item that loaded. Unlike AutomationCheckAllFurniture, it
 * neither logs missing items nor submits.
 */
using System;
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
	public class AutomationCheckItems : MonoBehaviour {
		private AutomationMethods test = new AutomationMethods ();
		private AutomationLiveChallenges live = new AutomationLiveChallenges ();
		private AutomationCoroutines AutoRoutines = new AutomationCoroutines ();
		private AutomationParams AutoParam = new AutomationParams ();

		public IEnumerator<float> CheckAllFurniture () {
			yield return Timing.WaitUntilTrue (() => test.FindGameobject ("ChallengeFeedScreen") || test.FindGameobject ("RoomDesignScreen"));

			List <ChallengeData> liveList = live.LiveChallengesList ();
			// Stops when there are no live challenges, because Range(0, 0) returns 0.
			if (liveList.Count == 0)
				yield break;
			int k = UnityEngine.Random.Range (0, liveList.Count);
			yield return Timing.WaitUntilDone (Timing.RunCoroutine (AutoRoutines.ScrollContent (liveList [k].Title)));
			yield return Timing.WaitUntilDone (Timing.RunCoroutine (AutoRoutines.EnterChallenge (liveList [k].Title)));

			List<FurnitureData> items = ItemManager.availableItems;
			RoomData roomData = ChallengeManager.Instance.RoomData;

			// Ends when every spawner holds furniture, or earlier through the yield break when a
			// spawner has no item that loads.
			while (roomData.FurntitureCount != roomData.Spawners.Count) {
				yield return Timing.WaitForSeconds (2f);

				ObjectSpawnerBehavior spawner = roomData.FindFreeSpawner((ObjectSpawnerBehavior s)=>true);
				Predicate<FurnitureData> predicate = (FurnitureData furn) => { return ItemManager.CompareCategory (furn.categoryMask, spawner.category); };
				// The candidates are all available items whose category mask matches this
				// spawner's category.
				List<FurnitureData> possibleItems = items.FindAll (predicate);
				ChallengeManager.Instance.SelectSpawner (spawner, true, true);

				yield return Timing.WaitForSeconds (1f);
				Debug.LogError ("Total Items Count : " + possibleItems.Count);
				FurnitureData loaded = null;
				for (int i = 0; i < possibleItems.Count; i++) 
				{
					roomData.SetItem (spawner, possibleItems [i]);
					yield return Timing.WaitForSeconds (1f);
					
					// When the error button is visible, the item failed. Clicking it clears the
					// dialog, and the item is not kept as a candidate.
					if (test.FindButtons (AutoParam.button0) != null) 
					{
						GenericButton err = GameObject.Find (AutoParam.button0).GetComponent<GenericButton> ();
						err.button.onClick.Invoke ();
						yield return Timing.WaitForSeconds (0.8f);
						Debug.LogError ("Item not Found!!");
						yield return 0f;
					}
					else if (loaded == null)
						loaded = possibleItems [i];
				}

				// Refills the slot with the first candidate that loaded so the spawner counts as
				// furnished and the loop moves on.
				if (loaded == null)
					yield break;
				roomData.SetItem (spawner, loaded);
			}

		}
	}
}
