using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Section header of a scroll list. As it is, it shows its data as text in label, which suits the
/// plain string headers; subclasses show other data. position is its resting spot in the content,
/// which the header controller restores after pinning it to the edge of the view.
/// </summary>
public class UIScrollHeader : UIRowBase
{
    public Text label;
    public Vector2 position;

    private object mData;

    protected override object GetData()
    {
        return mData;
    }

    protected override void SetData(object o)
    {
        mData = o;
        // A header without text data keeps the label its prefab was given.
        if (o != null)
        {
            label.SafeSetText(o.ToString());
        }
    }
}
