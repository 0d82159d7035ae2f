using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace com.dalvalin.space
{
    /// <summary>
    /// Store results screen. SetData must be given a BrandData or an ItemCategory before open();
    /// any other data leaves the search bar empty.
    /// </summary>
    public class ShoppingGridScreen : UIScreen 
    {
        public GameObject filterView; //Container for the liset of search term buttons.
        public UIGrid filteredGrid; //Grid of items filtered by the current set of search terms.
        public UnityEngine.UI.Text filterEmptyText; //Text that shows up when the filter returns no results.
        public SearchBar searchBar;
        public List<FilterValue> allCategoryTerms; //The list of available category terms.
        
        private object mData;
        private bool _backPressed;
        private FilterButton origionalBrandButton;
        
        //Draws the screen with the searched based on the Data passed. Currently searches by Brand ID.
        public override void open() 
        {
            base.open();
            _backPressed = false;

            searchBar.Clear();
            if(mData is BrandData)
            {
                var brand = mData as BrandData;
                // The brand button is kept so that ClearAddedFilters can attach the same button to
                // the filter menu again.
                origionalBrandButton = searchBar.AddSearchTerm(MaskData.Brands, brand.id, false, brand.name, true, true);
                searchBar.AttachButtonToFilterMenu(origionalBrandButton);
            }
            else if(mData is ItemCategory)
            {
                var cat = mData as ItemCategory;
                // Categories that share an icon are merged into one term by OR-ing their masks.
                // For example, 0b0100 | 0b1000 = 0b1100, so items in either category match.
                long total = 0;
                foreach(var t in allCategoryTerms)
                {
                    if((t as ItemCategory).iconName == cat.iconName)
                    {
                        total |= (t as FilterValueMask).mask;
                    }
                }
                searchBar.AddSearchTerm(MaskData.Categories, total, false, cat.name, true, true);
            }
            
        }
        
        public override void close()
        {
            base.close();
        }
        
        void Awake()
        {
            searchBar.OnChanged += RefreshItemScroll;
            
            // Only categories that match at least one item and are flagged showInList are offered.
            allCategoryTerms = ItemManager.GetAllValidSearchTerms(MaskData.Categories)
                .Where(cat => (ItemManager.GetMatchingValueCount(MaskData.Categories, (cat as FilterValueMask).mask) > 0) 
                       && cat.showInList).ToList();
        }
        
        void OnDestroy()
        {
            searchBar.OnChanged -= RefreshItemScroll;
        }
        
        public void ClearAddedFilters()
        {
            searchBar.ClearAllButCategory();
            

            // Attaches the brand button kept by open() to the filter menu again after the other
            // filters are cleared.
            if(mData is BrandData && origionalBrandButton != null)
            {
                searchBar.AttachButtonToFilterMenu(origionalBrandButton);
            }
        }
        
        public override void SetData(object o)
        {
            mData = o;
        }
        
        //Grabs a list of items that match the current set of SearchTerms and displays them to the player.
        public void RefreshItemScroll()
        {
            //If no filters are on, leave the screen.
            if(!_backPressed && searchBar.numberOfSearchTerms <= 0)
            {
                // Set before navigating so that OnChanged events raised while leaving don't press
                // back a second time. open() resets it.
                _backPressed = true;
                ScreenManager.Instance.OnBackPressed();
                return;
            }
            var displayedItems = searchBar.filteredDataList;
            
            //Refresh the list with the new items.
            filteredGrid.Clear();
            if(displayedItems.Count > 0)
            {
                filterEmptyText.gameObject.SetActive(false);
                // Sorts the list returned by filteredDataList in place.
                displayedItems.Sort(StoreSort);
                filteredGrid.AddList(displayedItems);
                filteredGrid.Refresh();
                //If there were 1 or more items to show, make sure the filter buttons are fully opaque.
                searchBar.SetNonCategoryFilterButtonsAlpha(1); 
            }
            else
            {
                //If there were 0 items to show, make the non-category filter buttons 60% opaque.
                filterEmptyText.gameObject.SetActive(true);
                searchBar.SetNonCategoryFilterButtonsAlpha(.6f);
            }
        }
        
        //Comparison operator for sorting store items. 
        int StoreSort(FurnitureData a, FurnitureData b)
        {
            // Lower requiredLevel comes first, then newer storeStartDate, then lower id. The id
            // tie-break gives equal items a fixed order.
            if(a.requiredLevel != b.requiredLevel)
                return a.requiredLevel - b.requiredLevel;
            else if(a.storeStartDate == b.storeStartDate)
                return a.id - b.id;
            else
                return b.storeStartDate.CompareTo(a.storeStartDate);
        }
    }    
}
