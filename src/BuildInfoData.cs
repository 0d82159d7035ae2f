using System.Collections.Generic;

/// <summary>
/// The asset version built for one Unity version.
/// </summary>
public class BuildInfoData
{
    public string UnityVersion;
    public int Version;

    public BuildInfoData(Dictionary<string, object> data)
    {
        UnityVersion = Util.GetString(data, "unity_version");
        Version = Util.GetInt(data, "version_i");
    }
}
