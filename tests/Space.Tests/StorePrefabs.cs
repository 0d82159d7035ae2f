using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>
    /// The store's popups and buttons as the engine builds them from their prefabs: the serialized
    /// fields the prefabs set. No Animator, so popups open and close at once.
    /// </summary>
    public static class StorePrefabs
    {
        public static void Register()
        {
            EngineLoop.AddAsset("UI/Prefabs/Popups/GenericPopup", CorePrefabs.GenericPopup);
            EngineLoop.AddAsset("UI/Prefabs/Popups/OOCPopup", OOCPopup);
            EngineLoop.AddAsset("UI/Prefabs/Popups/StorePopup", StorePopup);
            EngineLoop.AddAsset("UI/Prefabs/Instances/StoreButton", () => StoreButton<StoreButton>("StoreButton").gameObject);
            EngineLoop.AddAsset("UI/Prefabs/Instances/RewardButton", RewardButton);
            EngineLoop.AddAsset("UI/Prefabs/Toasters/TapjoyToaster", TapjoyToaster);
        }

        static T Add<T>(Component parent, string name) where T : Component
        {
            return CorePrefabs.Child<T>(parent.gameObject, name);
        }

        static GameObject Child(Component parent, string name)
        {
            return Add<RectTransform>(parent, name).gameObject;
        }

        static T Root<T>(string name) where T : Component
        {
            return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
        }

        static Button Button(Component parent, string name)
        {
            var button = Add<Button>(parent, name);
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            return button;
        }

        static CanvasGroupFade Spinner(Component parent)
        {
            var spinner = Child(parent, "Spinner");
            spinner.AddComponent<CanvasGroup>();
            return spinner.AddComponent<CanvasGroupFade>();
        }

        static ImageLoader Image(Component parent)
        {
            var loader = Add<ImageLoader>(parent, "Image");
            loader.image = loader.gameObject.AddComponent<RawImage>();
            return loader;
        }

        public static GameObject OOCPopup()
        {
            var popup = Root<OOCPopup>("OOCPopup");
            popup.header = Add<Text>(popup, "Header");
            popup.buyMoreLabel = Add<Text>(popup, "BuyMore");
            popup.missingLabel = Add<Text>(popup, "Missing");
            popup.remainingLabel = Add<Text>(popup, "Remaining");
            popup.missingAmountLabel = Add<Text>(popup, "MissingAmount");
            popup.remainingAmountLabel = Add<Text>(popup, "RemainingAmount");
            popup.footnoteLabel = Child(popup, "Footnote");
            popup.currencyImage = Image(popup);
            popup.storeItemPrefab = StoreButton<StoreButton>("StoreButton").gameObject;
            popup.buyButton = Button(popup, "Buy");
            popup.toVotingButton = Button(popup, "ToVoting");
            popup.conversionGroup = Add<RectTransform>(popup, "Conversion");
            popup.IAPGroup = Add<RectTransform>(popup, "IAP");
            popup.itemGrid = Add<RectTransform>(popup.IAPGroup, "Grid");
            popup.endBlock = Child(popup.itemGrid, "End");
            popup.conversionSpinner = Spinner(popup.conversionGroup);
            return popup.gameObject;
        }

        static T StoreButton<T>(string name) where T : StoreButton
        {
            var button = Root<T>(name);
            button.titleLabel = Add<Text>(button, "Title");
            button.bonusLabel = Add<Text>(button, "Bonus");
            button.priceLabel = Add<Text>(button, "Price");
            button.bannerLabel = Add<Text>(button, "Banner");
            button.valueLabel = Add<Text>(button, "Value");
            button.discountedItemPriceLabel = Add<Text>(button, "DiscountedPrice");
            button.rewardLabels = new List<Text> { Add<Text>(button, "Reward0"), Add<Text>(button, "Reward1") };
            button.bannerBG = Add<Image>(button, "BannerBG");
            button.bannerGroup = Child(button, "BannerGroup");
            button.discountGroup = Child(button, "DiscountGroup");
            button.image = Image(button);
            button.spinner = Spinner(button);
            return button;
        }

        public static GameObject RewardButton()
        {
            var button = StoreButton<RewardButton>("RewardButton");
            button.rewardButton = Button(button, "Reward");
            button.notAvailableOverlay = Add<Image>(button, "Overlay");
            button.notAvailableText = Add<Text>(button, "OverlayText");
            button.overlayButton = Button(button, "OverlayButton");
            return button.gameObject;
        }

        public static GameObject StorePopup()
        {
            var popup = Root<StorePopup>("StorePopup");
            popup.header = Add<Text>(popup, "Header");
            popup.scrollRect = Add<ScrollRect>(popup, "Scroll");
            popup.verticalLayout = Add<RectTransform>(popup.scrollRect, "Content");
            popup.scrollRect.content = popup.verticalLayout;
            popup.scrollRect.viewport = (RectTransform)popup.scrollRect.transform;
            popup.bundleGrid = Add<RectTransform>(popup.verticalLayout, "Bundles");
            popup.diamondGrid = Add<RectTransform>(popup.verticalLayout, "Diamonds");
            popup.cashGrid = Add<RectTransform>(popup.verticalLayout, "Cash");
            popup.keyGrid = Add<RectTransform>(popup.verticalLayout, "Keys");
            popup.rewardGrid = Add<RectTransform>(popup.verticalLayout, "Free");
            popup.headers = new List<RectTransform> { popup.diamondGrid, popup.cashGrid, popup.keyGrid, popup.rewardGrid };
            popup.scrollTracking = Add<ScrollTracking>(popup, "Tracking");
            popup.scrollTracking.scrollRect = popup.scrollRect;
            popup.scrollTracking.verticalLayout = popup.verticalLayout;
            popup.scrollTracking.headers = popup.headers;
            return popup.gameObject;
        }

        public static GameObject TapjoyToaster()
        {
            var toaster = Root<TapjoyToaster>("TapjoyToaster");
            toaster.imageLoader = Image(toaster);
            toaster.text = Add<Text>(toaster, "Text");
            return toaster.gameObject;
        }
    }
}
