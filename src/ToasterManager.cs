/*
 * Loads toaster prefabs from Resources by key on first use, caches them in a static dictionary
 * shared by every instance, and passes prefab plus payload to Toaster.PushToaster. Typed helpers
 * build the payloads for rewards, bundles, design-value gains and login or logout greetings. Awake
 * subscribes to profile changes. OnDestroy empties the cache and the Toaster queue and
 * unsubscribes. Greetings run as Timing coroutines that wait a delay, and login greetings are also
 * gated on LoadingManager.Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using MovementEffects; // Coroutines
using com.dalvalin.space;

public class ToasterManager : MonoBehaviour {

    /// <summary>
    /// Static, so the cache outlives any one instance; OnDestroy clears it, and later pushes load
    /// the prefabs again.
    /// </summary>
    private static Dictionary<string, GameObject> prefabDict = new Dictionary<string, GameObject>();

    void Awake () {
        AddListeners();
    }

    void OnDestroy () {
        prefabDict.Clear();
        Toaster.ClearToasterQueue();

		RemoveListeners();
	}

	public static void AddListeners (){
		UserManager.OnProfileChanged += PushDesignValueToaster;
	}

	public static void RemoveListeners (){
		UserManager.OnProfileChanged -= PushDesignValueToaster;
	}

    public static void PushToaster (string key, object o) {
        var prefab = GetToaster(key);
        if (prefab == null)
        {
            prefab = Resources.Load<GameObject>("UI/Prefabs/Toasters/" + key);
            if (prefab == null)
            {
                Debug.LogError("cannot find toaster with name " + key);
                return;
            }

            // Only reached after GetToaster found no entry for this key, so a non-empty key is
            // never added twice.
            prefabDict.Add(key, prefab);
        }
        CrashManager.Log("[ToasterManager] - PushToaster() Uptime:" + Time.realtimeSinceStartup + " seconds");
        Toaster.PushToaster(prefab, o);

    }

    public static GameObject GetToaster(string prefabName)
    {
        // Null or empty names return null before the lookup, because TryGetValue throws on a null
        // key.
        if (string.IsNullOrEmpty(prefabName))
        {
            return null;
        }

        GameObject toaster = null;
        prefabDict.TryGetValue(prefabName, out toaster);
        return toaster;
    }

    public static void PushRewardToaster (int oldValue, TransactionItem reward) {
        // Item rewards get no toaster at all.
        if (reward.type != CurrencyCode.Item) {
            var data = new RewardToaster.ToasterData();
            data.reward = reward;
            data.currentValue = oldValue;
            PushToaster("RewardToaster", data);
        }
    }

    public static void PushBundleToaster(StoreData storeData)
    {
        PushToaster("BundleToaster", storeData);
    }

    public static void PushRewardToaster (Dictionary<int, int> oldWallet, TransactionItem reward) {
        if (reward.type != CurrencyCode.Item) {
            // The wallet is keyed by the currency code's int value; the indexer throws if that
            // currency is missing.
            var oldValue = oldWallet[(int) reward.type];
            PushRewardToaster(oldValue, reward);
        }
    }

    public static void PushDesignValueToaster (ProfileData oldData, ProfileData newData) {
        // Shows only a strict rise within the same level, e.g. 40 to 55 at level 3 shows, but 40
        // to 55 while moving from level 3 to 4 does not.
        if (newData.designValue <= oldData.designValue || oldData.userLevel != newData.userLevel) {
            return;
        }

        var data = new DesignValueToaster.ToasterData();
        data.previousValue = oldData.designValue;
        data.newValue = newData.designValue;
        PushToaster("DesignValueToaster", data);
    }

    public static void DisplayLogInToaster (float delay, bool newlyLinked) {
        // Adds a fixed 0.1 second wait before the worker schedules its own delayed coroutine.
        Timing.CallDelayed(0.1f, 
            delegate ( ) {
                DisplayLogInToasterWorker(delay, newlyLinked);
            });
    }

    static void DisplayLogInToasterWorker (float delay, bool newlyLinked){
        if (newlyLinked) {
            if (PlayerPrefs.HasKey("FirstName")) {
                // The greeting's name is read from PlayerPrefs when the action runs, not when it
                // is scheduled.
                Timing.RunCoroutine(_DelayedAction(delay, delegate () {
                    PushToaster("WelcomeToaster", new WelcomeToaster.WelcomeToasterData {
                        textLine1 = "Facebook account linked!",
                        textLine2 = "Welcome " + PlayerPrefs.GetString("FirstName") + ".",
                        isFirstLogIn = true
                    });
                }).Delay(delegate { return LoadingManager.Instance == null; }));
            } else {
                Timing.RunCoroutine(_DelayedAction(delay, delegate () {
                    PushToaster("WelcomeToaster", new WelcomeToaster.WelcomeToasterData {
                        textLine1 = "Facebook account linked!",
                        isFirstLogIn = true
                    });
                }).Delay(delegate { return LoadingManager.Instance == null; }));
            }
        }
        else {
            // A returning user with no stored first name gets no toaster.
            if (PlayerPrefs.HasKey("FirstName")) {
                Timing.RunCoroutine(_DelayedAction(delay, delegate () {
                    PushToaster("WelcomeToaster", new WelcomeToaster.WelcomeToasterData {
                        textLine1 = "Welcome back,",
                        textLine2 = PlayerPrefs.GetString("FirstName") + "!",
                        isFirstLogIn = false
                    });
                }).Delay(delegate { return LoadingManager.Instance == null; }));
            }
        }
    }

    public static void DisplayLoggedOutToaster (float delay) {
        // Unlike the login greetings, this has no 0.1 second pre-wait and no LoadingManager gate;
        // UserName is read after the delay.
        Timing.RunCoroutine(_DelayedAction(delay, delegate () {
            PushToaster("WelcomeToaster", new WelcomeToaster.WelcomeToasterData {
                textLine1 = "You have logged out,",
                textLine2 = UserManager.UserName,
                isFirstLogIn = false
            });
        }));
    }

    /// <summary>
    /// Yields one wait for the given seconds, then runs the action; a null action only waits.
    /// </summary>
    static IEnumerator<float> _DelayedAction (float delay, System.Action action) {
        yield return Timing.WaitForSeconds(delay);
        if (action != null) {
            action.Invoke();
        }
    }

}
