using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace com.dalvalin.space
{
    /// <summary>
    /// Store landing screen. It lists today's new arrivals, categories with one entry per icon, and
    /// brands.
    /// </summary>
    public class ShoppingScreen : UIScreen
    {
        /// <summary>
        /// -25200 seconds is -7 hours, so day numbers roll over at midnight UTC-7.
        /// </summary>
        private const long GMTToPDTOffset = -25200L; // to make sure that days get rolled over in PDT time
        public GameObject tabsView;
        public UIScroll arrivalsGrid;
        public UIGrid brandsGrid;
        public UIGrid categoryGrid;

        public TabController tapController = null;
        public override void open()
        {
            if(tapController != null)
                tapController.Set(0);
            Initialize();
        }

        private void Initialize()
        {
            //Sort the furniture by new-est arrival first
            var items = ItemManager.availableItems;
            // Sorts availableItems in place, newest first. The arrivals loop depends on this order
            // to stop at the first older item.
            items.Sort(StoreSort);
            
            //Filter the sorted array to get the X number of new arrivals for the date.
            const int newArrivalDateRange = 1;
            var day = 0;
            // Whole days since the epoch, shifted by the offset. For example, 10:00 UTC on day 3:
            // (259200 + 36000 - 25200) / 86400 = 3.125, which truncates to 3.
            var currentDay = (int)((CSTime.Now + GMTToPDTOffset) / GameConstants.TimeInSeconds.DAY);
            
            arrivalsGrid.Clear(true);
            foreach (var item in items) 
            {
                var itemDay = (int)((item.storeStartTime + GMTToPDTOffset) / GameConstants.TimeInSeconds.DAY);
                
                if(item.storeStartTime > CSTime.Now) //skip future items
                {
                    continue;
                }
                // With a range of 1, the first item from an earlier day ends the loop. Every item
                // after it is older because of the sort.
                if(itemDay <= currentDay - newArrivalDateRange)
                {
                    break;
                }

                // Adds a date header before the first item of each new day.
                if(day != itemDay) 
                {
                    day = itemDay;
                    arrivalsGrid.AddHeader(CSTime.ToDateTime(item.storeStartTime + GMTToPDTOffset).ToString("MMMM dd, yyyy").ToUpper());
                }
                arrivalsGrid.AddLayout(item);                
            }

            HashSet<string> seenIcons = new HashSet<string>(); // For categories: don't add a category with a duplicate icon to the screen. (The categories with duplicate icons have non-overlapping filter bits.)
            //Get the aggregate list of categories, refresh the category list in the scene
            var categories = ItemManager.GetAllValidSearchTerms(MaskData.Categories)
                .Where(cat => 
                       (ItemManager.GetMatchingValueCount(MaskData.Categories, (cat as FilterValueMask).mask) > 0) 
                       && cat.showInList)
                .Where(cat => 
                { 
                    // The first category seen for each icon is kept. The set is filled during
                    // enumeration, so the query must run only once, which ToList ensures.
                    if(seenIcons.Contains((cat as ItemCategory).iconName)) 
                        return false; 
                    
                    seenIcons.Add((cat as ItemCategory).iconName); 
                    return true; 
                }).ToList();
            
            categories.Sort((a,b) => a.name.CompareTo(b.name));
            categoryGrid.Clear();
            categoryGrid.AddList(categories);
            
            //Get the aggregate list of brands, refresh the brands list in the scene
            var brands = ItemManager.GetAllValidSearchTerms(MaskData.Brands).Where(brand => brand.showInList).ToList();

            brands.Sort((a,b) => a.name.CompareTo(b.name));
            brandsGrid.Clear();
            brandsGrid.AddList(brands);
        }
        
        void Awake()
        {
            arrivalsGrid.OnRowPressed += OnNewArrivalPressed;
            brandsGrid.OnRowPressed += OnBrandFilterPressed;
            categoryGrid.OnRowPressed += OnCategoryFilterPressed;
        }
        
        void OnDestroy()
        {
            arrivalsGrid.OnRowPressed -= OnNewArrivalPressed;
            brandsGrid.OnRowPressed -= OnBrandFilterPressed;
            categoryGrid.OnRowPressed -= OnCategoryFilterPressed;
        }
        
        public void OnNewArrivalPressed(UIRowBase row)
        {
        }

        public void OnBrandFilterPressed(UIRowBase row)
        {
            ScreenManager.Instance.Transition("ShoppingGridScreen", row.Data);
        }
        
        public void OnCategoryFilterPressed(UIRowBase row)
        {
            ScreenManager.Instance.Transition("ShoppingGridScreen", row.Data);
        }
        
        public void RefreshItemScroll()
        {
        }

        /// <summary>
        /// Newer storeStartDate comes first. Equal dates fall back to ascending id.
        /// </summary>
        int StoreSort(FurnitureData a, FurnitureData b)
        {
            if(a.storeStartDate == b.storeStartDate)
                return a.id - b.id;
            else
                return b.storeStartDate.CompareTo(a.storeStartDate);
        }
    }
}
