using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A furniture brand. detail_version picks the version of its detail picture.
    /// </summary>
    public class BrandData : FilterValueID
    {
        public int detail_version;
        public string infoText;
        public string url;
        /// <summary>
        /// Appended as it is to url when the brand's site is opened.
        /// </summary>
        public string trackingLink;

        public BrandData(Dictionary<string, object> data)
            : base(data)
        {
            detail_version = Util.GetInt(data, "detail_version_i");
            infoText = Util.GetString(data, "info_text", string.Empty);
            url = Util.GetString(data, "url");
            trackingLink = Util.GetString(data, "tracking_link");
        }

        /// <summary>
        /// Example: brand 42 gives "images/brands/icon/0/00/00042/br_icon_b00042.png".
        /// </summary>
        public string IconString
        {
            get
            {
                return "images/brands/icon/" + (id / 10000).ToString() + "/" + (id / 100).ToString("00") + "/" + id.ToString("00000")
                    + "/br_icon_b" + id.ToString("00000") + ".png";
            }
        }
    }
}
