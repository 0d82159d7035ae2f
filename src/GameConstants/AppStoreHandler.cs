/*
 * Opens the app's store listing through a market URL, then quits the running application.
 */
using UnityEngine;

namespace GameConstants
{
    public static class AppstoreHandler
    {
        public const string AppstoreUrl = "market://details?id=com.dalvalin.covetHome";

        public static void GoToAppstore()
        {
            Application.OpenURL(AppstoreUrl);
            Application.Quit();
        }
    }
}
