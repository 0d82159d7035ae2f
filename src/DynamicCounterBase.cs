using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Subclasses override GetCount and optionally Format. The label refreshes on enable and whenever
/// either EventHandler overload runs.
/// </summary>
[RequireComponent(typeof(Text))]
public class DynamicCounterBase : MonoBehaviour
{
    private Text mLabel;

    void Awake()
    {
        mLabel = GetComponent<Text>();
    }

    /*When enabled update the text*/
    protected virtual void OnEnable( )
    {
        Refresh();
    }

    public virtual int GetCount( ) {
        return 0;
    }
    
    /* Refreshes the Text. Call when Text needs updating. OnEnable is the only available method for Refreshing without scripting yourself*/
    protected void Refresh()
    {
        int count = GetCount();
        mLabel.text = Format(count);
    }

    
    /// <summary>
    /// Both overloads ignore their argument, so events with or without a payload can be subscribed
    /// directly.
    /// </summary>
    protected virtual void EventHandler(object o)
    {
        Refresh();
    }

    protected virtual void EventHandler()
    {
        Refresh();
    }

    protected virtual string Format( int count )
    {
        return count.ToString();
    }
}
