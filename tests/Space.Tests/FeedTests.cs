using System.IO;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Space.Tests
{
    public class FeedTests
    {
        /// <summary>Boots and loads to GAME with the feed's prefabs, so the game's own transition opens the feed.</summary>
        static ChallengeFeedScreen OpenFeed(GameHost host)
        {
            EngineLoop.AddAsset("UI/Prefabs/Canvas", FeedCanvas);
            EngineLoop.AddAsset("UI/Prefabs/Screens/ChallengeFeedScreen", FeedScreen);
            host.LoadToGame();
            return Assert.IsType<ChallengeFeedScreen>(ScreenManager.Instance.OpenScreen);
        }

        [Fact]
        public void TheFeedSortsTheChallengesIntoLiveVotingAndResults()
        {
            using (var host = new GameHost())
            {
                var feed = OpenFeed(host);

                var scroll = feed.challengeScroll;
                var cells = Enumerable.Range(0, scroll.Count).Select(i => scroll[i]).ToList();
                Assert.Equal(new[] { 0, 3, 5 }, cells.Where(c => c.isHeader).Select(c => c.index));
                Assert.Equal(new[] { 1, 2, 4, 6 }, new[] { 204, 203, 202, 201 }.Select(id => scroll.FindCell(ChallengeManager.Instance.GetChallengeByID(id)).index));
                Assert.Equal(204, ((ChallengeData)RowAt(scroll, 1).Data).Id);
            }
        }

        [Fact]
        public void AFeedRowShowsTheImageTheServerServes()
        {
            using (var host = new GameHost())
            {
                var feed = OpenFeed(host);
                var loader = ((ChallengeLayout)RowAt(feed.challengeScroll, 1)).challengeImage;

                host.RunUntil(() => loader.image.texture != null, "the feed image");

                Assert.Equal(8, loader.image.texture.width);
                Assert.False(loader.spinner.activeSelf);
                Assert.False(loader.failedLoadPopup.gameObject.activeSelf);
                Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, loader.textureWrapper.key)));
            }
        }

        static UIRowBase RowAt(UIScroll scroll, int index)
        {
            return (UIRowBase)Assert.Single(scroll[index].instances);
        }

        // ---- Prefabs ------------------------------------------------------------------------

        static GameObject FeedCanvas()
        {
            var canvas = GameHost.CanvasPrefab();
            var footer = new GameObject("Footer", typeof(RectTransform)).AddComponent<Footer>();
            var button = CorePrefabs.Child<FooterButton>(footer.gameObject, "FeedButton");
            button.footerController = footer;
            button.activeImage = CorePrefabs.Child<Text>(button.gameObject, "Active").gameObject;
            button.inactiveImage = CorePrefabs.Child<Text>(button.gameObject, "Inactive").gameObject;
            footer.buttons = new[] { button };
            footer.screenNames = new[] { ScreenManager.HOME_SCREEN_NAME };
            canvas.GetComponent<CanvasLayers>().overlayList.list.Add(footer.gameObject);
            return canvas;
        }

        static GameObject FeedScreen()
        {
            var root = new GameObject("ChallengeFeedScreen", typeof(RectTransform));
            var screen = root.AddComponent<ChallengeFeedScreen>();
            var header = new GameObject("ChallengeFeedHeader", typeof(RectTransform)).AddComponent<ChallengeFeedHeader>();
            header.RectTransform.sizeDelta = new Vector2(750, 80);
            header.label = CorePrefabs.Child<Text>(header.gameObject, "Label");
            header.background = header.gameObject.AddComponent<Image>();
            screen.feedFirstHeader = header;
            screen.headerStrings = new[] { "LIVE", "VOTING", "RESULTS" };
            screen.headerColors = new[] { Color.green, Color.yellow, Color.gray };

            var scrollObject = GameHost.Layer(root, "Scroll").gameObject;
            var scrollRect = scrollObject.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.viewport = GameHost.Layer(scrollObject, "Viewport");
            scrollRect.content = GameHost.Layer(scrollRect.viewport.gameObject, "Content");
            screen.challengeScroll = scrollObject.AddComponent<UIScroll>();
            screen.challengeScroll.screen = screen;
            screen.challengeScroll.defaultHeader = header;
            screen.challengeScroll.defaultLayout = ChallengeRow();
            return root;
        }

        static ChallengeLayout ChallengeRow()
        {
            var row = new GameObject("ChallengeLayout", typeof(RectTransform)).AddComponent<ChallengeLayout>();
            row.challengeImage = Loader(row.gameObject, "ChallengeImage");
            row.imageLayout = CorePrefabs.Child<LayoutElement>(row.challengeImage.gameObject, "Layout").gameObject.AddComponent<ImageLayoutElement>();
            row.sponsorGroup = CorePrefabs.Child<SponsorGroup>(row.gameObject, "Sponsor");
            row.sponsorGroup.tagLogo = CorePrefabs.Child<SponsorLogo>(row.sponsorGroup.gameObject, "Tag");
            row.sponsorGroup.tagLogo.imageLoader = Loader(row.sponsorGroup.tagLogo.gameObject, "TagImage");
            row.seriesTimeline = CorePrefabs.Child<SeriesTimeline>(row.gameObject, "Series");
            row.seriesTimeline.markerPrefab = new GameObject("Marker", typeof(RectTransform)).AddComponent<Image>();
            row.categoryLogo = CorePrefabs.Child<RawImage>(row.gameObject, "CategoryLogo");
            row.descriptionLabel = CorePrefabs.Child<Text>(row.gameObject, "Description");
            row.enteredStatusLabel = CorePrefabs.Child<Text>(row.gameObject, "EnteredStatus");
            row.statusIcon = CorePrefabs.Child<Text>(row.gameObject, "StatusIcon");
            row.timeGroup = CorePrefabs.Child<RectTransform>(row.gameObject, "Time").gameObject;
            row.costEntryGroup = CorePrefabs.Child<RectTransform>(row.gameObject, "CostEntry").gameObject;
            row.enterButtonImage = CorePrefabs.Child<RectTransform>(row.gameObject, "EnterButton").gameObject;
            row.colorBGs = new Image[0];
            row.roomTypeGraphics = new GameObject[0];
            row.seriesGroups = new GameObject[0];
            return row;
        }

        static ImageLoader Loader(GameObject parent, string name)
        {
            var loader = CorePrefabs.Child<ImageLoader>(parent, name);
            loader.image = loader.gameObject.AddComponent<RawImage>();
            loader.spinner = CorePrefabs.Child<RectTransform>(loader.gameObject, "Spinner").gameObject;
            loader.failedLoadPopup = CorePrefabs.Child<ImageFailedLoadPopup>(loader.gameObject, "Failed");
            loader.failedLoadPopup.imageLoader = loader;
            return loader;
        }
    }
}
