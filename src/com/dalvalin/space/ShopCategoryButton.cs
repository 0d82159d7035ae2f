/*
 * Shop category tile showing a category's glyph and name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
  public class ShopCategoryButton: UIRowBase
  {
    public Text iconLabel;
    public Text nameLabel;

    ItemCategory mData;

    protected override object GetData ()
    {
      return mData;
    }

    protected override void SetData (object _data)
    {
      mData = _data as ItemCategory;
      if (mData == null)
      {
        return;
      }

      IconData icon = ItemManager.Instance.GetIcon (mData.iconName);
      if (icon != null)
      {
        // Shows the character one code point after the first character of the category's icon
        // string.
        string s = ((char)(ItemManager.Instance.GetIcon (mData.iconName).icon[0] + 1)).ToString();
        SafeSet.SetText (iconLabel, s);
      }
      SafeSet.SetText (nameLabel, mData.name);
    }
  }
}
