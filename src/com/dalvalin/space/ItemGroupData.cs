/*
 * Holds an item group parsed from a JSON dictionary: its ids, category, a size vector, a version
 * and optional per-Unity-version build entries. The size vector is scaled to meters when given in
 * inches or centimeters. Its id and version_i name its asset bundle and folder. GetInfoVersion
 * picks the build version for a Unity version string, falling back to version_i.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    [System.Serializable]
    public class ItemGroupData
    {
        public int id;
        public string name;
        public int brand_id;
        public string category;
        public Vector3 dim_wdh;
        public string dim_unit;
        public int version_i;
        public BuildInfoData[] build_info;

        public ItemGroupData() { }

        public ItemGroupData(Dictionary<string, object> data)
        {
            id = Util.GetInt(data, "id");
            name = Util.GetString(data, "name");
            brand_id = Util.GetInt(data, "brand_id");
            category = Util.GetString(data, "category");
            dim_unit = Util.GetString(data, "dim_unit");
            // dim_unit is read first because ParseWdh needs it to scale the size.
            dim_wdh = ParseWdh(Util.GetString(data, "dim_wdh_v3"), dim_unit);
            version_i = Util.GetInt(data, "version_i");

            var unityBuildData = Util.GetList<Dictionary<string, object>>(data, "build_info");
            if (unityBuildData == null)
            {
                build_info = null;
            }
            else
            {
                build_info = new BuildInfoData[unityBuildData.Count];
                for (int i = 0; i < unityBuildData.Count; ++i)
                {
                    build_info[i] = new BuildInfoData(unityBuildData[i]);
                }
            }
        }

        public string GetAssetBundleName()
        {
            // Id 42 at version 3 gives 00042_03.
            return id.ToString("00000") + "_" + version_i.ToString("00");
        }

        public string GetFolderName()
        {
            // Id 123456 at version 3 gives items/12/34/123456/03/, and id 42 gives
            // items/0/00/00042/03/.
            return "items/" + (id / 10000).ToString() + "/"
                + ((id % 10000) / 100).ToString("00") + "/"
                + id.ToString("00000") + "/"
                + version_i.ToString("00") + "/";
        }

        private Vector3 ParseWdh(string wdhString, string units)
        {
            // Empty pieces are dropped, so 1,,2 reads as two values. The first value goes to x,
            // the second to z and the third to y, and any value that is missing or fails to parse
            // stays 0.
            string[] sizeStrs = wdhString.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);

            Vector3 size = Vector3.zero;

            if (sizeStrs.Length >= 1)
            {
                float.TryParse(sizeStrs[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size.x);
            }

            if (sizeStrs.Length >= 2)
            {
                float.TryParse(sizeStrs[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size.z);
            }

            if (sizeStrs.Length >= 3)
            {
                float.TryParse(sizeStrs[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size.y);
            }

            // Units are compared case-insensitively. 10,20,30 in inches becomes x 0.254, z 0.508
            // and y 0.762, while any other unit leaves the numbers as given.
            if ( "inches" == units.ToLower())
            {
                size *= 0.0254f;
            }
            else if ("centimeters" == units.ToLower())
            {
                size *= 0.01f;
            }

            return size;
        }

        /// <summary>
        /// Get the Unity Build Info version for the current Unity Version
        /// </summary>
        /// <param name="unityVersion"></param>
        /// <returns></returns>
        public int GetInfoVersion(string unityVersion)
        {
            // The first entry with an exact UnityVersion match wins; otherwise version_i is
            // returned.
            if (build_info != null)
            {
                for (int i = 0; i < build_info.Length; ++i)
                {
                    if (build_info[i].UnityVersion == unityVersion)
                    {
                        return build_info[i].Version;
                    }
                }
            }
            return version_i;
        }
    }
}
