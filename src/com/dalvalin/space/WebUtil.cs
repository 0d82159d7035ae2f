using System;
using UnityEngine;

namespace com.dalvalin.space
{
    public static class WebUtil
    {
        /// <summary>
        /// True for an absolute http or https URL.
        /// </summary>
        public static bool ValidateURL(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static void OpenWebPage(string url)
        {
            Application.OpenURL(url);
        }
    }
}
