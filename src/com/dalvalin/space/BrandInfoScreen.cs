/*
 * Displays a brand's details. SetData takes a BrandData, fills the header with the uppercased name
 * and the body with infoText, and loads a detail image whose path is built from the brand id,
 * detail version and a width chosen for the screen. The stored mData is then handed to the
 * shopping screen, or used to open the brand's website in a web view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    public class BrandInfoScreen : UIScreen 
    {
        public Text headerText;
        public Text bodyText;
        public ImageLoader brandImageLoader;

        BrandData mData;

        public override void SetData(object o)
        {
            base.SetData(o);

            mData = o as BrandData;
            if (mData == null)
            {
                return;
            }

            headerText.text = mData.name.ToUpper();
            bodyText.text = mData.infoText;

            int width = Engine.device.GetChallengeFeedImageSize(Screen.width);
            brandImageLoader.SetData(GenerateBrandDetailPath(mData.id, mData.detail_version, width), DownloadType.WWW);
        }

        public void OnShopPressed()
        {
            ScreenManager.Instance.Transition("ShoppingGridScreen", mData);
        }

        public void OnWebsitePressed()
        {
            if (mData != null && !string.IsNullOrEmpty(mData.url))
            {
                PixlogManager.Instance.LogBrandClicked(mData.id);
                string trackingUrl = mData.url;
                // Add tracking link if its not null.
                if (!string.IsNullOrEmpty(mData.trackingLink))
                {
                    // trackingLink is appended directly with no separator, so it must carry any
                    // delimiter it needs.
                    trackingUrl += mData.trackingLink;
                }

                Prime31.EtceteraAndroid.showCustomWebView(trackingUrl, true, false);
            }
        }

        string GenerateBrandDetailPath(int brandID, int version, int resolution)
        {
            string center = (brandID / 10000).ToString("0");
            string group = (brandID / 100).ToString("00");
            string brand = brandID.ToString("00000");
            // Example: brandID 12345, version 3, resolution 640 gives center "1", group "123",
            // brand "12345", and the path
            // "images/brands/detail/1/123/12345/03/br_detail_b12345_v03_640.jpg".
            return "images/brands/detail/" + center + "/" + group + "/" + brand + "/" + version.ToString("00") + "/br_detail_b" +
                brandID.ToString("00000") + "_v" + version.ToString("00") + "_" + resolution.ToString() +  ".jpg";
        }

    }
}
