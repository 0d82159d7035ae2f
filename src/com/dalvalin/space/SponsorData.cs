/*
 * Builds a sponsor from a parsed data dictionary, copying its fields and each logo entry; HasLogo
 * then lets a caller test a placement before building an image path.
 */
using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A challenge sponsor. logos maps a placement ("feed_img", "tag_img", "link_img") to the
    /// asset path of its picture.
    /// </summary>
    public class SponsorData
    {
        public int id;
        public string displayName;
        public string url;
        public string linkText;
        public bool showTagOnFeed;
        public Dictionary<string, string> logos = new Dictionary<string, string>();

        public SponsorData(Dictionary<string, object> data)
        {
            id = Util.GetInt(data, "id");
            displayName = Util.GetString(data, "display_name", string.Empty);
            url = Util.GetString(data, "url");
            linkText = Util.GetString(data, "link_text");
            showTagOnFeed = Util.GetBool(data, "show_tag_on_feed");

            Dictionary<string, object> images = Util.GetDict(data, "logos");
            if (images != null)
            {
                foreach (var pair in images)
                {
                    // A value that is not a string is stored as null, which HasLogo treats like a
                    // missing key.
                    logos[pair.Key] = pair.Value as string;
                }
            }
        }

        public bool HasLogo(string key)
        {
            string path;
            // Missing keys, null paths and empty paths all count as no logo, so SponsorLogo clears
            // its image instead of loading a path.
            return logos.TryGetValue(key, out path) && !string.IsNullOrEmpty(path);
        }
    }
}
