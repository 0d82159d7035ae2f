/*
 * Drives UI automation coroutines that log in as a guest, play through live challenges or one test
 * room, fill the room's spawner slots with catalog items, and submit while clearing follow-up
 * popups. CheckSpawnerItems and CheckTestRoom are the entry points. Each waits for the feed or
 * room-design screen, then chains EnterTestRoom, SelectAllItems and SubmitChallenge through
 * Timing.RunCoroutine and WaitUntilDone, so each step finishes before the next one starts. Fixed
 * waits between clicks give the UI time to react. The helper objects held in fields supply screen
 * lookups, navigation, logging and mail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;
using com.dalvalin.space;

namespace Automation
{
    public class AutomationCheckSpawners : MonoBehaviour
    {
        /// <summary>
        /// These helpers are created together with the component and reused by the coroutines
        /// below.
        /// </summary>
        AutomationCoroutines AutoRoutines = new AutomationCoroutines();
        AutomationNUF AutoNUF = new AutomationNUF();
        AutomationMethods test = new AutomationMethods();
        AutomationParams AutoParam = new AutomationParams();
        AutomationLiveChallenges live = new AutomationLiveChallenges();
        AutomationFileLogger FileLogger = new AutomationFileLogger();
        AutomationMail Automail = new AutomationMail();

        /// <summary>
        /// Loops until the live-challenge list comes back empty. Each pass picks a random entry,
        /// scrolls to it, enters it, fills its spawners and submits, then fetches the list again.
        /// When the loop ends, the file log is mailed.
        /// </summary>
        public  IEnumerator<float> CheckSpawnerItems()
        {
            GameObject Root = GameObject.Find("Root");
            // A visible loading screen means there is no session yet, so the guest button is
            // pressed to get past it.
            if (test.FindGameobject("LoadingScreen"))
            {
                LoadingScreen loadingScreen = Root.GetComponentInChildren<LoadingScreen>();
                loadingScreen.guestButton.onClick.Invoke();
            }
            // Either of these screens means loading and login are over.
            yield return Timing.WaitUntilTrue(() => test.FindGameobject("ChallengeFeedScreen") || test.FindGameobject("RoomDesignScreen"));

            List<ChallengeData> liveList = live.LiveChallengesList();
            yield return 0.0f;

            // A tutorial popup marks the first-run flow. The tutorial challenge, its voting, item
            // selection and submission run as one appended coroutine before the live loop starts.
            if (test.FindGameobject("TutorialPopup")) 
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoNUF.NUFChallenge().Append(AutoNUF.NUFVoting()).Append(SelectAllItems()).Append(SubmitChallenge())));
                if (test.FindGameobject("ContinueButton")) 
                {
                    Button ContinueButton = GameObject.Find(AutoParam.continuebutton).GetComponent<Button>();
                    yield return Timing.WaitForSeconds(0.8f);
                    ContinueButton.onClick.Invoke();
                    yield return Timing.WaitForSeconds(0.8f);
                }
                yield return Timing.WaitForSeconds(2.0f);

                while (liveList.Count > 0)
                {
                    // Random.Range with int arguments excludes the upper bound, so with 3 entries
                    // k is 0, 1 or 2.
                    int k = Random.Range(0, liveList.Count);
                    FileLogger.Log("Challenge number : " + k);
                    FileLogger.Log("Challenge name : " + liveList[k].Title);
                    Debug.Log("Value of k : " + k);
                    Debug.LogError("Challenge id : " + liveList[k].Id);
                    Debug.Log("Total Live list count:" + liveList.Count);
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.ScrollContent(liveList[k].Title)));
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.EnterChallenge(liveList[k].Title)));
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(SelectAllItems()));
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(SubmitChallenge()));
                    yield return Timing.WaitForSeconds(2.0f);
                    // The list is fetched again instead of removing index k, so the loop ends only
                    // when the source itself returns no live challenges.
                    liveList = live.LiveChallengesList();
                }
            }
            else
            {
                while (liveList.Count > 0)
                {
                    int k = Random.Range(0, liveList.Count);
                    FileLogger.Log("Challenge number : " + k);
                    FileLogger.Log("Challenge name : " + liveList[k].Title);
                    Debug.Log("Value of k : " + k);
                    Debug.Log("Challenge Name : " + liveList[k].Title);
                    Debug.Log("Total Live list count:" + liveList.Count);
                    // These are the same steps as the tutorial branch, but here scrolling and
                    // entering run as one appended coroutine.
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.ScrollContent(liveList[k].Title).Append(AutoRoutines.EnterChallenge(liveList[k].Title))));
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(SelectAllItems()));
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(SubmitChallenge()));
                    yield return Timing.WaitForSeconds(2.0f);
                    liveList = live.LiveChallengesList();
                }
            }
            Debug.LogError("Live Challenges Completed");
            Automail.mail(FileLogger.ReadLog());
        }

        /// <summary>
        /// Logs in the same way as CheckSpawnerItems, then enters the challenge stored under key
        /// indx and fills its spawners. It does not submit the challenge.
        /// </summary>
        public IEnumerator<float> CheckTestRoom(int indx)
        {
            GameObject Root = GameObject.Find("Root");
            if (test.FindGameobject("LoadingScreen")) 
            {
                LoadingScreen loadingScreen = Root.GetComponentInChildren<LoadingScreen>();
                loadingScreen.guestButton.onClick.Invoke();
            }
            yield return Timing.WaitUntilTrue(() => test.FindGameobject("ChallengeFeedScreen") || test.FindGameobject("RoomDesignScreen"));

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(EnterTestRoom(indx).Append(SelectAllItems())));
        }

        public IEnumerator<float> EnterTestRoom(int index)
        {
            ChallengeData challengeData = null;

            // index is looked up as a dictionary key, not as a list position.
            Dictionary<int, ChallengeData> dict = ChallengeManager.Instance.challengeDict;

            if (dict.ContainsKey(index))
            {
                Debug.LogError("Challenge Room found");
                challengeData = dict[index];
            }
            if (challengeData == null)
            {
                Debug.LogError("Test Room not Found");
            }

            // Expiration is switched off on the shared manager before the entry call, and this
            // coroutine never switches it back on.
            ChallengeManager.Instance.disableChallengeExpiration = true;
            ChallengeManager.Instance.TryEnterChallenge(challengeData, string.Empty, false, null);
            yield return Timing.WaitForSeconds(0.8f);
        }

        /// <summary>
        /// Presses finish through FinishChallenge. If a scrim is showing, it presses submit on the
        /// info popup and then clears the popups that may follow: a submit popup, a buy popup, a
        /// second submit popup and a level-up popup. Each is checked by name and followed by a 0.8
        /// s pause.
        /// </summary>
        public IEnumerator<float> SubmitChallenge()
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.FinishChallenge(AutoParam.finishbutton, AutoParam.searchbar)));
            yield return Timing.WaitForSeconds(0.8f);
            if (test.FindGameobject("Scrim")) 
            {
                GameObject popUps = GameObject.Find("Popups");
                ChallengeInfoPopup InfoPopUp = popUps.GetComponentInChildren<ChallengeInfoPopup>();
                InfoPopUp.submitButton.GetComponent<Button>().onClick.Invoke();
                yield return Timing.WaitForSeconds(0.8f);

                if (test.FindGameobject("SubmitPopup")) 
                {
                    SubmitPopup PopUpContinue = popUps.GetComponentInChildren<SubmitPopup>();
                    PopUpContinue.OnExitPressed();
                    yield return Timing.WaitForSeconds(0.8f);
                }
                if (test.FindGameobject("BuyButton")) 
                {
                    // Only buttons named BuyButton inside the popup are pressed; any other buttons
                    // it holds are skipped.
                    GameObject BuyPopUp = popUps.GetComponentInChildren<OOCPopup>().gameObject;
                    Button[] OOCChildren = BuyPopUp.GetComponentsInChildren<Button>();
                    foreach (Button O in OOCChildren) 
                    {
                        if (O.gameObject.name == "BuyButton") 
                        {
                            O.onClick.Invoke();
                            yield return Timing.WaitForSeconds(0.8f);
                        }
                    }
                }
                // This second check catches a submit popup that appears after the buy step.
                if (test.FindGameobject("SubmitPopup")) 
                {
                    SubmitPopup PopUpContinue = popUps.GetComponentInChildren<SubmitPopup>();
                    PopUpContinue.OnExitPressed();
                    yield return Timing.WaitForSeconds(0.8f);
                }
                if (test.FindGameobject("UserLevelUpPopup")) 
                {
                    // Buttons are searched inside the level-up popup itself, and only the one
                    // named ContinueButton is pressed.
                    GameObject PopUps = GameObject.Find("UserLevelUpPopup");
                    Button[] Children = PopUps.GetComponentsInChildren<Button>();
                    foreach (Button c in Children)
                    {
                        if (c.gameObject.name == "ContinueButton") 
                        {
                            c.onClick.Invoke();
                            yield return Timing.WaitForSeconds(0.8f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the room-design screen is present. It repeats until the furniture count
        /// equals the spawner count. Each pass waits 3 s and takes a free spawner. It then places
        /// every item from the search bar's filtered list whose category matches that spawner,
        /// dismissing the error button after any failed placement. Finally it sets the spawner back
        /// to the first match.
        /// </summary>
        public IEnumerator<float> SelectAllItems()
        {
            if (test.FindGameobject(AutoParam.RoomDesignScreen)) 
            {
                GameObject searchBarGO = GameObject.Find("SearchBar");
                SearchBar searchBar = searchBarGO.GetComponent<SearchBar>();
                // Candidate items for each slot come from this filtered search-bar list.
                List<FurnitureData> AllItems = searchBar.filteredDataList;
                ChallengeData challengeData = ChallengeManager.Instance.CurrentChallenge;
                List<FurnitureData> items = ItemManager.availableItems;
                RoomData roomData = ChallengeManager.Instance.RoomData;

                // Keeps only items whose store start time has passed and whose contentStatus is
                // neither empty nor "-".
                items = items.FindAll((item) =>
                {
                    return item.storeStartTime < CSTime.Now
                                && item.contentStatus != string.Empty
                                && item.contentStatus != "-";
                });
                List<RuleData> requirements = new List<RuleData>();

                // Each requirement ID of the current challenge is turned into its rule object.
                foreach (int ruleIndex in challengeData.Requirements) 
                {
                    requirements.Add(ChallengeManager.Instance.GetRuleByID(ruleIndex));
                }
                // Each pass is meant to leave one more slot filled. For example, with 2 of 5 slots
                // filled, three more passes follow.
                while (roomData.FurntitureCount != roomData.Spawners.Count) 
                {
                    yield return Timing.WaitForSeconds(3.0f);
                    // The predicate accepts any free spawner, so slots are filled in the order
                    // FindFreeSpawner returns them.
                    ObjectSpawnerBehavior spawner = roomData.FindFreeSpawner((ObjectSpawnerBehavior s) => true);
                    // The predicate captures spawner, so it matches only furniture whose category
                    // mask fits the slot chosen in this pass.
                    System.Predicate<FurnitureData> predicate = (FurnitureData furn) => ItemManager.CompareCategory(furn.categoryMask, spawner.category);
                    List<FurnitureData> spawnerItems = AllItems.FindAll(predicate);
                    Debug.LogError("TOTAL SPAWNER COUNT :" + spawnerItems.Count);
                    // Placing every match one by one tries each item in the slot, with a 0.8 s
                    // wait so the UI can react to each placement.
                    for (int i = 0; i < spawnerItems.Count; i++) 
                    {
                        roomData.SetItem(spawner, spawnerItems[i]);
                        Debug.LogError(i);
                        yield return Timing.WaitForSeconds(0.8f);
                        // A button found under the button0 name after a placement is treated as an
                        // error dialog and dismissed before the next item is tried.
                        if (test.FindButtons(AutoParam.button0) != null) 
                        {
                            GenericButton err = GameObject.Find(AutoParam.button0).GetComponent<GenericButton>();
                            err.button.onClick.Invoke();
                            yield return Timing.WaitForSeconds(0.8f);
                            Debug.LogError("Item not Found!!");
                        }
                    }
                    // Leaves each slot on its first matching item so the slot stays filled and the
                    // outer loop moves on; a slot with no matching item ends item selection.
                    if (spawnerItems.Count == 0)
                    {
                        Debug.LogError("No item matches spawner category");
                        yield break;
                    }
                    roomData.SetItem(spawner, spawnerItems[0]);
                    yield return Timing.WaitForSeconds(0.8f);
                    Debug.LogError("EXITED");
                }
            }
        }
    }
}
