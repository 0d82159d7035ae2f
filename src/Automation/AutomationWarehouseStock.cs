/*
 * Automates a check of the item warehouse in a test room and writes a report of items that failed
 * to load. CheckTestRoom signs in as a guest if the loading screen shows, waits for a main screen,
 * enters the test room by index, runs SelectItems to completion, then presses the top-left button.
 * SelectItems drops spawners with no recently released items, places each matching item into the
 * remaining free spawners, and counts an item as missing when a dialog button appears after it is
 * placed. PrintMissing appends the results to the log file named in Awake. The coroutines run on
 * the MEC Timing scheduler and are meant to run one after the other.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using com.dalvalin.space;
using MovementEffects;
using UnityEngine.EventSystems;

namespace Automation
{
    public class AutomationWarehouseStock : MonoBehaviour
    {
        /// <summary>
        /// Set once in Awake, then appended to by PrintMissing and returned by path().
        /// </summary>
        private string filePath;
        private AutomationCheckAllFurniture AutoSpawners = new AutomationCheckAllFurniture();
        private AutomationMethods test = new AutomationMethods();
        private AutomationParams AutoParam = new AutomationParams();

        void Awake ()
        {
            // The name includes the time down to the minute, so runs started in the same minute
            // append to the same file.
            filePath = Application.persistentDataPath + "/AutomationLogging " + System.DateTime.Now.ToString ($"MMM ddd d HH-mm tt yyyy");
        }

        /// <summary>
        /// Each step is awaited before the next, so the room must be fully entered before
        /// SelectItems starts placing items.
        /// </summary>
        public IEnumerator<float> CheckTestRoom (int indx)
        {
            GameObject root = GameObject.Find ("Root");
            if (test.FindGameobject ("LoadingScreen"))
            {

                var loadingScreen = root.GetComponentInChildren<LoadingScreen> ();
                // Invoking the guest button's onClick acts like a tap, without any input events.
                loadingScreen.guestButton.onClick.Invoke ();
            }
            // Suspends until either screen exists, so the flow works whether login lands on the
            // challenge feed or goes straight to room design.
            yield return Timing.WaitUntilTrue (() => test.FindGameobject ("ChallengeFeedScreen") || test.FindGameobject ("RoomDesignScreen"));
            // WaitUntilDone on a newly started coroutine resumes this one only after the child has
            // finished.
            yield return Timing.WaitUntilDone (Timing.RunCoroutine (AutoSpawners.EnterTestRoom (indx)));

            yield return Timing.WaitUntilDone (Timing.RunCoroutine (SelectItems ()));

            if (test.FindGameobject ("TopLeftButton"))
            {
                GameObject info = GameObject.Find ("TopLeftButton");
                info.GetComponent<Button> ().onClick.Invoke ();

            }

        }

        /// <summary>
        /// Waits for the room design screen, then uses the search bar's filtered list as the pool
        /// of candidate items for every spawner.
        /// </summary>
        public IEnumerator<float> SelectItems ()
        {
            yield return Timing.WaitUntilTrue (() =>
            {
                return test.FindGameobject ("RoomDesignScreen");
            });
            if (test.FindGameobject (AutoParam.RoomDesignScreen))
            {
                GameObject SearchBarHolder = GameObject.Find ("SearchBar");

                var searchbar = SearchBarHolder.GetComponent<SearchBar> ();

                var allItems = searchbar.filteredDataList;

                ChallengeData threeStarChallenge = ChallengeManager.Instance.CurrentChallenge;

                List<FurnitureData> availableItems = ItemManager.availableItems;
                availableItems = availableItems.FindAll ((item) =>
                {
                    return item.storeStartTime < CSTime.Now && item.contentStatus != string.Empty && item.contentStatus != "-";
                });

                RoomData room = ChallengeManager.Instance.RoomData;
                List<RuleData> rules = new List<RuleData> ();
                int[] requirements = threeStarChallenge.Requirements;

                for (int i = 0; i < requirements.Length; i++)
                {
                    int rule = requirements[i];
                    rules.Add (ChallengeManager.Instance.GetRuleByID (rule));
                }

                var wallart = 0;
                var ceiling = 0;
                var floorart = 0;

                int scrollViewItemCount = GameObject.Find (AutoParam.RoomDesignScreen).GetComponent<RoomDesignScreen> ().decorIconContainer.childCount;

                List<FurnitureData> missingItems = new List<FurnitureData> ();
                List<FurnitureData> items = new List<FurnitureData> ();
                List<ObjectSpawnerBehavior> freeSpawnersFilled = new List<ObjectSpawnerBehavior> ();
                List<ObjectSpawnerBehavior> spawners = room.Spawners;

                Debug.LogError ("S :" + spawners.Count);

                // check if there are free spawners
                foreach (var s in room.Spawners)
                {
                    Debug.LogError ("SPawnerNme : " + s.categoryName);

                    // An item matches a spawner when ItemManager.CompareCategory accepts the
                    // item's category mask against the spawner's category.
                    items = allItems.FindAll (furn => ItemManager.CompareCategory (furn.categoryMask, s.category));

                    var filteredItem = itemsOnDate (items);
                    // A spawner with no item released in the window has nothing to test, so it is
                    // set aside.
                    if (filteredItem.Count == 0)
                        freeSpawnersFilled.Add (s);

                }

                // Removal is a separate pass rather than part of the foreach over room.Spawners,
                // because a List cannot be changed while it is being enumerated.
                foreach (var i in freeSpawnersFilled)
                {
                    spawners.Remove (i);


                }

                Debug.LogError ("C :" + spawners.Count);
                var filledCount = room.FurntitureCount;

                // The loop ends when the room's furniture count equals the number of spawners
                // that are left, or when every free spawner has been tried once. Each pass fills
                // the next free spawner with every matching item in turn, so the last item placed
                // stays in the slot.
                List<ObjectSpawnerBehavior> triedSpawners = new List<ObjectSpawnerBehavior> ();
                while (room.FurntitureCount != spawners.Count)
                {
                    // The three-second pause before each spawner gives the room time to settle
                    // after the previous one.
                    yield return Timing.WaitForSeconds (3f);

                    // The predicate skips spawners already tried, so each free spawner is visited
                    // at most once and a null result ends the loop.
                    var spawner = room.FindFreeSpawner (s => !triedSpawners.Contains (s));
                    if (spawner == null)
                        break;
                    triedSpawners.Add (spawner);
                    Debug.LogError (spawner.categoryName);

                    items = allItems.FindAll (furn => ItemManager.CompareCategory (furn.categoryMask, spawner.category));

                    var filteredItem = itemsOnDate (items);
                    // Only these three category names are counted, and a later spawner with the
                    // same name overwrites the earlier count.
                    if (spawner.categoryName == "Floor Art")
                    floorart = filteredItem.Count;
                        else if(spawner.categoryName =="Wall Art")
                        wallart = filteredItem.Count;
                        else if(spawner.categoryName =="Ceiling Lamps")
                        ceiling = filteredItem.Count;

                    Debug.LogError ("FILTERED :" + filteredItem.Count);
                    for (int count = 0; count < filteredItem.Count; count++)
                    {

                        // After each placement the code waits 0.8 s; if the button0 dialog is then
                        // present, the item is treated as not found, the dialog is dismissed, and
                        // the item is recorded as missing.
                        room.SetItem (spawner, filteredItem [count]);
                        Debug.LogError (count);

                        yield return Timing.WaitForSeconds (0.8f);

                        if (test.FindButtons (AutoParam.button0) != null)
                        {
                            var button = GameObject.Find (AutoParam.button0).GetComponent<GenericButton> ();
                            yield return Timing.WaitForSeconds (0.5f);
                            button.button.onClick.Invoke ();
                            yield return Timing.WaitForSeconds (0.9f);

                            Debug.LogError ("Item not Found!!");
                            missingItems.Add (filteredItem [count]);

                        }

                    }
                    yield return Timing.WaitForSeconds (0.8f);
                }
                Debug.LogError ("Missing Items : " + missingItems.Count);
                PrintMissing (missingItems, wallart , floorart , ceiling);

            }
        }



        /// <summary>
        /// True when timeBegin &gt;= storeStartTime and timeEnd &lt;= storeStartTime, i.e. the
        /// start time lies between timeEnd and timeBegin.
        /// </summary>
        private static bool StoreTimeIntersectsSuppliedTime (long timeBegin, long timeEnd, FurnitureData item)
        {
            return timeBegin >= item.storeStartTime && timeEnd <= item.storeStartTime;
        }

        public List<FurnitureData> itemsOnDate (List<FurnitureData> itemList)
        {
            var timeEnd = CSTime.Now;
            // The window is 604800 units long, one week if CSTime counts seconds, which matches
            // the report's "7 DAYS" heading.
            var timeBegin = CSTime.Now - 604800;
            return itemList.FindAll (delegate (FurnitureData item)
            {
                // Now is passed as timeBegin and now minus 604800 as timeEnd, so an item passes
                // when now-604800 <= storeStartTime <= now; with now = 1,000,000 that keeps starts
                // from 395,200 to 1,000,000.
                return StoreTimeIntersectsSuppliedTime (timeEnd, timeBegin, item);
            });

        }

        /// <summary>
        /// Opens the file in append mode, so every run adds a new block; the floor art count
        /// arrives in the furniture parameter.
        /// </summary>
        private void PrintMissing (List<FurnitureData> ItemsMissing, int  wall, int furniture, int ceiling)
        {
            // Write to a file:
            using (StreamWriter sw = new StreamWriter (filePath, true))
            {

                sw.WriteLine ("TEST ITEMS 7 DAYS FROM NOW\n");
                sw.WriteLine ("CHALLENGE NAME : TEST ROOM # 48, Prod");
                sw.WriteLine ("TOTAL ITEMS _WallDecor : " + wall);
                sw.WriteLine ("TOTAL ITEMS _Floor : " + furniture);
                sw.WriteLine ("TOTAL ITEMS _Ceiling : " + ceiling);
                sw.WriteLine ("TOTAL MISSING COUNT : " + ItemsMissing.Count);

                // An empty list writes a success line; otherwise it writes a tab-separated table
                // of id and display name.
                if (ItemsMissing == null || ItemsMissing.Count == 0)
                sw.WriteLine ("\n All items loaded successfully ,no missing items in the warehouse");
                else {
                    sw.WriteLine ("\n");
                    sw.WriteLine ("Item ID\t\t\tITEM NAME");

                    for (int i = 0; i < ItemsMissing.Count; i++)
                        sw.WriteLine (ItemsMissing [i].id + "\t\t\t" + ItemsMissing [i].displayName);
                }
                sw.Close ();

            }
        }


        /// <summary>
        /// Null until Awake has run.
        /// </summary>
        public string path()
        {
            return filePath;
        }
    }
}
