using System.Collections.Generic;

/// <summary>
/// One of the player's Pinterest boards. order is its place in the boards popup.
/// </summary>
public class PinterestBoard
{
    public string id;
    public string name;
    public string imageURL;
    public int order;

    public PinterestBoard(string id, string name)
    {
        this.id = id;
        this.name = name;
    }

    public PinterestBoard(Dictionary<string, object> data)
    {
        id = Util.GetString(data, "id", string.Empty);
        name = Util.GetString(data, "name", string.Empty);
        imageURL = Util.GetString(data, "image_url");
    }
}
