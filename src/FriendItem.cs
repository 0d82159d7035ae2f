/*
 * Row that keeps whatever object the row base gives it and returns it as is; its UI fields are not
 * filled here.
 */
using UnityEngine.UI;

public class FriendItem : UIRowBase
{
    //Text
    public RawImage friendImage;
    public Text profileName;
    public Text starRating;
    
    //State
    private object mData;
    
    protected override object GetData()
    {
        return mData;
    }
    
    protected override void SetData(object o)
    {
        mData = o;
    }
}
