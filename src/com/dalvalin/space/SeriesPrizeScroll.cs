/*
 * Shows a series' prize rewards in a scrolling grid with page dots and a total value label.
 * SetData fills the grid, adds enough dots and sums the value, then SetDots marks the dot nearest
 * the scroll position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{

  public class SeriesPrizeScroll : MonoBehaviour
  {

    static public readonly string kFilled = "\uE097";
    static public readonly string kEmpty = "\uE095";

    public TwoScrollRect scrollRect;
    public UIGrid prizeGrid;

    public RectTransform dotGrid;
    public Text entryCountLabel;
    public Text prizeValueLabel;

    public List<Graphic> coloredGraphics;

    public List<Text> dots;

    SeriesData.PrizeData mData;
    int mFocusedPrizeIndex = -1;

    public void SetData (SeriesData.PrizeData prizeData)
    {
      mData = prizeData;
      if (mData == null)
      {
        Debug.LogError ("no prizeData for series");
        return;
      }

      prizeGrid.Clear ();
      prizeGrid.AddList<TransactionItem> (mData.rewards);

      // New dots are clones of the first child, so dotGrid needs at least one child.
      while (dotGrid.childCount < mData.rewards.Count)
      {
        Text t = Util.AddChild (dotGrid, dotGrid.GetChild (0).gameObject).GetComponent<Text> ();
        dots.Add (t);
      }

      // Resetting to -1 makes the SetDots call below update the dots even when the focus would
      // match the old one.
      mFocusedPrizeIndex = -1;
      SetDots ();

      int totalValue = 0;
      for (int i = 0; i < mData.rewards.Count; i++)
      {
        TransactionItem t = mData.rewards [i];
        int value = t.count_i;
        if (t.type == CurrencyCode.Item)
        {
          FurnitureData data = ItemManager.GetByItemID (t.item_id);
          // Items count at their store cost and currencies at their amount: two items at 500 plus
          // 100 coins total 1100.
          value = data.costAmount;
        }
        totalValue += value;
      }

      SafeSet.SetText (prizeValueLabel, string.Format ("\ue024 {0} Total Value", TextFormat.Currency(totalValue,string.Empty)));
    }

    public void SetColor (Color color)
    {
      foreach (Graphic t in coloredGraphics)
      {
        SafeSet.SetColor (t, color);
      }
    }

    public void SetEntryRequiredLabel (int required, int max)
    {
      SafeSet.SetText (entryCountLabel, TextFormat.SeriesPrize (required, max));
    }

    public void SetDots ()
    {
      if (mData == null)
      {
        return;
      }

      // Maps scroll position to a reward index: with 5 rewards and x at 0.6, round(0.6 * 4) = 2.
      int focus = Mathf.RoundToInt (prizeGrid.scroll.normalizedPosition.x * (mData.rewards.Count - 1));
      focus = Mathf.Clamp (focus, 0, mData.rewards.Count);
      // Returns when the focus has not changed, so repeated calls while scrolling are cheap.
      if (focus == mFocusedPrizeIndex)
      {
        return;
      }
      mFocusedPrizeIndex = focus;

      for (int i = 0; i < dots.Count; i++)
      {
        Text t = dots [i];
        // Dots beyond the reward count stay hidden and keep their old glyph.
        t.gameObject.SafeSetActive (i < mData.rewards.Count);
        if (!t.gameObject.activeSelf)
        {
          continue;
        }

        dots [i].text = i == focus ? kFilled : kEmpty;
      }
    }
  }
}
