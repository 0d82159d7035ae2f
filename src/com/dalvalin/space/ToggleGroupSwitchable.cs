/*
 * ToggleGroup that can be switched off, turning its child toggles into independent ones, and that
 * collapses sibling subcontainers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
  public class ToggleGroupSwitchable: ToggleGroup
  {
    protected override void Awake ()
    {
      base.Awake ();
      // Applies the serialized IsOn before the containers are collected, and CollapseAllExcept
      // needs both.
      SetSwitch (IsOn);
      containers = this.gameObject.GetComponentsInChildren<CollapsibleSubcontainer>();
    }

    public void ToggleSwitch ()
    {
      SetSwitch (!IsOn);
    }

    public void SetSwitch (bool bNewState)
    {
      this.IsOn = bNewState;
      Transform structure = this.gameObject.transform;
      int count = structure.childCount;
      Toggle firstToggle = null;

      for (int i = 0; i < count; i++)
      {
        GameObject childObj = structure.GetChild (i).transform.gameObject;
        Toggle childToggle = childObj.GetComponent<Toggle> ();
        if (childToggle == null)
        {
          continue;
        }

        // This toggle should be registered
        if (IsOn)
        {
          this.RegisterToggle (childToggle);
          childToggle.group = this;
          // On switch-on only the first child that is on stays on: with A and B both on, B is
          // turned off.
          if (childToggle.isOn)
            if (firstToggle == null)
              firstToggle = childToggle;
            else
              childToggle.isOn = false;
        } else
        { // This toggle should be unregistered
          this.UnregisterToggle (childToggle);
          // Clearing group lets each toggle switch freely while the group is off.
          childToggle.group = null;
        }
      }
    }

    private CollapsibleSubcontainer[] containers;

    public void CollapseAllExcept (GameObject go, bool openCollapse = false)
    {
      for (int i = 0; i < containers.Length; ++i)
      {
        if (containers[i].gameObject != go)
        {
          // Closes every collapsible subcontainer but the given one, which opens only when
          // openCollapse is true.
          containers[i].setPanelOpen (false);
        }
        else if (openCollapse)
        {
          containers[i].setPanelOpen(true);
        }
      }
    }

    public bool IsOn = true;
  }
}
