/*
 * Header cell of the profile scroll list that switches between inbox, inventory and design tabs.
 * Each tab handler records the tab in state, clears the cells after this header and adds that
 * tab's list. The header subscribes to the shown user's OnDataChanged so refreshes follow data
 * changes. Mail and profile sub-menus are toggled so that only one of them is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using com.dalvalin.space.WebData;

namespace com.dalvalin.space
{
  public class ProfileTabHeaderLayout : UIScrollHeader
  {
    public enum TabState
    {
      None,
      Inbox,
      Inventory,
      Designs
    }

    public UIRowBase designLayout;
    
    public UIRowBase inventoryLayout;

    public UIRowBase inboxLayout;
  
    public TabGroup menuTabGroup;
    public TabGroup profileSubMenu;
    public TabGroup mailSubMenu;

    public Text designValueLabel;

    public TabState state = TabState.None;

    public GameObject spinner;

    public Selector designSelector;
    private float indicatorMoveSpeed = 1000f;

    int mUserId;
    UserData mUserData;

    bool mScrolling = false;

    public UserData UserData
    {
      get
      {
        return mUserData;
      }
    }

    
    public void SetData (UserData userData)
    {
      // Refuses null and the user already shown; since mUserId starts at 0, a user_id of 0 is
      // refused too.
      if (userData == null || userData.user_id == mUserId)
      {
        Debug.LogError("don't do it" + (userData == null ? "null" : userData.user_id.ToString ()));
        return;
      }
      
      // Must run before mUserData is replaced so the previous user's handler is removed.
      SetListeners (userData);
      mUserData = userData;
      mUserId = mUserData.user_id;
      
      SafeSet.SetText (designValueLabel, TextFormat.DesignValue (mUserData.profile.designValue));
    }
    
    void SetListeners (UserData userData)
    {
      if (mUserData != null)
      {
        mUserData.OnDataChanged -= Refresh;
      }
      
      if (userData != null)
      {
        userData.OnDataChanged += Refresh;
      }
    }
    
    public EntryData GetEntryData(int id)
    {
      EntryData e;
      mUserData.entryDict.TryGetValue (id, out e);
      return e;
    }
    
    public void OnInboxPressed()
    {
      state = TabState.Inbox;
      // Passing ScrollCell.index + 1 targets the cells after this header before the new list is
      // added.
      uiScroll.RemoveCells (ScrollCell.index + 1);
      uiScroll.AddList<MailData> (MailManager.Instance.inbox, inboxLayout);
      // Inbox and Designs reset the content to the top; Inventory keeps the current scroll
      // position.
      uiScroll.Scroll.content.anchoredPosition = Vector2.zero;
      uiScroll.Refresh ();;
      UpdateNoMessagesLabel ();
    }
    
    public void OnMyInventoryPressed()
    {
      state = TabState.Inventory;
      uiScroll.RemoveCells (ScrollCell.index + 1);
      uiScroll.AddList<FurnitureData> (GetInventoryList (), inventoryLayout);
      uiScroll.Refresh ();

      if (designSelector != null && uiScroll.screen.gameObject.activeSelf)
      {
        // Selector index 1 is inventory and 0 is designs; the indicator moves only while the
        // screen is active.
        designSelector.MoveIndicator(1, indicatorMoveSpeed);
      }
    }
    
    public void OnMyDesignsPressed()
    {
      state = TabState.Designs;
      uiScroll.RemoveCells (ScrollCell.index + 1);
      uiScroll.AddList<WebData.ChallengeData> (mUserData.entries, designLayout);
      uiScroll.Scroll.content.anchoredPosition = Vector2.zero;
      
      uiScroll.Refresh ();

      if (designSelector != null && uiScroll.screen.gameObject.activeSelf)
      {
        designSelector.MoveIndicator(0, indicatorMoveSpeed);
      }
    }
    
    public void OnProfileButtonPressed()
    {
      profileSubMenu.gameObject.SetActive (true);
      mailSubMenu.gameObject.SetActive (false);
      
      profileSubMenu.Refresh ();
      
      UpdateNoMessagesLabel ();
    }
    
    public void OnMailButtonPressed()
    {
      // Sets the inbox state and requests mail but does not fill the list.
      state = TabState.Inbox;
      CrashManager.Log ("[ProfileTabHeaderLayout] - OnMailButtonPressed() Uptime: " + Time.realtimeSinceStartup + " seconds");
      MailManager.Instance.FetchMail (true);
      profileSubMenu.gameObject.SetActive (false);
      mailSubMenu.gameObject.SetActive (true);
      mailSubMenu.Refresh ();
    }

    List<FurnitureData> GetInventoryList()
    {
      Dictionary<int, int> dict = mUserData.Inventory;
      List<FurnitureData> list = new List<FurnitureData>();
      
      // Only the inventory keys are used as item IDs, the counts are ignored, and IDs unknown to
      // ItemManager are skipped.
      foreach (KeyValuePair<int, int> pair in dict)
      {
        FurnitureData f = ItemManager.GetByItemID(pair.Key);
        if (f != null)
          list.Add(f);
      }
      
      list.Sort(delegate(FurnitureData a, FurnitureData b) {
        // Newest store start time first: with a at 100 and b at 300 the result is 200, so b sorts
        // before a.
        return (int)(b.storeStartTime - a.storeStartTime);
      });
      
      return list;
    }
    
    public override void Refresh()
    {
      base.Refresh ();

      // Refreshes whichever menu group is visible, falling back to the profile sub-menu.
      if (menuTabGroup.gameObject.activeSelf)
      {
        menuTabGroup.Refresh ();
      }
      else
      {
        profileSubMenu.Refresh ();
      }
    }
    
    public void RefreshMail()
    {
      // Acts only while the inbox tab is showing, so mail arriving under another tab leaves those
      // rows alone.
      if (state == TabState.Inbox)
      {
        uiScroll.RemoveCells (ScrollCell.index + 1);
        uiScroll.AddList<MailData> (MailManager.Instance.inbox, inboxLayout);
        uiScroll.Refresh ();
        
        UpdateNoMessagesLabel ();
      }
    }
    
    bool IsPending()
    {
      if (state == TabState.Inbox)
      {
        return MailManager.Instance.FetchPending;
      }
      return mUserData.LookupPending;
    }

    public void UpdateNoMessagesLabel ()
    {
      var p = uiScroll.screen as ProfileScreen;
      if (p != null)
      {
        // The label shows only on the inbox tab with an empty inbox and no fetch in flight, and
        // only on a ProfileScreen.
        var inboxEmpty = state == TabState.Inbox && MailManager.Instance.inbox.Count == 0 && !MailManager.Instance.FetchPending;
        p.noMessagesLabel.SafeSetActive (inboxEmpty);
      }
    }


  }
}
