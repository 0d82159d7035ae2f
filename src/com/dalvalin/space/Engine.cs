/*
 * Unity component that, on Awake, builds one list of managers per ProcessingMode and forwards
 * Update, FixedUpdate and pause callbacks to the current mode's list. Modes advance through a
 * queue via ProgressToNextMode, which deinitializes managers missing from the next list and
 * initializes those not yet initialized. Reset and AppWillTerminate only schedule their teardown
 * through delayRequestQueue. Restart then clears every list and schedules Reboot, which runs
 * Bootstrap again with fresh managers. All of this state is static, and Instance points at the
 * component that awoke last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    public class Engine : MonoBehaviour {
        public enum ProcessingMode {
            LOADING = 0,
            PROCESSING = 1,
            GAME = 2,
            SERVERRENDER = 3,
        };

        [NonSerialized]
        public static SpaceGameManager game;
        [NonSerialized]
        public static InputManager input;
        [NonSerialized]
        public static ScreenManager screen;
        [NonSerialized]
        public static WorldManager world;
        [NonSerialized]
        public static DeviceManager device;
        [NonSerialized]
        public static LogManager log;
        [NonSerialized]
        public static NetworkTaskManager networkTask;
        [NonSerialized]
        public static NotificationManager notification;

        /// <summary>
        /// One slot per enum value (four), indexed by the mode's integer value. ArrangeManagerLists
        /// fills every slot, and DeinitGame expects each slot to be non-null.
        /// </summary>
        static List<BaseManager>[] mManagers = new List<BaseManager>[Enum.GetNames(typeof(ProcessingMode)).Length];
        static List<BaseManager> mActiveManagerList;
        static ProcessingMode mCurrentProcessingMode;

        public static ProcessingMode CurrentProcessingMode{
            get{
                return mCurrentProcessingMode;
            }
        }

        public static AssetMode AssetMode{
            get{
                return config.assetMode;
            }
        }

        [NonSerialized]
        static EngineConfig config;

        /// <summary>
        /// Filter setting for which items spawn and where.
        /// Item whitelist of ids can optionally passed to API to both select which items to add to context and the order in which they are placed.
        /// </summary>
        public static bool FilterItems {
            get {
                return config.filterItems;
            }
            set {
                // The choice is stored as 1 or 0 under a per-backend key, e.g. "FilterItems2" for
                // backend value 2. The getter reads only the EngineConfig field.
                PlayerPrefs.SetInt("FilterItems" + (int)WebServiceManager.Backend, value ? 1 : 0);
                config.filterItems = value;
            }
        }

        public static GameDataBlob GameData { get; set; }

        static Queue<ProcessingMode> mProcessingModes;

        [NonSerialized]
        public static DelayRequestQueue delayRequestQueue;

        static Engine Instance;

        /// <summary>
        /// Static counter that is not reset by Restart or Reboot.
        /// </summary>
        static int uniqueID = 0;

        void Awake() {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 60;
            Instance = this;
            Bootstrap(ProcessingMode.LOADING);
        }

        void Update() {
            // Managers tick in list order, then queued delayed requests run. Both need a
            // successful Bootstrap, which sets the list and creates the queue.
            for (int i = 0; i < mActiveManagerList.Count; i++ ) {
                mActiveManagerList[i].Update();
            }
            delayRequestQueue.Update();
        }

        void FixedUpdate() {
            for (int i = 0; i < mActiveManagerList.Count; i++ ) {
                mActiveManagerList[i].FixedUpdate();
            }
        }

        void OnApplicationPause(bool pauseStatus) {
            for (int i = 0; i < mActiveManagerList.Count; i++ ) {
                mActiveManagerList[i].OnApplicationPause(pauseStatus);
            }
            EventManager.Invoke(GameEvent.OnGamePaused, pauseStatus);
        }

        void ArrangeManagerLists() {
            networkTask = new NetworkTaskManager();
            game = new SpaceGameManager();
            input = new InputManager();
            world = new WorldManager();
            screen = new ScreenManager();
            device = new DeviceManager();
            log = new LogManager();
            notification = new NotificationManager();


            mManagers[(int)ProcessingMode.LOADING] = new List<BaseManager>();
            // List order is the order Init uses. PROCESSING copies LOADING exactly, and GAME adds
            // game, world and notification, so moving along the queue never deinitializes a shared
            // manager.
            var lockedManagers = mManagers[(int)ProcessingMode.LOADING];
            lockedManagers.Add(device);
            lockedManagers.Add(log);
            lockedManagers.Add(networkTask);
            lockedManagers.Add(screen);
            lockedManagers.Add(input);

            mManagers[(int)ProcessingMode.PROCESSING] = new List<BaseManager>();
            var processingManagers = mManagers[(int)ProcessingMode.PROCESSING];
            processingManagers.AddRange(lockedManagers);

            mManagers[(int)ProcessingMode.GAME] = new List<BaseManager>();
            var gameManagers = mManagers[(int)ProcessingMode.GAME];
            gameManagers.AddRange(processingManagers);
            gameManagers.Add(game);
            gameManagers.Add(world);
            gameManagers.Add(notification);

            // Holds the LOADING managers plus game and world, but not notification. It is never
            // enqueued, so ProgressToNextMode never switches to it.
            mManagers[(int)ProcessingMode.SERVERRENDER] = new List<BaseManager>();
            var serverRenderManager = mManagers[(int)ProcessingMode.SERVERRENDER];
            serverRenderManager.AddRange(lockedManagers);
            serverRenderManager.Add(game);
            serverRenderManager.Add(world);


            // The queue's head is the current mode. After the two calls that reach GAME, a third
            // ProgressToNextMode empties the queue and its Peek throws.
            mProcessingModes = new Queue<ProcessingMode>();
            mProcessingModes.Enqueue(ProcessingMode.LOADING);
            mProcessingModes.Enqueue(ProcessingMode.PROCESSING);
            mProcessingModes.Enqueue(ProcessingMode.GAME);
        }

        bool Bootstrap(ProcessingMode mode = ProcessingMode.LOADING) {

            // EngineConfig must sit on the same GameObject; without it nothing is built.
            config = GetComponent<EngineConfig>();
            if (config == null) {
                return false;
            }

            ArrangeManagerLists();

            mCurrentProcessingMode = mode;

            mActiveManagerList = mManagers[(int)mCurrentProcessingMode];
            delayRequestQueue = new DelayRequestQueue();
            delayRequestQueue.init();
            // Added before Init, because Init looks SpaceStartup up with GetComponent to hand it
            // the current mode.
            gameObject.AddComponent<SpaceStartup>();
            Init();
            EventManager.Invoke(GameEvent.OnGameBooted, null);
            return true;
        }

        void Reboot() {
            Bootstrap(ProcessingMode.LOADING);

        }

        void Init(string initString = "") {
            foreach (BaseManager man in mActiveManagerList){
                // Managers that already report being initialized, such as those carried over from
                // the previous mode, are skipped.
                if (!man.IsInitialized()){
                    man.Init();
                }
            }
            GetComponent<SpaceStartup>().AddManagers(mCurrentProcessingMode);
        }

        void DeinitCurrentProcessingMode(ProcessingMode nextMode = ProcessingMode.GAME, bool forceDeinit = false) {
            if (mCurrentProcessingMode == nextMode) {
                Debug.LogError("Deinit error, wrong processing mode transition");
            }
            var nextmanagers = mManagers[(int)nextMode];
            foreach (BaseManager man in mActiveManagerList){
                // Only managers absent from the next mode's list are deinitialized, unless
                // forceDeinit is set. In the queued transitions every current manager is also in
                // the next list, so none is deinitialized.
                if (!nextmanagers.Contains(man) || forceDeinit){
                    man.Deinit();
                }
    	    }
            GetComponent<SpaceStartup>().Deinit(mCurrentProcessingMode);
        }

        void DeinitGame() {
            GetComponent<SpaceStartup>().DeinitGame();
            Destroy(GetComponent<SpaceStartup>());
            /* this should auto pop the active to processing, and thus active to game*/
            /* so game is the preferred active to deinit */
            for (int i = mManagers.Length - 1; i >= 0; i-- ) {
                for (int j = mManagers[i].Count - 1; j >= 0; j-- ) {
                    var man = mManagers[i][j];
                    if (man != null && man.IsInitialized()) {
                        man.Deinit();
                        man = null;
                    }
                }
                mManagers[i].Clear();
                mManagers[i] = null;
            }
            mProcessingModes.Clear();
            GameData = null;
        }

        public static void Reset() {
            EventManager.Invoke(GameEvent.OnGameRestarting, null);
            delayRequestQueue.addFrameRequest(Instance.Restart, 2);
        }

        void Restart() {
            MovementEffects.Timing.KillCoroutines();
            EventManager.ClearEvents();
            Instance.DeinitGame();
            Resources.UnloadUnusedAssets();
            // Destroy on SpaceStartup takes effect only at frame end. Booting in a later frame
            // therefore lets Init find just the newly added SpaceStartup.
            delayRequestQueue.addFrameRequest(Instance.Reboot, 2);
        }

        public static void AppWillTerminate()
        {
            CrashManager.Log("[Engine] App has been terminated");
            delayRequestQueue.addFrameRequest(Instance.TerminateApp, 2);
        }

        /// <summary>
        /// Ends all network tasks, then does Restart's teardown without clearing events or
        /// rebooting.
        /// </summary>
        void TerminateApp() {
            networkTask.EndAllTasks();
            MovementEffects.Timing.KillCoroutines();
            Instance.DeinitGame();
            Resources.UnloadUnusedAssets();
        }

        public static void AppDidEnterBackground()
        {
            CrashManager.Log("[Engine] User Has Entered Background");
        }

        public static int GetUniqueID() {
            // Returns the value before incrementing: 0, then 1, and so on. Past int.MaxValue it
            // wraps to negative, since C# arithmetic is unchecked by default.
            int retVal = uniqueID;
            uniqueID ++;
            return retVal;
        }

        public static void ProgressToNextMode() {
            // Example: after boot the queue is LOADING, PROCESSING, GAME. One call dequeues
            // LOADING, peeks PROCESSING, deinitializes nothing, initializes any uninitialized
            // managers and raises OnGameLoadingEnded.
            mProcessingModes.Dequeue();

            var peek = mProcessingModes.Peek();
			
            Instance.DeinitCurrentProcessingMode(peek);

            mCurrentProcessingMode = peek;
            mActiveManagerList = mManagers[(int)mCurrentProcessingMode];
            Instance.Init();
			
            Resources.UnloadUnusedAssets();
            Instance.InvokeEvents(mCurrentProcessingMode);
		}

        private void InvokeEvents(ProcessingMode mode) {
            // LOADING raises no event, and SERVERRENDER raises the same event as GAME.
            if (mode == ProcessingMode.GAME || mode == ProcessingMode.SERVERRENDER) {
                EventManager.Invoke(GameEvent.OnGameLoaded, null);
            } else if (mode == ProcessingMode.PROCESSING) {
                EventManager.Invoke(GameEvent.OnGameLoadingEnded, null);
            }
        }
    }
}
