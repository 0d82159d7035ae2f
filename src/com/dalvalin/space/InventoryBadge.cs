/*
 * Badge for how many copies of itemId the user owns; SetData switches the item and refreshes, and
 * every inventory-changed event refreshes it again. With no UserManager instance the count is 0
 * and the badge hides.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
  public class InventoryBadge : BadgeBase
  {
    public int itemId = -1;

    protected virtual void Awake()
    {
      EventManager.AddListener(GameEvent.OnInventoryChanged, EventHandler);
    }
    
    protected virtual void OnDestroy()
    {
      EventManager.RemoveListener(GameEvent.OnInventoryChanged, EventHandler);
    }

    // used when parent object is ItemInfo
    public virtual void SetData(int id)
    {
      itemId = id;
      Refresh();
    }
    
    public override int GetCount()
    {
      if (UserManager.Instance == null)
      {
        return 0;
      }
      
      return UserManager.GetItemCount(itemId);
    }
  }
}
