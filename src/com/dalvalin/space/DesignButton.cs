/*
 * Scroll row that shows one challenge entry for the user held by the owning screen. SetData stores
 * the challenge and that user, then calls Refresh. If the entry is loaded, Refresh draws its
 * image, sponsor logo and score. If not, it shows a loading state, asks UserManager for entries
 * around this row and subscribes to the user's OnDesignsLoaded. Update also retries Refresh once
 * scrolling slows, so rows that stay empty keep asking.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;
using com.dalvalin.space.WebData;

namespace com.dalvalin.space
{
    public class DesignButton : UIRowBase
    {
        private static Vector2 cachedSize = Vector2.zero;
        public ImageLoader imageLoader;
        public Text scoreLabel;
        public SponsorLogo sponsorLogo;
        private UserData mUserData;
        private EntryData entryData;
        /// <summary>
        /// There are two ChallengeData types: this one comes from SetData, and mChallengeData is
        /// looked up from ChallengeManager by the same id.
        /// </summary>
        private WebData.ChallengeData webData;
        private com.dalvalin.space.ChallengeData mChallengeData;
        private ProfileTabHeaderLayout controller;

        protected override object GetData()
        {
            return entryData;
        }

        protected override void SetData(object o)
        {
            entryData = null;
            webData = o as WebData.ChallengeData;
            if (webData == null)
            {
                // A wrong type is logged, but execution continues into Refresh.
                Engine.log.LogInvalidArgument(GetType(), o, typeof(WebData.ChallengeData));
            }

            mUserData = uiScroll.screen.GetComponent<UserDataGroup>().UserData;

            Refresh();
        }

        void Update()
        {
            if (uiScroll != null && uiScroll.Scroll != null)
            {
                float velocity = uiScroll.Scroll.velocity[uiScroll.ScrollAxis];
                // The scroll counts as moving above 700 units per second along its axis; empty
                // rows retry only when the speed is at or below that.
                bool scrollIsMoving = Mathf.Abs(velocity) > 700f;
                bool emptyEntry = entryData == null;
                if (!scrollIsMoving && emptyEntry)
                {
                    Refresh();
                }
            }
        }

        public override void Refresh()
        {
            if (mUserData == null)
            {
                return;
            }

            // Removing first leaves this row with at most one subscription; it is added again
            // below only while the entry is still missing.
            mUserData.OnDesignsLoaded -= Refresh;

            entryData = mUserData.GetEntryData(webData.id);


            //add sponsor on result screen
            mChallengeData = ChallengeManager.Instance.challengeDict[webData.id];
            bool hasSponsor = mChallengeData != null && mChallengeData.Sponsor != null;
            sponsorLogo.gameObject.SetActive(hasSponsor);

            if (hasSponsor)
            {
                int loadHeight = Util.GetImageHeight(sponsorLogo.imageLoader.GetImageWidth(), Constants.SPONSOR_SIZES);
                sponsorLogo.SetData(mChallengeData.Sponsor, "tag_img", loadHeight);
            }


            if (entryData == null)
            {
                // Keep watching until data is loaded
                mUserData.OnDesignsLoaded += Refresh;

                SetLoading();
                // Requests a window around this row; for example, Index 15 asks for entries 5 to
                // 35.
                UserManager.FetchEntries(mUserData, Index - 10, Index + 20);
            }
            else
            {
                // The layout is rebuilt first so that GetImageWidth reads the current width when
                // the image height is picked.
                LayoutRebuilder.ForceRebuildLayoutImmediate(imageLoader.transform.parent as RectTransform);
                int loadHeight = Util.GetImageHeight(imageLoader.GetImageWidth(), Constants.ROOM_RENDER_SIZES);
                string imageURL = entryData.image_resize_url;
                if (!string.IsNullOrEmpty(imageURL))
                {
                    // The resize URL carries a format slot that receives the chosen height.
                    imageURL = string.Format(imageURL, loadHeight);
                    imageLoader.SetData(imageURL, DownloadType.ServerRender);
                }

                if (entryData.ShouldShowScore)
                {
                    SafeSet.SetText(scoreLabel, TextFormat.Stars(entryData.score));
                }
                else
                {
                    // When the score is hidden, the label shows the challenge's remaining results
                    // time instead.
                    SafeSet.SetText(scoreLabel, ChallengeUtilities.ResultsTimeRemaining(mChallengeData));
                }
            }
        }

        private void SetLoading()
        {
            imageLoader.Clear();
            SafeSet.SetText(scoreLabel,string.Empty);
            imageLoader.SetLoading();
        }

        public override void OnPressed()
        {
            // Presses on a row that is still loading are ignored.
            if (entryData == null) { return; }

            base.OnPressed();

            ScreenManager.Instance.Transition("DesignInfoScreen", entryData, delegate(UIScreen screen)
            {
                if (imageLoader != null && imageLoader.textureWrapper != null)
                {
                    (screen as DesignInfoScreen).roomImage.SetDefaultImage(imageLoader.textureWrapper.texture);
                }
            });

        }

        public override Vector2 GetSize(object o = null, UIScroll scroll = null)
        {
            if (cachedSize != Vector2.zero)
            {
                return cachedSize;
            }

            int itemsPerRow = 3;
            if (Engine.device.isTablet())
            {
                itemsPerRow = 4;
            }

            float selfWidth = CanvasLayers.Rect.width / itemsPerRow;
            float scale = selfWidth / RectTransform.rect.width;
            cachedSize = RectTransform.rect.size * scale;
            // Same sizing as the inventory grid, but with no gap allowance, and then passed
            // through RectTransformUtilities.FloorToInt.
            cachedSize = RectTransformUtilities.FloorToInt(cachedSize);
            return cachedSize;
        }
    }
}
