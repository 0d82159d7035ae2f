/*
 * Holds a user's profile values read from a dictionary, where the "level" key fills userLevel.
 */
using System.Collections.Generic;

[System.Serializable]
public class ProfileData
{
    public string name;
    public string image;
    public float score;
    public int inventoryValue;
    public int designValue;
    public int userLevel;

    public ProfileData()
    {
    }

    public ProfileData( Dictionary<string, object> data )
    {
        name = Util.GetString( data, "name" );
        image = Util.GetString( data, "image" );
        score = Util.GetFloat( data, "score");
        inventoryValue = Util.GetInt( data, "inventoryValue" );
        designValue = Util.GetInt( data, "designValue" );
        userLevel = Util.GetInt( data, "level" );
    }

    /// <summary>
    /// Copies every field into a new instance, so changing the copy's fields leaves this one
    /// unchanged.
    /// </summary>
    public ProfileData Clone()
    {
        return new ProfileData()
        {
            name = name,
            image = image,
            score = score,
            inventoryValue = inventoryValue,
            designValue = designValue,
            userLevel = userLevel
        };
    }
}
