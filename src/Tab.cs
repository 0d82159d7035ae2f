using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One tab of a TabGroup, which sets its group and index. Pressing it asks the group to select it;
/// the group then raises OnActivated on it and OnDeactivated on the others.
/// </summary>
public class Tab : MonoBehaviour
{
    public UnityEvent OnActivated = new UnityEvent();
    public UnityEvent OnDeactivated = new UnityEvent();

    private TabGroup group;
    private int index;

    public void SetGroup(TabGroup tabGroup)
    {
        group = tabGroup;
    }

    public void SetIndex(int i)
    {
        index = i;
    }

    public void OnPressed()
    {
        group.SetToggle(index);
    }
}
