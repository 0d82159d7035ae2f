/*
 * Holds one room render record parsed from a JSON dictionary: its id, its build version and an
 * optional array of per-Unity-version build entries. GetInfoVersion picks the build version that
 * applies to a given Unity version string, falling back to the record's own build version.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RoomRenderData
{
    int id;
    int build_ver_i;
    BuildInfoData[] build_info;

    public RoomRenderData() { }

    public RoomRenderData(Dictionary<string, object> data)
    {
        id = Util.GetInt(data, "id");
        build_ver_i = Util.GetInt(data, "build_ver_i");

        var unityBuildData = Util.GetList<Dictionary<string, object>>(data, "build_info");
        // When no build_info list comes back, the array stays null and every GetInfoVersion call
        // falls back to Version.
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

    public int ID
    {
        get { return this.id; }
        set { this.id = value; }
    }

    public int Version
    {
        get { return this.build_ver_i; }
        set { this.build_ver_i = value; }
    }

    public BuildInfoData[] BuildInfo
    {
        get { return this.build_info; }
    }

    /// <summary>
    /// Get the Unity Build Info version for the current Unity Version
    /// </summary>
    /// <param name="unityVersion"></param>
    /// <returns></returns>
    public int GetInfoVersion(string unityVersion)
    {
        // The first entry whose UnityVersion equals the argument exactly wins. With no array or no
        // match, build_ver_i is returned: with entries for A giving 5, a request for A returns 5
        // and a request for B returns Version.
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
        return this.Version;
    }
}
