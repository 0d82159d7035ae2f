/*
 * Drives a two-level filter dropdown. The primary list holds filter groups, built once from the
 * item manager's search terms, plus an optional Requirements row for the current challenge. Each
 * primary row fills its secondary list the first time it is opened. Picking a secondary row
 * toggles its check label and adds or removes the matching terms in the search bar, recording the
 * seed lists before and after for undo when the search bar asks for it. Show and Hide switch the
 * dropdowns and background, rebuild the Requirements row when the challenge changes, and report
 * visibility through OnToggle, while SetFilterMenuAsChecked lets outside code tick rows for
 * search-bar buttons that already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public class FilterPanel : MonoBehaviour
    {
        /// <summary>
        /// Raised with true at the end of Show and false at the end of Hide, through RaiseOnToggle.
        /// </summary>
        public event Action<bool> OnToggle;

        /// <summary>
        /// One primary row. filterGroup is left unset for the Requirements row, and
        /// secondaryMenuButtons stays null until InitSecondaryMenuIfNeeded first builds it; that
        /// null is how the lazy build is detected.
        /// </summary>
        private class MainButtonContainer
        {
            public FilterPanelButton buttonScript;
            public FilterGroup filterGroup;
            public List<SecondaryButtonContainer> secondaryMenuButtons;
            public bool isChallengeItem;
        }

        /// <summary>
        /// One secondary row. seedData holds the search terms it stands for: one seed for a normal
        /// filter value, one per rule parameter for a requirement; rule is set only on requirement
        /// rows.
        /// </summary>
        private class SecondaryButtonContainer
        {
            public FilterPanelButton buttonScript;
            public RectTransform button;
            public List<SearchBar.FilterDataSeed> seedData;
            public bool isChallengeItem;
            public RuleData rule;
        }

        /// <summary>
        /// Reflects the primary dropdown only; an open secondary list does not change it.
        /// </summary>
        public bool showing { get { return _showingPrimary; } }

        public UIScreen screen;
        public RectTransform primaryDropdown;
        public RectTransform primaryItemTemplate;
        public RectTransform primaryContentContainer;
        public RectTransform secondaryDropdown;
        public RectTransform secondaryItemTemplate;
        public RectTransform secondaryContentContainer;
        public SearchBar searchBar;
        public RectTransform doneButton;
        public RectTransform darkBackground;
        public bool hideRequirementsMenu;

        /// <summary>
        /// Only the filter-group rows built by Init; the Requirements row is kept apart in
        /// _currentRequirementsButton, so group lookups and ClearCheckmarks never reach it.
        /// </summary>
        private List<MainButtonContainer> _buttonContainers = new List<MainButtonContainer>();
        /// <summary>
        /// Challenge the Requirements row was built for, compared by reference in
        /// SetRequirementsMenu to decide whether to rebuild it.
        /// </summary>
        private ChallengeData _currentChallenge = null;
        private MainButtonContainer _currentRequirementsButton = null;
        private bool _initialized = false;
        private bool _showingPrimary = false;
        private bool _showingSecondary = false;
        /// <summary>
        /// Primary row whose secondary rows were last shown; every secondary row shares one content
        /// container, so these rows are hidden before another row's rows are shown.
        /// </summary>
        private MainButtonContainer _activeMenuButton;

        //this function is the object internal version of the UnityEvent
        public void RaiseOnToggle(bool b) {
            // Skips raising when nothing has subscribed, since invoking a null delegate throws.
            if (OnToggle != null)
            {
                OnToggle(b);
            }
        }

        public void Toggle()
        {
            if (!_showingPrimary)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        //display the window.
        public void Show()
        {
            // Init runs once, on whichever of Show or the public SetFilterMenuAsChecked comes
            // first.
            if(!_initialized)
            {
                Init();
            }
            // Runs on each Show so the Requirements row follows the current challenge.
            SetRequirementsMenu();
            primaryDropdown.gameObject.SetActive(true);
            // A normalized position of 1 scrolls the list to its top.
            primaryDropdown.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
            darkBackground.gameObject.SetActive(true);

            if (doneButton != null )
            {
                doneButton.gameObject.SetActive(true);
            }

            _showingPrimary = true;
            // A secondary list left open from an earlier visit is closed, so the panel opens at
            // the primary level.
            if (_showingSecondary)
            {
                HideSecondaryMenu();
            }

            RaiseOnToggle(true);
        }

        //hide the window.
        public void Hide()
        {
            if(_showingSecondary)
            {
                HideSecondaryMenu();
            }
            primaryDropdown.gameObject.SetActive(false);
            darkBackground.gameObject.SetActive(false);

            if (doneButton != null)
            {
                doneButton.gameObject.SetActive(false);
            }

            _showingPrimary = false;

            //set alpha of non-category search buttons.
            if(searchBar.filteredDataList.Count == 0)
            {
                searchBar.SetNonCategoryFilterButtonsAlpha(0.6f, false);
            }
            else if (ChallengeManager.Instance.CurrentSpawner == null || ItemManager.Instance.isValidForRequirements(ChallengeManager.Instance.CurrentSpawner.category))
            {
                searchBar.SetNonCategoryFilterButtonsAlpha(1f, false);
            }
            else
            {
                searchBar.SetNonCategoryFilterButtonsAlpha(.5f, true);
            }

            RaiseOnToggle(false);
        }

        //init function for the dropdown
        private void Init()
        {
            // Only groups with showInFilterList get a row, in the order ItemManager.SearchTerms
            // yields them.
            foreach(FilterGroup filterGroup in ItemManager.SearchTerms.Where((group) => group.showInFilterList))
            {
                RectTransform mainItem;
                // A new container per iteration, so each click listener below captures its own
                // group's container.
                MainButtonContainer buttonData = new MainButtonContainer { filterGroup = filterGroup, isChallengeItem = false };

                //create each item from the template, add them to the content container, and activate them. Add the dictionary to a list so we can access these later.
                mainItem = Instantiate(primaryItemTemplate);
                // SetParent keeps the world transform by default, so the local scale is reset to
                // one right after.
                mainItem.SetParent(primaryContentContainer);
                mainItem.localScale = Vector3.one;
                // The clone copies the template's active state, so it is switched on here.
                mainItem.gameObject.SetActive(true);
                mainItem.name = "Item " + filterGroup.groupName;

                //populate the window text and set up on click methods.
                buttonData.buttonScript = mainItem.GetComponent<FilterPanelButton>();
                mainItem.GetComponent<Button>().onClick.AddListener(()=>ShowSecondaryMenu(buttonData));
                buttonData.buttonScript.mainText.text = filterGroup.groupName;

                _buttonContainers.Add(buttonData);
            }

            // Subscribed once because Init runs once; closing the screen hides the panel.
            screen.OnClose += Hide;

            _initialized = true;
        }

        // Clears the reqirements menu. Called When we go to a different room
        public void ClearRequirementsMenu()
        {
            // Destroys the Requirements row and any secondary rows built for it, then forgets the
            // challenge so the next SetRequirementsMenu builds afresh.
            if (_currentRequirementsButton != null)
            {
                Destroy(_currentRequirementsButton.buttonScript.gameObject);
                if (_currentRequirementsButton.secondaryMenuButtons != null)
                {
                    foreach (SecondaryButtonContainer secondaryObject in _currentRequirementsButton.secondaryMenuButtons)
                    {
                        Destroy(secondaryObject.button.gameObject);
                    }
                }
                _currentRequirementsButton = null;
            }
            _currentChallenge = null;
        }

        // Creates the requirements menu
        void SetRequirementsMenu()
        {
            // No challenge, or the menu turned off for this panel, leaves no Requirements row.
            if (ChallengeManager.Instance.CurrentChallenge == null || hideRequirementsMenu)
            {
                ClearRequirementsMenu();
                return;
            }
            // Rebuilds only when the challenge object changes, so repeated Show calls keep the
            // same row and its already built secondary list.
            if(ChallengeManager.Instance.CurrentChallenge != _currentChallenge)
            {
                ClearRequirementsMenu();
                _currentChallenge = ChallengeManager.Instance.CurrentChallenge;
                // A challenge with zero requirements gets no row, but stays remembered, so nothing
                // is retried until the challenge changes.
                if (_currentChallenge.Requirements.Length > 0)
                {
                    _currentRequirementsButton = new MainButtonContainer();
                    _currentRequirementsButton.isChallengeItem = true;

                    RectTransform mainItem = Instantiate(primaryItemTemplate);
                    mainItem.SetParent(primaryContentContainer);
                    mainItem.localScale = Vector3.one;
                    mainItem.gameObject.SetActive(true);
                    mainItem.name = "Item Requirements";
                    // Moves the row above every filter-group row.
                    mainItem.SetAsFirstSibling();

                    _currentRequirementsButton.buttonScript = mainItem.GetComponent<FilterPanelButton>();
                    // The lambda reads the field when clicked; since the row is destroyed whenever
                    // the field is cleared, the two stay in step.
                    mainItem.GetComponent<Button>().onClick.AddListener(()=> ShowSecondaryMenu(_currentRequirementsButton));
                    _currentRequirementsButton.buttonScript.mainText.text = "Requirements";
                }
            }
        }

        //create a new dropdown menu with the child filters of a filter
        private void ShowSecondaryMenu(MainButtonContainer data)
        {
            // Hides the rows of the previously opened primary row before showing this one's.
            if(_activeMenuButton != null)
            {
                foreach(SecondaryButtonContainer secondaryObject in _activeMenuButton.secondaryMenuButtons)
                {
                    // Rows of a cleared Requirements menu may already be destroyed; Unity's
                    // overloaded null checks skip those.
                    if (secondaryObject.button != null && secondaryObject.button.gameObject)
                    {
                        secondaryObject.button.gameObject.SetActive(false);
                    }
                }
                _activeMenuButton = null;
            }

            // Builds this row's secondary list on first open only.
            InitSecondaryMenuIfNeeded(data);

            //set the right text of the buttons depending on whether or not they are in the search bar yet.
            foreach (SecondaryButtonContainer secondaryObject in data.secondaryMenuButtons)
            {
                // Activates each row; only requirement rows get their check label and colour
                // refreshed here.
                DisplayMenuButton(secondaryObject, data.isChallengeItem);
            }

            _activeMenuButton = data;
            secondaryDropdown.gameObject.SetActive(true);

            MovementEffects.Timing.CallDelayed(0f, () => secondaryDropdown.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f);

            _showingSecondary = true;
        }

        /// <summary>
        /// For requirement rows, a rule that already passes against the room data shows grey text
        /// with its check label, and a failing rule shows black text without it.
        /// </summary>
        private void DisplayMenuButton(SecondaryButtonContainer buttonData, bool isChallengeItem)
        {
            buttonData.button.gameObject.SetActive(true);
            if (isChallengeItem)
            {
                if (RuleEvaluation.Check(ChallengeManager.Instance.RoomData, buttonData.rule, false))
                {
                    buttonData.buttonScript.mainText.color = Color.grey;
                    SafeSet.SafeSetActive(buttonData.buttonScript.rightText, true);
                }
                else
                {
                    buttonData.buttonScript.mainText.color = Color.black;
                    SafeSet.SafeSetActive(buttonData.buttonScript.rightText, false);
                }
            }
        }

        /// <summary>
        /// An empty list counts as built, so a group with no listed values is not rebuilt on each
        /// open.
        /// </summary>
        private void InitSecondaryMenuIfNeeded(MainButtonContainer data)
        {
            //populate the submenu if it has not already
            if (data.secondaryMenuButtons == null)
            {
                if (data.isChallengeItem)
                {
                    InitRequirementsSecondaryMenu(data);
                }
                else
                {
                    InitNormalSecondaryMenu(data);
                }
            }
        }

        /// <summary>
        /// Builds one secondary row per listed value of the group, sorted by name with the
        /// culture-aware string.CompareTo; values with showInList false are skipped.
        /// </summary>
        private void InitNormalSecondaryMenu(MainButtonContainer mainButtonData)
        {
            mainButtonData.secondaryMenuButtons = new List<SecondaryButtonContainer>();
            List<FilterValue> secondaryMenuItems = ItemManager.GetAllValidSearchTerms(mainButtonData.filterGroup);
            secondaryMenuItems.Sort((a, b) => a.name.CompareTo(b.name));

            foreach (FilterValue filterValue in secondaryMenuItems)
            {
                if (!filterValue.showInList) continue;
                SecondaryButtonContainer myData;
                long mask;
                // Mask groups use the value's inclusiveMask as the filter mask, other groups its
                // id. Each value must match its group's kind, or the as-cast yields null and the
                // member access throws.
                if (mainButtonData.filterGroup is FilterGroupMask)
                {
                    mask = (filterValue as FilterValueMask).inclusiveMask;
                }
                else
                {
                    mask = (filterValue as FilterValueID).id;
                }
                // One seed per row, never inverted, shown under the value's own name.
                myData = new SecondaryButtonContainer
                {
                    seedData = new List<SearchBar.FilterDataSeed> { new SearchBar.FilterDataSeed { FilterGroup = mainButtonData.filterGroup, FilterMask = mask, Display = filterValue.name, IsInverted = false } },
                    isChallengeItem = false

                };

                // Rows are created inactive here and activated by DisplayMenuButton when the list
                // is shown.
                myData.button = Instantiate(secondaryItemTemplate);
                myData.button.SetParent(secondaryContentContainer);
                myData.button.localScale = Vector3.one;
                //create each item from the template and add them to the content container. Add the data to a list so we can access these later.
                myData.button.name = "Item " + filterValue.name;

                myData.buttonScript = myData.button.GetComponent<FilterPanelButton>();

                // Lets SearchItemSelected return selection to the primary row after a pick.
                myData.buttonScript.parentButton = mainButtonData.buttonScript.GetComponent<Button>();
                // myData is declared inside the loop, so each listener captures its own row.
                myData.button.GetComponent<Button>().onClick.AddListener(() => SearchItemSelected(myData));
                //populate the window text and set up on click methods.

                myData.buttonScript.mainText.text = filterValue.name;
                mainButtonData.secondaryMenuButtons.Add(myData);
            }
        }

        /// <summary>
        /// One row per requirement ID. IDs index ruleList one-based: ID 1 reads ruleList[0], and an
        /// ID of 0 or above the list length falls out of range.
        /// </summary>
        private void InitRequirementsSecondaryMenu(MainButtonContainer mainButtonData)
        {
            mainButtonData.secondaryMenuButtons = new List<SecondaryButtonContainer>();
            foreach (int ruleID in _currentChallenge.Requirements)
            {
                RuleData rule = ChallengeManager.Instance.ruleList[ruleID-1];
                SecondaryButtonContainer data = new SecondaryButtonContainer();
                data.button = Instantiate(secondaryItemTemplate);
                data.button.SetParent(secondaryContentContainer);
                data.button.localScale = Vector3.one;
                data.button.name = "Item " + rule.filter_text;
                data.seedData = new List<SearchBar.FilterDataSeed>();
                data.isChallengeItem = true;
                data.rule = rule;

                data.buttonScript = data.button.GetComponent<FilterPanelButton>();
                data.buttonScript.parentButton = mainButtonData.buttonScript.GetComponent<Button>();
                // Requirement rows raise the challenge manager's event on click instead of calling
                // SearchItemSelected.
                data.button.GetComponent<Button>().onClick.AddListener(() => ChallengeManager.RaiseOnRequirementButtonPressed(rule));
                data.buttonScript.mainText.text = rule.filter_text;
                mainButtonData.secondaryMenuButtons.Add(data);

                // One seed per rule parameter. The display falls back to the parameter's
                // FilterText when no filter matches its value, and inverting rules get a "Not "
                // prefix, so a parameter shown as Red becomes "Not Red".
                foreach (RuleParameter parameter in rule.Parameters)
                {
                    FilterGroup group = RuleData.ConvertToFilterGroup(parameter.Evaluator);
                    FilterValue filter = ItemManager.GetFilterForKey(group, parameter.Value);

                    SearchBar.FilterDataSeed seedData = new SearchBar.FilterDataSeed
                    {
                        FilterGroup = group,
                        FilterMask = parameter.Value,
                        Display = (filter == null) ? parameter.FilterText : filter.name,
                        IsInverted = RuleData.ShouldFilterBeInverted(rule)
                    };

                    if (seedData.IsInverted)
                    {
                        seedData.Display = "Not " + seedData.Display;
                    }

                    data.seedData.Add(seedData);
                }

            }
        }

        /// <summary>
        /// Returns false when no group row matches the button's group, for example a group hidden
        /// with showInFilterList false; Init runs first so the rows exist.
        /// </summary>
        public bool SetFilterMenuAsChecked(FilterButton button)
        {
            if (!_initialized)
            {
                Init();
            }

            // Matches only filter-group rows, since the Requirements row is not in
            // _buttonContainers.
            MainButtonContainer menu = _buttonContainers.FirstOrDefault(mbc => mbc.filterGroup == button.mySeed.FilterGroup);
            if(menu == null)
            {
                return false;
            }
            return SetFilterMenuAsChecked(menu, button);
        }

        /// <summary>
        /// Builds the group's secondary rows if needed, then shows the check label on every row
        /// whose seed matches the button's group and mask, and returns whether any matched.
        /// </summary>
        private bool SetFilterMenuAsChecked(MainButtonContainer mainContainer, FilterButton filterButton)
        {
            InitSecondaryMenuIfNeeded(mainContainer);
            bool show = false;
            foreach (SecondaryButtonContainer secondaryObject in mainContainer.secondaryMenuButtons)
            {
                foreach (SearchBar.FilterDataSeed seed in secondaryObject.seedData)
                {
                    if (seed.FilterGroup == mainContainer.filterGroup && seed.FilterMask == filterButton.mySeed.FilterMask)
                    {
                        GameObject checkText = secondaryObject.buttonScript.rightText.gameObject;
                        checkText.SetActive(true);
                        // Clicking the search-bar button later hides this check label.
                        filterButton.button.onClick.AddListener(() => { SafeSet.SafeSetActive(checkText, false); });
                        // The seed is an object shared with the row, so storing the button here
                        // lets SearchItemSelected remove this term when the row is clicked again.
                        seed.ButtonController = filterButton;
                        show = true;
                    }
                }
            }
            return show;
        }

        //hide the child filter menu
        private void HideSecondaryMenu()
        {
            // Leaves _activeMenuButton set; its rows are hidden on the next ShowSecondaryMenu.
            secondaryDropdown.gameObject.SetActive(false);
            _showingSecondary = false;
        }

        //add filter text to the filter bar and set the check on the categories menu to be active.

        private void SearchItemSelected(SecondaryButtonContainer myFilter)
        {
            //  undo only
            UndoService.FilterEvent undoEvent = new UndoService.FilterEvent();
            // The starting seed list is taken before any change, and the matching end list after
            // all changes, only when the search bar registers undo events.
            if (searchBar.registerEventsWithUndo)
            {
                undoEvent.FiltersStart = searchBar.GetSeedList();
            }

            // Counts every press, whether it adds or removes terms.
            ChallengeManager.Instance.filterPressCount++;
            // A visible check label marks the row as selected, so this press deselects it and
            // removes its terms.
            if (myFilter.buttonScript.rightText.gameObject.activeSelf)
            {
                myFilter.buttonScript.rightText.gameObject.SetActive(false);

                foreach (SearchBar.FilterDataSeed seed in myFilter.seedData)
                {
                    // Only seeds whose ButtonController tests true are removed; a seed never added
                    // has none.
                    if (seed.ButtonController)
                    {
                        searchBar.RemoveSearchTerm(seed.ButtonController);
                    }
                }
            }
            else
            {
                myFilter.buttonScript.rightText.gameObject.SetActive(true);
                foreach (SearchBar.FilterDataSeed seed in myFilter.seedData)
                {
                    // Category seeds add no search term. They clear the category and, when no
                    // spawner is selected or the selected one has another category or fails its
                    // rules, select a free spawner of the chosen category that passes its rules.
                    if (seed.FilterGroup == MaskData.Categories)
                    {
                        searchBar.ClearCategory();
                        if (ChallengeManager.Instance.CurrentSpawner == null 
                            || !ItemManager.CompareCategory(ChallengeManager.Instance.CurrentSpawner.category, seed.FilterMask)
                            || !ChallengeManager.Instance.CurrentSpawner.IsValidForRules())
                        {
                            ChallengeManager.Instance.SelectSpawner(RoomUtilities.FindFreeSpawner(ChallengeManager.Instance.RoomData, (spawner) => ItemManager.CompareCategory(spawner.category, seed.FilterMask) && spawner.IsValidForRules()), true, true, false);
                        }
                    }
                    else
                    {
                        // The returned search-bar button is kept on the seed for later removal,
                        // and clicking it hides this row's check label.
                        seed.ButtonController = searchBar.AddSearchTerm(seed.FilterGroup, seed.FilterMask, seed.IsInverted, seed.Display);

                        GameObject textObject = myFilter.buttonScript.rightText.gameObject;
                        seed.ButtonController.button.onClick.AddListener(() => { SafeSet.SafeSetActive(textObject, false); });
                        // For requirement rows this also ticks the matching row in the group's own
                        // menu.
                        if (myFilter.isChallengeItem)
                        {
                            SetFilterMenuAsChecked(seed.ButtonController);
                        }
                    }
                }
            }
            // Returns selection to the primary row that opened this list.
            myFilter.buttonScript.parentButton.Select();

            if (searchBar.registerEventsWithUndo)
            {
                undoEvent.FiltersEnd = searchBar.GetSeedList();
                ChallengeManager.Instance.undoService.RegisterEvent(undoEvent);
            }
        }

        /// <summary>
        /// Hides check labels on every built filter-group row; unbuilt lists are skipped and
        /// requirement rows are left alone.
        /// </summary>
        public void ClearCheckmarks()
        {
            foreach (MainButtonContainer mbc in _buttonContainers)
            {
                if (mbc.secondaryMenuButtons != null)
                {
                    foreach (SecondaryButtonContainer secondaryObject in mbc.secondaryMenuButtons)
                    {
                        if (secondaryObject.buttonScript.rightText != null && secondaryObject.buttonScript.rightText.gameObject != null && !secondaryObject.isChallengeItem)
                        {
                            secondaryObject.buttonScript.rightText.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }
}
