using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Shows one of a sponsor's logos ("feed_img", "tag_img" or "link_img") at the given height
    /// from the asset server. A sponsor without that logo clears the image.
    /// </summary>
    public class SponsorLogo : MonoBehaviour
    {
        public ImageLoader imageLoader;

        public void SetData(SponsorData sponsor, string key, int height)
        {
            if (sponsor == null || !sponsor.HasLogo(key))
            {
                imageLoader.Clear();
                return;
            }
            imageLoader.SetData(string.Format("images/sponsors/{0}/{1}_{2}.png", sponsor.id, key, height), DownloadType.WWW);
        }
    }
}
