using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// The furniture search: a row of FilterButton terms, each narrowing the results of the one
    /// before it, starting from sourceList or, when that is null, every available item. At most one
    /// term is the category term; it comes first and survives ClearAllButCategory. A change to the
    /// terms raises OnChanged once, on the next Update, unless RaiseOnChanged is called first.
    /// </summary>
    public class SearchBar : MonoBehaviour
    {
        /// <summary>
        /// One term as data, so a set of terms can be saved and added again later.
        /// </summary>
        public class FilterDataSeed
        {
            public FilterGroup FilterGroup;
            public long FilterMask;
            public bool IsInverted;
            public string Display;
            public FilterButton ButtonController;
        }

        public event Action OnChanged;

        public FilterButton termPrefab;
        public RectTransform termContainer;
        public GameObject placeholderLabel;
        public FilterPanel dropdown;

        public Vector3 currentBoundingBox;
        public bool isNUF;
        public bool registerEventsWithUndo;

        private List<FilterButton> terms = new List<FilterButton>();
        private FilterButton mCategory;
        private List<FurnitureData> mSourceList;
        private bool mChanged;

        public List<FurnitureData> sourceList
        {
            set
            {
                mSourceList = value;
                Relink();
            }
        }

        /// <summary>
        /// A new list each time, so callers may sort it.
        /// </summary>
        public List<FurnitureData> filteredDataList
        {
            get
            {
                if (terms.Count == 0)
                {
                    return new List<FurnitureData>(mSourceList ?? ItemManager.availableItems);
                }
                return new List<FurnitureData>(terms[terms.Count - 1].resultList);
            }
        }

        public int numberOfSearchTerms
        {
            get { return terms.Count; }
        }

        void Update()
        {
            if (mChanged)
            {
                RaiseOnChanged();
            }
        }

        public void RaiseOnChanged()
        {
            mChanged = false;
            if (OnChanged != null)
            {
                OnChanged();
            }
        }

        /// <summary>
        /// Adds a term; a new category term needs the old one cleared first. Pressing a term's
        /// button removes it, except for a category term that is not removable.
        /// </summary>
        public FilterButton AddSearchTerm(FilterGroup group, long value, bool invert, string display, bool isCategory = false, bool removable = false)
        {
            FilterDataSeed seed = new FilterDataSeed { FilterGroup = group, FilterMask = value, IsInverted = invert, Display = display };
            return AddTerm(seed, isCategory, !isCategory || removable);
        }

        public void RemoveSearchTerm(FilterButton button)
        {
            terms.Remove(button);
            if (button == mCategory)
            {
                mCategory = null;
            }
            Destroy(button.gameObject);
            Relink();
            mChanged = true;
        }

        public void AttachButtonToFilterMenu(FilterButton button)
        {
            dropdown.SetFilterMenuAsChecked(button);
        }

        /// <summary>
        /// Sets the alpha of every term but the category. With disable those terms stop filtering
        /// until they are enabled again.
        /// </summary>
        public void SetNonCategoryFilterButtonsAlpha(float alpha, bool disable = false)
        {
            foreach (FilterButton term in terms)
            {
                if (term == mCategory)
                {
                    continue;
                }
                term.disabled = disable;
                foreach (Graphic graphic in term.GetComponentsInChildren<Graphic>())
                {
                    Color color = graphic.color;
                    color.a = alpha;
                    graphic.color = color;
                }
            }
            Relink();
        }

        public void Clear()
        {
            ClearCategory();
            ClearAllButCategory();
        }

        public void ClearCategory()
        {
            RemoveTerms(term => term == mCategory);
        }

        /// <summary>
        /// Removes every term but the category and the dropdown's checkmarks. With raiseNow,
        /// OnChanged is raised at once.
        /// </summary>
        public void ClearAllButCategory(bool raiseNow = false)
        {
            RemoveTerms(term => term != mCategory);
            if (dropdown != null)
            {
                dropdown.ClearCheckmarks();
            }
            if (raiseNow)
            {
                RaiseOnChanged();
            }
        }

        /// <summary>
        /// The terms but the category, as seeds for RestoreSeedList.
        /// </summary>
        public List<FilterDataSeed> GetSeedList()
        {
            return terms.Where(term => term != mCategory).Select(term => term.mySeed).ToList();
        }

        /// <summary>
        /// Replaces the terms but the category with the seeds' terms, and passes each new button
        /// to onButtonAdded.
        /// </summary>
        public void RestoreSeedList(List<FilterDataSeed> seeds, Action<FilterButton> onButtonAdded)
        {
            RemoveTerms(term => term != mCategory);
            foreach (FilterDataSeed seed in seeds)
            {
                onButtonAdded(AddTerm(seed, false, true));
            }
        }

        private FilterButton AddTerm(FilterDataSeed seed, bool isCategory, bool removable)
        {
            FilterButton button = termContainer.AddChild(termPrefab.gameObject).GetComponent<FilterButton>();
            seed.ButtonController = button;
            button.mySeed = seed;
            button.AddConstraint(seed);

            if (removable)
            {
                button.button.onClick.AddListener(() => OnTermPressed(button));
            }
            else
            {
                button.SetEndSymbol(string.Empty);
            }

            if (isCategory)
            {
                mCategory = button;
                terms.Insert(0, button);
                button.transform.SetAsFirstSibling();
            }
            else
            {
                terms.Add(button);
            }

            Relink();
            mChanged = true;
            return button;
        }

        private void OnTermPressed(FilterButton button)
        {
            UndoService.FilterEvent undoEvent = new UndoService.FilterEvent { FiltersStart = GetSeedList() };
            RemoveSearchTerm(button);
            if (registerEventsWithUndo)
            {
                undoEvent.FiltersEnd = GetSeedList();
                ChallengeManager.Instance.undoService.RegisterEvent(undoEvent);
            }
        }

        private void RemoveTerms(Predicate<FilterButton> match)
        {
            foreach (FilterButton term in terms.FindAll(match))
            {
                RemoveSearchTerm(term);
            }
        }

        /// <summary>
        /// Chains the terms in order and marks every result stale, since a term does not notice a
        /// change before it.
        /// </summary>
        private void Relink()
        {
            for (int i = 0; i < terms.Count; i++)
            {
                terms[i].sourceList = mSourceList;
                terms[i].previousTerm = i > 0 ? terms[i - 1] : null;
            }
        }
    }
}
