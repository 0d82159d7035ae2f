using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// The sponsor line of a challenge, hidden when there is no sponsor. linkImage is filled by the
    /// caller; with showTag the sponsor's tag logo is loaded too.
    /// </summary>
    public class SponsorGroup : MonoBehaviour
    {
        public Text nameLabel;
        public SponsorLogo tagLogo;
        public SponsorLogo linkImage;

        public void SetData(SponsorData sponsor, bool showTag = false)
        {
            gameObject.SetActive(sponsor != null);
            if (sponsor == null)
            {
                return;
            }

            SafeSet.SetText(nameLabel, sponsor.displayName);
            if (showTag)
            {
                int height = Util.GetImageHeight(tagLogo.imageLoader.GetImageWidth(), Constants.SPONSOR_TAG_IMAGE_SIZES);
                tagLogo.SetData(sponsor, "tag_img", height);
            }
        }
    }
}
