using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using com.dalvalin.space;

/* How Toasters Work
 * To create a new Toaster:
 * 1) Create a Class that derives from Toaster.cs
 * 2) Override the SetData method. Toasters can take any data.
 * TIP: cast this data to whatever you need to display your toaster correctly.
 * 3) Create a prefab that has a "Close" and "Open" state. (careful of your anchors to avoid floating toasters.
 * 4) Attach the prefab to the Toaster Component.
 * 5) Call Toaster.PushToaster(myPrefab, myData) whenever you want.
 * 
 * OPTIONAL
 * Toaster.Close () to manually close the toaster
 * Toaster.OnOpenFinished () to finish initialization if Toaster has multiple states
 * Toaster.OnClosedFinished () to override closing behavior (this is where you post custom events)
 */

[RequireComponent(typeof(Animator))]
public class Toaster : MonoBehaviour
{
    protected Animator animController;
    public const float kDuration = 3f;
    public const float kSpeed = 1f;
    /// <summary>
    /// Counts kDuration seconds from OnOpenFinished and then closes the toaster.
    /// </summary>
    protected Timer viewTimer = new Timer(kDuration);

    /// <summary>
    /// Only one toaster shows at a time. Both queues are always filled and drained together, so
    /// each prefab stays paired with its data.
    /// </summary>
    private static GameObject mActive;
    private static Queue<GameObject> toasterQueue = new Queue<GameObject>();
    private static Queue<object> dataQueue = new Queue<object>();

    public static bool IsActive { get { return mActive != null; } }
	public object Data { 
		get { return GetData(); }
		set { SetData(value); }
	}

    private float dismissalPosition {
        get { return -GetComponent<RectTransform>().rect.height; }
    }
    protected virtual void Awake() {
        viewTimer.OnEnd += this.Close;

        animController = GetComponent<Animator>();
    }
    void OnEnable () {
        // Spawns far off-screen so a pooled instance does not flash at its old position before the
        // Open animation moves it.
        transform.localPosition = new Vector3(0, 8000, 0); // always have to set the position before it's open
    }
    void OnDestroy () {
        viewTimer.OnEnd -= this.Close;
    }

	protected virtual void SetData(object data) {
		// Stops the timer so a reused toaster cannot close during its Open animation.
		// OnOpenFinished restarts it.
		viewTimer.Stop();
        animController.Play("Open");
	}

	protected virtual object GetData() {
		return null;
	}

    void Update () {
        // The timer advances only while this component updates.
        viewTimer.UpdateTimer();
    }

	public void OnClosePressed () {
		Close ();
	}

    protected void Close() {
		animController.Play ("Close");
	}

    public virtual void OnOpenFinished() {
		viewTimer.ResetTimer();
    }

    /// <summary>
    /// Called at the end of the Close animation. It removes this toaster and shows the next one in
    /// the queue.
    /// </summary>
    public virtual void OnClosedFinished() {
    	if (mActive == gameObject) {
    		RemoveToaster();
    	} else {
    		PoolManager.Remove(gameObject);
    		gameObject.SetActive(false);
    	}
    }

    public void OnBeginDrag(UnityEngine.EventSystems.BaseEventData data) {
		Close();
	}

    public static void CycleQueue() {
		// Pops only when nothing is shown, so anything pushed during a display waits its turn.
		if (mActive == null && toasterQueue.Count > 0) {
			PopToaster();
		}
    }

    public static void PopToaster() {
		GameObject prefab = toasterQueue.Dequeue();
        object data = dataQueue.Dequeue();
        // Setting Data right after spawning runs SetData, which plays Open.
        mActive = PoolManager.SpawnChild(CanvasLayers.Instance.effects, prefab);
        mActive.GetComponent<Toaster>().Data = data;
    }

	public static void PushToaster(GameObject prefab, object o) {
        dataQueue.Enqueue(o);
        toasterQueue.Enqueue(prefab);
		CycleQueue();
	}

    public static void RemoveToaster() {
        PoolManager.Remove(mActive);
        mActive.SetActive(false);
		mActive = null;
		CycleQueue();
    }

    /// <summary>
    /// Drops everything queued and forgets the active toaster without closing it, so the next push
    /// shows at once.
    /// </summary>
    public static void ClearToasterQueue () {
        toasterQueue = new Queue<GameObject>();
        dataQueue = new Queue<object>();
        mActive = null;
    }
}
