/*
 * Convenience class for passing App Link data
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LinkData
{
    [System.Serializable]
    public enum Type
    {
        app,
        web
    };

    // fields set by json parser
    public string type;
    public string text;
    public string destination;
    public int id;

    public LinkData(){ }
    /// <summary>
    /// With null data the fields keep their defaults, which are null strings and an id of 0.
    /// </summary>
    public LinkData(Dictionary<string, object> data)
    {
        if (data == null)
            return;

        type = Util.GetString(data, "type");
        text = Util.GetString(data, "text");
        destination = Util.GetString(data, "destination");
        id = Util.GetInt(data, "id", 0);
    }
    public Type LinkType
    {
        // A null or empty type yields app, the member with value 0. Any other string must match a
        // member name exactly, since Enum.Parse here is case-sensitive and throws on an unknown
        // name.
        get
        {
            // default to App
            Type r = 0;

            if( !string.IsNullOrEmpty( type ))
                r = (LinkData.Type)System.Enum.Parse(typeof(LinkData.Type), type);

            return r;
        }
    }
}
