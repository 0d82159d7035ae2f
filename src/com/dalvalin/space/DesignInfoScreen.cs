/*
 * Shows one design entry: its rendered image, challenge title, author, score or time left, likes,
 * optional series and sponsor, and a grid of the distinct furniture used. SetData accepts only an
 * EntryData and logs and returns for any other object. Otherwise Refresh looks up the entry's
 * challenge and fills each part in turn. The info group's layout is rebuilt before the item grid
 * is offset by its preferred height, so the grid starts below the text block.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace com.dalvalin.space
{
    public class DesignInfoScreen : UIScreen
    {
        public ScrollRect       scrollRect;
        public ImageLoader      roomImage;
        public Text             titleLabel;
        public Text             seriesLabel;
        public Text             userNameLabel;
        public Text             scoreLabel;
        public Text             likesLabel;
        public UIGrid           itemGrid;
        public ImageLayoutElement imageLayout;
        public VerticalLayoutGroup infoGroup;
        public ShareDesignButton shareDesignButton;
        public SponsorLogo      sponsorLogo;
        public Image            gradient;
        public Text             sponsorLabel;

        private EntryData mData;

        public override void SetData(object o)
        {
            base.SetData(o);

            mData = o as EntryData;

            if(mData == null)
            {
                Engine.log.LogInvalidArgument(GetType(), o, typeof(EntryData));
                return;
            }

            Refresh();
        }

        private void Refresh()
        {
            ChallengeData challengeData = ChallengeManager.Instance.GetChallengeByID(mData.challenge.id);
            EntryData[] currentPair = VotingManager.Instance.CurrentPair;
            // The author name is hidden while this entry is one of the two in the current voting
            // pair, and shown when there is no pair.
            bool showName = currentPair == null || (currentPair[0] != mData && currentPair[1] != mData);
            userNameLabel.gameObject.SetActive(showName);
            SetImage();
            SetLabels(challengeData);
            SetSeries(challengeData);
            SetSponsor(challengeData);

            // Forcing the rebuild makes infoGroup.preferredHeight reflect the labels set above in
            // this frame. Without it, the grid top would use the previous layout.
            LayoutRebuilder.ForceRebuildLayoutImmediate(infoGroup.GetComponent<RectTransform>());

            itemGrid.top = infoGroup.preferredHeight;
            SetItems();
        }

        private void SetImage()
        {
            string url = mData.image_resize_url;
            if(!string.IsNullOrEmpty(url))
            {
                // The resize URL is a format string whose {0} receives the full render size. A
                // null or empty URL is passed on unchanged to both the loader and the share
                // button.
                url = string.Format(url, VotingManager.Instance.RenderFullSize);
            }
            roomImage.SetData(url, DownloadType.ServerRender);
            shareDesignButton.SetData(url);
        }

        private void SetLabels(ChallengeData challengeData)
        {
            SafeSet.SetText(titleLabel, challengeData.Title);
            // Shows stars when the entry allows its score to be shown, and otherwise the time
            // remaining until results.
            string score = mData.ShouldShowScore ? TextFormat.Stars(mData.score) : ChallengeUtilities.ResultsTimeRemaining(challengeData);
            
            SafeSet.SetText(userNameLabel, mData.profile.name);
            SafeSet.SetText(scoreLabel, score);
            SafeSet.SetText(likesLabel, TextFormat.Likes(mData.likes));
        }

        private void SetItems()
        {
            List<FurnitureData> items = new List<FurnitureData>();
            // foundSet keeps each furniture item to a single entry even when mData.items repeats
            // an ID. IDs with no FurnitureData are skipped and not recorded.
            HashSet<int> foundSet = new HashSet<int>();
            foreach(int id in mData.items)
            {
                if(foundSet.Contains(id))
                {
                    continue;
                }
                FurnitureData furnitureData = ItemManager.GetByItemID(id);
                if(furnitureData != null)
                {
                    items.Add(furnitureData);
                    foundSet.Add(furnitureData.id);
                }
            }
            itemGrid.Clear();
            itemGrid.AddHeader("ITEMS IN THIS DESIGN".ToUpper());
            itemGrid.AddList(items);
        }

        private void SetSponsor(ChallengeData challengeData)
        {
            SponsorData sponsorData = challengeData.Sponsor;
            bool showSponsor = sponsorData != null;
            sponsorLogo.gameObject.SetActive(showSponsor);
            sponsorLabel.gameObject.SetActive(showSponsor);
            gradient.gameObject.SetActive(showSponsor);
            // The logo, label and gradient are hidden together when there is no sponsor, and
            // nothing else is set.
            if(!showSponsor) return;

            SafeSet.SetText(sponsorLabel, sponsorData.displayName);

            // Logo height is derived from the loader's current image width through the
            // SPONSOR_SIZES table.
            int height = Util.GetImageHeight(sponsorLogo.imageLoader.GetImageWidth(), Constants.SPONSOR_SIZES);
            sponsorLogo.SetData(sponsorData, "feed_img", height);
        }

        private void SetSeries(ChallengeData challengeData)
        {
            SeriesData series = challengeData.SeriesData;
            bool showSeries = series != null;
            seriesLabel.gameObject.SetActive(showSeries);
            if(!showSeries) return;

            // eventIndex is the zero-based position of this challenge in the series and is shown
            // one-based, so the third challenge reads "Event - 3". An ID not in the list gives -1
            // and is shown as 0.
            int eventIndex = series.challengeIds.FindIndex((c) => { return c == challengeData.Id; });
            SafeSet.SetText(seriesLabel, string.Format("Series {0} - Event - {1}", series.name, eventIndex + 1));
            SafeSet.SetColor(seriesLabel, series.baseColor);
        }

        public override void open ()
        {
            base.open();
            // A normalized position of (1,1) scrolls the view to its top each time the screen
            // opens.
            scrollRect.normalizedPosition = Vector2.one;
        }
    }
}
