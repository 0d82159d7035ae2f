/*
 * Automates play through the live challenges: it clears loading and server popups, runs the
 * tutorial flow if its popup shows, then picks a random live challenge, enters, fills and submits
 * it, and refetches the list until it is empty. CompleteChallenge fills each free spawner with the
 * first item of its category in score order, then presses finish and searches items for unchecked
 * requirement buttons until the requirement icon turns green or no search finds anything.
 * Per-spawner eligibility counts are appended to a log file whose path Awake builds; the challenge
 * name, ID and sponsor fields written there are set by SubmitLiveChallenges.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

namespace Automation
{
    public class AutomationSubmitChallenges : MonoBehaviour
    {
        /// <summary>
        /// Log file path, built once in Awake; it is null until Awake has run, and path() returns
        /// it.
        /// </summary>
        private string filePath;

        /// <summary>
        /// Set for each picked challenge in SubmitLiveChallenges and written in the log header by
        /// PrintEligibleCount; in the tutorial flow CompleteChallenge runs before any challenge is
        /// picked, so that log block shows the default null and zero values.
        /// </summary>
        private string challengeName;
        private int challengeID;
        private string challengeSponsor;
        private int sponsorID;

        /// <summary>
        /// Helper objects created here; the coroutines below use them for scrolling, entering and
        /// finishing challenges, tutorial steps, scene lookups, object names and the live challenge
        /// list.
        /// </summary>
        private AutomationCoroutines AutoRoutines = new AutomationCoroutines();
        private AutomationNUF AutoNUF = new AutomationNUF();
        private AutomationMethods test = new AutomationMethods();
        private AutomationParams AutoParam = new AutomationParams();
        private AutomationLiveChallenges live = new AutomationLiveChallenges();

        /// <summary>
        /// Receives one count per filled spawner of the requirement-meeting items of its category;
        /// nothing here clears it, so counts from all challenges accumulate.
        /// </summary>
        List<int> hignScores = new List<int>();
        /// <summary>
        /// Overwritten for each spawner in CompleteChallenge with the requirement-meeting items of
        /// that spawner's category.
        /// </summary>
        List<FurnitureData> possibleHighScores = new List<FurnitureData>();

        private void Awake()
        {
            // string.Format with no arguments returns the pattern unchanged; the pattern puts a
            // hyphen between hour and minute so the name holds no colon, and with minute
            // resolution, runs started within the same minute append to the same file.
            filePath = Application.persistentDataPath + "/AutomationLogging " + DateTime.Now.ToString(string.Format("MMM ddd d HH-mm tt yyyy"));
        }

        public IEnumerator<float> SubmitLiveChallenges()
        {
            // Only used to reach the loading screen's guest button.
            GameObject root = GameObject.Find("Root");
            // If loading screen is present click on the guest button to enter challenges
            if (test.FindGameobject("LoadingScreen"))
            {
                LoadingScreen loadingScreen = root.GetComponentInChildren<LoadingScreen>();
                loadingScreen.guestButton.onClick.Invoke();
            }
            // Either screen means the game is past loading; the wait has no timeout.
            yield return Timing.WaitUntilTrue(() => test.FindGameobject("ChallengeFeedScreen") || test.FindGameobject("RoomDesignScreen"));

            // Fetched before any popup is dismissed, and fetched again after each submission at
            // the end of the loop below.
            List<ChallengeData> liveList = live.LiveChallengesList();
            
            // Only one branch runs: when a server popup is showing, the tutorial branch is skipped
            // even if a tutorial popup is also present.
            if (test.FindGameobject("NewUpdatePopup"))
            {
                //popUps from server
                NewUpdatePopup update = GameObject.Find("Popups").GetComponentInChildren<NewUpdatePopup>();
                update.OnOkPressed();
                yield return Timing.WaitForSeconds(0.8f);
            }
            else if (test.FindGameobject("TutorialPopup"))
            {
                // Tutorial path: the tutorial challenge and voting steps run first, then the
                // tutorial room is filled and submitted in the same way as a live challenge.
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoNUF.NUFChallenge()));
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoNUF.NUFVoting()));
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(CompleteChallenge()));
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(SubmitChallenge()));
                if (test.FindGameobject("ContinueButton"))
                {
                    // Found through AutoParam.continuebutton, while the check above uses the
                    // literal name.
                    Button ContinueButton = GameObject.Find(AutoParam.continuebutton).GetComponent<Button>();
                    yield return Timing.WaitForSeconds(0.8f);
                    ContinueButton.onClick.Invoke();
                    yield return Timing.WaitForSeconds(0.8f);
                }
                // Leaves time for a server popup that follows the tutorial to appear before it is
                // checked.
                yield return Timing.WaitForSeconds(2.0f);
                if (test.FindGameobject("NewUpdatePopup"))
                {
                    //popUps from server
                    NewUpdatePopup update = GameObject.Find("Popups").GetComponentInChildren<NewUpdatePopup>();
                    update.OnOkPressed();
                    yield return Timing.WaitForSeconds(0.8f);
                }
            }

            // Start submitting Live Challenges 
            while (liveList.Count > 0)
            {
                // Random.Range with int arguments excludes the maximum, so with three live
                // challenges k is 0, 1 or 2.
                int k = UnityEngine.Random.Range(0, liveList.Count);
                challengeID = liveList[k].Id;
                challengeName = liveList[k].Title;
                // The category name is stored as the sponsor and compared as a string when the log
                // is written.
                challengeSponsor = liveList[k].Category.ToString();
                sponsorID = liveList[k].sponsorId;

                // Server popups are checked again on every pass because one can appear after any
                // submission.
                if (test.FindGameobject("NewUpdatePopup"))
                {
                    //popUps from server
                    NewUpdatePopup update = GameObject.Find("Popups").GetComponentInChildren<NewUpdatePopup>();
                    update.OnOkPressed();
                    yield return Timing.WaitForSeconds(0.8f);
                }


                // Scrolls the feed to the title, then enters it; both steps match the challenge by
                // title, not by ID.
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.ScrollContent(liveList[k].Title)));
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.EnterChallenge(liveList[k].Title)));
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(CompleteChallenge()));
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(SubmitChallenge()));
                yield return Timing.WaitForSeconds(2);
                // The loop ends only when the refetched list is empty, so a challenge still listed
                // after submission can be picked again.
                liveList = live.LiveChallengesList();

            }
            // Logged at error level.
            Debug.LogError("Live Challenges Completed");
        }


        //SUBMIT CHALLENGE
        public IEnumerator<float> SubmitChallenge()
        {
            // The pauses before and after finishing let the popups appear before the checks below.
            yield return Timing.WaitForSeconds(1.0f);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.FinishChallenge(AutoParam.finishbutton, AutoParam.searchbar)));
            yield return Timing.WaitForSeconds(1.0f);
            // Popups are handled only while a scrim is showing; each check runs once, in this
            // order, so a popup that opens after its check has passed is not handled in this call.
            if (test.FindGameobject("Scrim"))
            {
                GameObject popUps = GameObject.Find("Popups");

                //Win Infopopup screen
                if (test.FindGameobject("ChallengeInfoPopup"))
                {
                    ChallengeInfoPopup InfoPopUp = popUps.GetComponentInChildren<ChallengeInfoPopup>();
                    // The footer button dismisses the info popup.
                    InfoPopUp.footerButton.GetComponent<Button>().onClick.Invoke();
                    yield return Timing.WaitForSeconds(0.8f);
                }

                //Win Submitpopup screen
                if (test.FindGameobject("SubmitPopup"))
                {
                    SubmitPopup PopUpContinue = popUps.GetComponentInChildren<SubmitPopup>();
                    PopUpContinue.OnExitPressed();
                    yield return Timing.WaitForSeconds(1.0f);
                }

                //OOCpopup screen
                if ((test.FindGameobject("BuyButton")))
                {
                    // Only the first child button named BuyButton is pressed; the loop breaks
                    // after it.
                    GameObject BuyPopUp = popUps.GetComponentInChildren<OOCPopup>().gameObject;
                    Button[] OOCChildren = BuyPopUp.GetComponentsInChildren<Button>();
                    foreach (var O in OOCChildren.Where(O => O.gameObject.name == "BuyButton"))
                    {
                        O.onClick.Invoke();
                        yield return Timing.WaitForSeconds(1.0f);
                        break;
                    }

                }

                //Winning level up pop up
                if ((test.FindGameobject("UserLevelUpPopup")))
                {
                     //popUps from server
                    GameObject PopUps = GameObject.Find("UserLevelUpPopup");
                    // Every child button named ContinueButton is pressed, with a one-second wait
                    // after each.
                    Button[] Children = PopUps.GetComponentsInChildren<Button>();
                    foreach (var c in Children)
                    {

                        if (c.gameObject.name == "ContinueButton")
                        {
                            //win causes leveling notification
                            c.onClick.Invoke();
                            yield return Timing.WaitForSeconds(1.0f);
                        }

                    }
                }

                //Winning SubmitPopup
                if (test.FindGameobject("SubmitPopup"))
                {                    
                    //win causes leveling notification
                    GameObject PopUpCont = popUps.GetComponentInChildren<SubmitPopup>().gameObject;
                    // Checked a second time, after the earlier popups; this time the popup's
                    // ContinueButton children are pressed rather than its exit handler being
                    // called.
                    Button[] SubmitChildren = PopUpCont.GetComponentsInChildren<Button>();
                    foreach (var C in SubmitChildren)
                    {

                        if (C.gameObject.name == "ContinueButton")
                        {
                            C.onClick.Invoke();
                            yield return Timing.WaitForSeconds(1.0f);
                        }
                    }
                }

                //Rate the app
                if ((test.FindGameobject("RateAppPopup")))
                {
                    RateAppPopup ratePopUp = popUps.GetComponentInChildren<RateAppPopup>();
                    // Dismisses the rating prompt without rating.
                    ratePopUp.OnRemindMeLaterPressed();
                    yield return Timing.WaitForSeconds(1.0f);
                }
            }

        }

        /// <summary>
        /// Predicate for FindAll: keeps items whose store start time is already past and whose
        /// content status is neither empty nor "-"; a null status passes both comparisons.
        /// </summary>
        public bool AvailableItems(FurnitureData item)
        {
            return (item.storeStartTime < CSTime.Now) &&
                   (item.contentStatus != string.Empty && item.contentStatus != "-");
        }

        /// <summary>
        /// Fills the current room and, when a requirements panel is shown, keeps adjusting items
        /// until the requirements are met; it does nothing unless the room design screen is
        /// present. With a panel, items are ranked by how many requirements they meet; without one,
        /// each spawner takes the first available item of its category. Both paths write the
        /// eligibility table through PrintEligibleCount.
        /// </summary>
        public IEnumerator<float> CompleteChallenge()
        {

            // Per-spawner data gathered while filling: spawner names, candidate counts and
            // instance IDs, in the order the spawners are visited.
            List<string> _spawnerNames = new List<string>();
            List<int> _spawnerCounts = new List<int>();
            List<int> IDs = new List<int>();
            List<FurnitureData> scoredItems = new List<FurnitureData>();
            List<FurnitureData> scoredItemsOnReq = new List<FurnitureData>();
            // Rules[i] receives, for each visited spawner, how many of its candidates meet
            // requirement i.
            List<List<int>> Rules = new List<List<int>>();
            

            if (test.FindGameobject(AutoParam.RoomDesignScreen))
            {
                ChallengeData currentChallengeData = ChallengeManager.Instance.CurrentChallenge;

                GameObject RoomDesign = GameObject.Find(AutoParam.RoomDesignScreen);
                GameObject RoomDesignReqPanel = RoomDesign.GetComponent<RoomDesignScreen>().requirementsPanel;
                
                //Requirement Panel is Present in the Game View
                if (test.FindGameobject(RoomDesignReqPanel.name))
                {
                    List<FurnitureData> items = ItemManager.availableItems;
                    RoomData roomData = ChallengeManager.Instance.RoomData;
                    
                    // Keeps only items already in the store with a set content status.
                    items = items.FindAll(AvailableItems);
                    // Get Room design screen Requirements
                    List<RuleData> requirements = new List<RuleData>();
                    // Rule IDs are resolved to rule objects in the same order, so index i in
                    // requirements matches Rules[i].
                    foreach (int ruleIndex in currentChallengeData.Requirements)
                    {
                        requirements.Add(ChallengeManager.Instance.GetRuleByID(ruleIndex));
                    }

                    //Get Room design screen Spawner area
                    GameObject ButtonSpawner = GameObject.Find(AutoParam.RoomDesignScreen);
                    Transform Spawners = ButtonSpawner.GetComponent<RoomDesignScreen>().decorIconContainer;
                    int SpawnerCount = Spawners.childCount;

                    // Each tuple pairs an item with how many requirements it meets.
                    List<Tuple<FurnitureData, int>> ScoredTupleList = ScoreAllFurniture(items, requirements);
                    foreach (var tuple in ScoredTupleList)
                    {
                        scoredItems.Add(tuple.Item1);
                        // An item whose score equals the requirement count meets every
                        // requirement; with no requirements every item scores 0 and qualifies.
                        if (tuple.Item2 == requirements.Count)
                        {
                            scoredItemsOnReq.Add(tuple.Item1);
                        }
                    }

                    int requirementsRemaining = requirements.Count;
                    int totalLiveSpawners = 0;
                    //Setting up list for each rule and spawners
                    for (int i = 0; i < requirements.Count; i++)
                    {
                       Rules.Add(new List<int>());
                    }
                    
                    // Repeats until every spawner holds furniture; each pass fills one free
                    // spawner.
                    while (roomData.FurntitureCount != roomData.Spawners.Count)
                    {
                        totalLiveSpawners += roomData.Spawners.Count;

                        yield return Timing.WaitForSeconds(2.0f);

                        // Takes any free spawner, since the predicate accepts all.
                        ObjectSpawnerBehavior spawner = roomData.FindFreeSpawner(s => true);

                        //Filter out the items as per the requirement of the spawner. One spawner can fit many items.
                        Predicate<FurnitureData> predicate = (FurnitureData furn) => ItemManager.CompareCategory(furn.categoryMask, spawner.category);
                        // scoredItems is sorted by score, so the first candidate for a spawner is
                        // the best-scoring item of its category that the sort puts first.
                        List<FurnitureData> possibleItems = scoredItems.FindAll(predicate);
                        possibleHighScores = scoredItemsOnReq.FindAll(predicate);
                        // One entry per visited spawner.
                        hignScores.Add(possibleHighScores.Count);

                        _spawnerNames.Add(spawner.name);
                        _spawnerCounts.Add(possibleItems.Count);
                        IDs.Add(spawner.GetInstanceID());

                        //For each requirements matches with spawner individually
                        for (int i = 0; i < requirements.Count; i++)
                        {
                            // FindAll runs at once, so the lambda reads requirements[i] with the
                            // current i before the loop moves on.
                            Predicate<FurnitureData> reqFilter = (FurnitureData data) => RuleEvaluation.CheckParameters(data, requirements[i]);
                            List<FurnitureData> itemsPerRule = possibleItems.FindAll(reqFilter);

                            // For example, with two requirements and a spawner whose 5 candidates
                            // include 3 meeting the first and 1 meeting the second, Rules[0] gets
                            // 3 and Rules[1] gets 1.
                            Rules[i].Add(itemsPerRule.Count);
                        }

                        // A spawner that no item fits can't be filled, so the filling stops there.
                        if (possibleItems.Count == 0)
                            break;

                        //Select placing spawner and update first item to the spawner matches with requirement
                        ChallengeManager.Instance.SelectSpawner(spawner, true, true);
                        yield return Timing.WaitForSeconds(1.0f);
                        // The first candidate in score order is placed; the spawner is selected
                        // and a second passes before the item is set.
                        roomData.SetItem(spawner, possibleItems[0]);
                        yield return Timing.WaitForSeconds(1.0f);
                        // An error button after placing means the item was not placed; the dialog
                        // is closed and the second candidate (index 1) is placed instead.
                        if (test.FindButtons(AutoParam.button0) != null)
                        {
                            GenericButton err = GameObject.Find(AutoParam.button0).GetComponent<GenericButton>();
                            err.button.onClick.Invoke();
                            yield return Timing.WaitForSeconds(0.8f);
                            Debug.LogError("Item not Found!!");
                            roomData.SetItem(spawner, possibleItems[1]);
                            // Waits one frame before the next pass.
                            yield return 0;
                        }
                    }

                    // Appends this challenge's per-spawner eligibility table to the log file
                    // before the requirements are checked.
                    PrintEligibleCount(roomData, requirements);

                    //Check For Win or Loss
                    GameObject RoomDesignObject = GameObject.Find(AutoParam.RoomDesignScreen);

                    Text RoomDesignReqIcon = RoomDesignObject.GetComponent<RoomDesignScreen>().requirementsIcon;

                    bool match = true;
                    // If the icon is already OwnedGreen the requirements are met and the
                    // adjustment loop is skipped.
                    if (RoomDesignReqIcon.color == GameConstants.Colors.OwnedGreen)
                    {
                        match = false;
                    }

                    // Each pass presses finish, then searches for one unmet requirement. Turning
                    // green stops the loop only after the current pass, so one more finish and
                    // search runs after the icon changes; if no requirement button is found, only
                    // the icon colour can end the loop.
                    while (match)
                    {
                        //Check if the Requirement Icon color turned green, when today's item fits in the picked spawner - Win Condition
                        if (RoomDesignReqIcon.color == GameConstants.Colors.OwnedGreen)
                        {
                            match = false;
                        }

                        //Finish Button in Game view is present
                        yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.FinishChallenge(AutoParam.finishbutton, AutoParam.searchbar)));
                        yield return Timing.WaitForSeconds(1.0f);
                        Debug.Log("Clicked on finish button");

                        //InfoPopup is triggered by clicking finish button
                        if (test.FindGameobject(AutoParam.requirementbutton))
                        {
                            GameObject Req = GameObject.Find(AutoParam.challengeinfopopup);
                            // Requirement buttons are read from the info popup's grid in display
                            // order.
                            RequirementButton[] ReqButtons = Req.GetComponent<ChallengeInfoPopup>().requirementGrid.transform.GetComponentsInChildren<RequirementButton>();

                            Debug.Log("Requirement Button Length : " + ReqButtons.Length);

                            //Fetch the search request as per the rule requirements
                            bool picked = false;
                            for ( int i = 0; i < ReqButtons.Length; i++)
                            {                       
                                // An active, checked button is a met requirement and is skipped;
                                // any other button is clicked to open a search filtered for that
                                // rule.
                                if (ReqButtons[i].button.gameObject.activeSelf && ReqButtons[i].IsChecked())
                                {                           
                                    continue;
                                }
                                else
                                {
                                    ReqButtons[i].button.onClick.Invoke();
                                    yield return Timing.WaitForSeconds(1.0f);
                                    GameObject searchBarGO = GameObject.Find(AutoParam.searchbar);
                                    SearchBar searchBar = searchBarGO.GetComponent<SearchBar>();
                                    // An empty search means no item meets this rule, so the next
                                    // button is tried.
                                    if(searchBar.filteredDataList.Count == 0)
                                    {
                                        Debug.Log("Error!! No data meets the requirement.");
                                        continue;
                                    }
                                    else if(searchBar.filteredDataList.Count != 0)
                                    {
                                        //Choose any random item from the filtered Data list, which fetched after search
                                        yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.ChooseRanItem_SelectItem(AutoParam.content, AutoParam.searchbar, AutoParam.buttongroup, AutoParam.container, AutoParam.buybutton, AutoParam.button0)));
                                        // If the error button appears after choosing, the dialog
                                        // is closed and one more random item is chosen; the
                                        // outcome of that second choice is not checked.
                                        if (test.FindButtons(AutoParam.button0) != null)
                                        {
                                            GenericButton err = GameObject.Find(AutoParam.button0).GetComponent<GenericButton>();
                                            err.button.onClick.Invoke();
                                            yield return Timing.WaitForSeconds(0.8f);
                                            Debug.LogError("Item not Found!!");
                                            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.ChooseRanItem_SelectItem(AutoParam.content, AutoParam.searchbar, AutoParam.buttongroup, AutoParam.container, AutoParam.buybutton, AutoParam.button0)));
                                            yield return 0;
                                        }
                                        // Only one requirement is handled per pass; the next pass
                                        // presses finish again and reads the checked states anew.
                                        picked = true;
                                        break;
                                    }

                                }
                            }
                            // No rule left to search for: the loop ends instead of repeating.
                            if (!picked)
                                match = false;

                            // Closes the info popup while its scrim is showing, before the next
                            // pass.
                            if (test.FindGameobject("Scrim"))
                            {
                                GameObject info = GameObject.Find(AutoParam.challengeinfopopup);
                                ChallengeInfoPopup close = info.GetComponent<ChallengeInfoPopup>();
                                close.OnExitPressed();
                            }

                        }// End of infoPopup is triggered by clicking finish button

                    } // End of Win or Loss For Live Challenge

                }//End of Requirement Panel is Present in the Game View
                else
                {
                    // Fill Furniture without Filters
                    yield return Timing.WaitForSeconds(3.0f);
                    // Without a requirements panel, items are only filtered by store availability
                    // and category, in ItemManager's order, and are not scored.
                    List<FurnitureData> items = ItemManager.availableItems;
                    RoomData roomData = ChallengeManager.Instance.RoomData;
                    items = items.FindAll(AvailableItems);
                    GameObject ButtonSpawnr = GameObject.Find(AutoParam.RoomDesignScreen);
                    Transform Spawnrs = ButtonSpawnr.GetComponent<RoomDesignScreen>().decorIconContainer;
                    int SpawnrCount = Spawnrs.childCount;

                    int totalLiveSpawners = 0;

                    // Same fill loop as the requirements path, without scoring or per-rule counts.
                    while (roomData.FurntitureCount != roomData.Spawners.Count)
                    {
                        totalLiveSpawners += roomData.Spawners.Count;

                        yield return Timing.WaitForSeconds(2.0f);

                        ObjectSpawnerBehavior spawner = roomData.FindFreeSpawner(s => true);

                        Predicate<FurnitureData> predicate = (FurnitureData furn) => ItemManager.CompareCategory(furn.categoryMask, spawner.category);
                        List<FurnitureData> possibleItems = items.FindAll(predicate);

                        ChallengeManager.Instance.SelectSpawner(spawner, true, true);
                        yield return Timing.WaitForSeconds(1.0f);
                        // The first available item of the spawner's category is placed, with the
                        // same error-button fallback to the second.
                        roomData.SetItem(spawner, possibleItems[0]);
                        yield return Timing.WaitForSeconds(1.0f);
                        if (test.FindButtons(AutoParam.button0) != null)
                        {
                            GenericButton err = GameObject.Find(AutoParam.button0).GetComponent<GenericButton>();
                            err.button.onClick.Invoke();
                            yield return Timing.WaitForSeconds(0.8f);
                            Debug.LogError("Item not Found!!");
                            roomData.SetItem(spawner, possibleItems[1]);
                            yield return 0;
                        }

                        // An extra half-second pause between spawners in this path.
                        yield return Timing.WaitForSeconds(0.5f);
                    }
                    // Passing null makes the table list no rule columns.
                    PrintEligibleCount(roomData, null);
                }
            }
        }

        /// <summary>
        /// Appends one table per call: for every spawner in the room, the count of available items
        /// of its category, how many of those meet all rules, and how many meet each rule. Unlike
        /// CompleteChallenge it reads ItemManager.availableItems without the store-availability
        /// filter.
        /// </summary>
        private void PrintEligibleCount(RoomData roomData, List<RuleData> rules)
        {
            //Go through each item and compare the items against the Rules (Parameters and Features). 
            //Populates 2D list with Eligible items count per rules against each Spawners

                if (rules == null)
                {
                    // Null means no rules; with an empty list every item meets all zero rules, so
                    // the all-rules count equals the category count.
                    rules = new List<RuleData>();
                }

                List<ObjectSpawnerBehavior> Spawners_count = roomData.Spawners;
                // ItemperRule[i][j] is the count for spawner i and rule j, and full_list[i] is the
                // all-rules count for spawner i, both indexed like roomData.Spawners.
                List<List<int>> ItemperRule = new List<List<int>>();
                var full_list = new List<int>();
                for (int i = 0; i < Spawners_count.Count; i++)
                {
                    ItemperRule.Add(new List<int>());
                    List<FurnitureData> all_items_np = new List<FurnitureData>();

                    ObjectSpawnerBehavior spawner = Spawners_count[i];

                    List<FurnitureData> items = ItemManager.availableItems;
                    
                    Predicate<FurnitureData> predicate = (FurnitureData furn) => ItemManager.CompareCategory(furn.categoryMask, spawner.category);
                    items = items.FindAll(predicate);
                   

                    for (int j = 0; j < rules.Count; j++)
                    {
                        Predicate<FurnitureData> reqFilter = (FurnitureData data) => RuleEvaluation.CheckParameters(data, rules[j]);
                        List<FurnitureData> itemsPerRule = items.FindAll(reqFilter);
                        ItemperRule[i].Add(itemsPerRule.Count);

                        

                    }

                    for (int k = 0; k < items.Count; k++)
                    {
                        int eachTotal = 0;
                        for (int request = 0; request < rules.Count; request++)
                        {
                            // An item counts toward full_list only when it meets every rule: with
                            // three rules, meeting two gives eachTotal 2, which is not 3.
                            bool met_reqs = RuleEvaluation.CheckParameters(items[k], rules[request]);
                            if (met_reqs)
                            {
                                eachTotal++;
                            }

                        }
                        if (eachTotal == rules.Count)
                        {

                            all_items_np.Add(items[k]);
                        }

                    }

                    full_list.Add(all_items_np.Count);
                    

                }



                // Opened in append mode, so each challenge adds its block to the session's file.
                using (StreamWriter writer = new StreamWriter(filePath, true))
                {
                writer.WriteLine(string.Empty);
                writer.WriteLine("CHALLENGE NAME : " + challengeName);
                writer.WriteLine("CHALLENGE ID : " + challengeID);
                writer.WriteLine("CHALLENGE SPONSOR : " + challengeSponsor);
                writer.WriteLine("SPONSOR ID : " + sponsorID);
                writer.WriteLine("RULES # : " + rules.Count);
                // Flags a challenge whose category string is EVNORIX but whose sponsor ID is 0.
                if (challengeSponsor == "EVNORIX" && sponsorID == 0 )
                {
                    writer.WriteLine("Event  "+ challengeID+" , "+ challengeName + " is an EVNORIX event with zero sponsor id");
                }
                // Column order matches the rows: name, category count, all-rules count, then one
                // column per rule using the rule's ToString.
                string header = "SpawnerName" + "\t\t\t\t" + "TotalCount" + "\t\t\t" + "HighestScore" + "\t\t\t";
                header.PadRight(10);
                for (int j = 0; j < rules.Count; j++)
                {
                    header = header + rules[j].ToString() + "\t\t";
                }
                writer.WriteLine(header);
                for (int i = 0; i < Spawners_count.Count; i++)
                {
                    ObjectSpawnerBehavior spawner = Spawners_count[i];
                    List<FurnitureData> allDecor = ItemManager.availableItems;
                    // Recomputes the category count for the TotalCount column from the same
                    // unfiltered list.
                    allDecor = allDecor.FindAll(furn => ItemManager.CompareCategory(furn.categoryMask, spawner.category));
                    StringBuilder builder = new StringBuilder();
                  
                    // Name left-aligned in 20 characters, then the two counts right-aligned in
                    // widths 25 and 35; the tab-separated per-rule counts follow on the same line.
                    // A spawner with 10 category items, 3 meeting both of two rules, 6 meeting the
                    // first and 4 the second prints 10, 3, then 6 and 4.
                    writer.Write("{0,-20:g} {1,25:D} {2,35:D}", Spawners_count[i].name, allDecor.Count, full_list[i]);
                    for (int j = 0; j < rules.Count; j++)
                    {
                        builder.Append("\t\t\t\t\t");
                        builder.Append(ItemperRule[i][j]);

                    }
                    writer.WriteLine(builder.ToString().ToUpper());
                }
                writer.Close();
                }
        }

        /// <summary>
        /// Scores each item with one point per requirement it passes through
        /// RuleEvaluation.CheckParameters and returns the item-score pairs sorted by
        /// RuleEvaluation.CompareScoredFurniture. With no requirements every score is 0. The
        /// caller's list is not reordered; only the returned tuples are sorted.
        /// </summary>
        public static List<Tuple<FurnitureData, int>> ScoreAllFurniture(List<FurnitureData> items, List<RuleData> requirements)
        {
            List<Tuple<FurnitureData, int>> scoredItems = new List<Tuple<FurnitureData, int>>();
            for (int i = 0; i < items.Count; i++)
            {
                Tuple<FurnitureData, int> scoredItem = new Tuple<FurnitureData, int>(items[i], 0);
                for (int j = 0; j < requirements.Count; j++)
                {
                    bool met_reqs = RuleEvaluation.CheckParameters(items[i], requirements[j]);
                    if (met_reqs)
                    {
                        scoredItem.Item2++;
                    }
                }
                scoredItems.Add(scoredItem);
            }

            scoredItems.Sort(RuleEvaluation.CompareScoredFurniture);
            items = new List<FurnitureData>();
            foreach (var scored in scoredItems)
            {
                items.Add(scored.Item1);
            }
            return scoredItems;
        }

        /// <summary>
        /// Scores items the same way as ScoreAllFurniture and returns how many meet every
        /// requirement; for example, 8 items with 2 requirements where 3 pass both returns 3.
        /// Sorting does not change the count.
        /// </summary>
        public int HighestScore(List<FurnitureData> items, List<RuleData> requirements)
        {

            List<int> highScores = new List<int>(); 

            //This is to calculate highest Scores
            List<Tuple<FurnitureData, int>> scoredItems = new List<Tuple<FurnitureData, int>>();
            for (int i = 0; i < items.Count; i++)
            {
                Tuple<FurnitureData, int> scoredItem = new Tuple<FurnitureData, int>(items[i], 0);
                for (int j = 0; j < requirements.Count; j++)
                {
                    bool met_reqs = RuleEvaluation.CheckParameters(items[i], requirements[j]);
                    if (met_reqs)
                    {
                        scoredItem.Item2++;
                    }
                }
                scoredItems.Add(scoredItem);
            }

            scoredItems.Sort(RuleEvaluation.CompareScoredFurniture);
            items = new List<FurnitureData>();
            foreach (var scored in scoredItems)
            {
                if (scored.Item2 == requirements.Count)
                {
                    items.Add(scored.Item1);
                }
            }

            return items.Count;
        }


        /// <summary>
        /// Returns the log file path set in Awake, or null before Awake has run.
        /// </summary>
        public string path()
        {
            return filePath;
        }
    } 
}
