using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// The client's version, as the build states it in Application.version.
    /// </summary>
    public class VersionManager : MonoBehaviour
    {
        public class VersionInfo
        {
            public string version;
        }

        public static VersionInfo GetVersion()
        {
            return new VersionInfo { version = Application.version };
        }

        public static string GetVersionLabel()
        {
            return "Version " + GetVersion().version;
        }

        /// <summary>
        /// Compares dotted versions part by part as numbers; a missing or non-numeric part counts
        /// as 0. Positive when version2 is the newer, negative when version1 is, 0 when they match:
        /// "1.2" against "1.10" gives a positive result.
        /// </summary>
        public static int CompareVersion(string version1, string version2)
        {
            string[] parts1 = version1.Split('.');
            string[] parts2 = version2.Split('.');
            for (int i = 0; i < Mathf.Max(parts1.Length, parts2.Length); i++)
            {
                int part1 = 0, part2 = 0;
                if (i < parts1.Length) int.TryParse(parts1[i], out part1);
                if (i < parts2.Length) int.TryParse(parts2[i], out part2);
                if (part1 != part2)
                {
                    return part2 - part1;
                }
            }
            return 0;
        }
    }
}
