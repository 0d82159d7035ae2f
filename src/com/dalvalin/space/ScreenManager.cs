/*
 * Owns the UI canvas and full-screen navigation. Init builds the canvas and camera and keeps
 * screen and overlay instances in name-keyed maps. Transition pushes a screen, its data and its
 * open callback onto three parallel stacks and activates it. OnBackPressed pops the top screen and
 * reopens the one below with its saved data, or asks for confirmation before leaving the app at
 * the root. Screens load from Resources on first use and are destroyed or hidden on close,
 * depending on their cache setting, while the game-boot and game-loaded events drive the first
 * transitions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class ScreenManager : BaseManager 
	{
        private const string DEBUG_OVERLAY_NAME = "DebugOverlay";

		public static event Action<UIScreen> OnScreenChanged;
		public const string HOME_SCREEN_NAME = "ChallengeFeedScreen";
		public const string LOADING_SCREEN_NAME = "LoadingScreen";
		
		public static ScreenManager Instance;
		private CanvasLayers canvasLayers;
		GameObject mOpenScreen;

		Dictionary<string, GameObject> screenMap = new Dictionary<string, GameObject>();
		Dictionary<string, GameObject> overlayMap = new Dictionary<string, GameObject>();

		/// <summary>
		/// These three stacks are pushed and popped together, so the same depth in each holds one
		/// screen, the data it was opened with and its open callback.
		/// </summary>
		Stack<object> dataStack = new Stack<object>();
		Stack<UIScreen> screenStack = new Stack<UIScreen>();
		Stack<Action<UIScreen>> actionStack = new Stack<Action<UIScreen>>();
		
		public UIScreen OpenScreen
        {
			get { return mOpenScreen.GetComponent<UIScreen>(); }
		}

		public bool CanGoBack
        {
			// True only when a screen lies below the current one; a single root screen cannot go
			// back.
			get { return screenStack != null && screenStack.Count > 1; }
        }

		void RaiseOnScreenChanged(UIScreen screen)
		{
			if(OnScreenChanged != null)
			{
				CrashManager.Log("[ScreenManager] RaiseOnScreenChanged - " + screen.ToString() + " Uptime:" + Time.realtimeSinceStartup + " seconds");
				OnScreenChanged(screen);
			}
		}

		public override void Init ()
		{
            if (Instance != null)
            {
                Debug.LogError("DUPLICATE MANAGER ERROR " + this);
                return;
            }

            Instance = this;

			InitCamera();
           
            GameObject canvasPrefab = Resources.Load<GameObject>("UI/Prefabs/Canvas");
            if (canvasPrefab == null)
            {
                Debug.LogError("[ScreenManager] Error - Could not find 'Canvas' prefab");
                return;
            }

            GameObject canvas = UnityEngine.Object.Instantiate(canvasPrefab) as GameObject;
            canvas.name = canvasPrefab.name;
            canvasLayers = canvas.GetComponent<CanvasLayers>();

            // Every screen listed on the canvas is instantiated and initialised up front, then
            // hidden, so later transitions find it already in screenMap.
            List<GameObject> screenPrefabs = canvasLayers.screenList.list;
            for (int i = 0; i < screenPrefabs.Count; i++)
            {
                GameObject screenObject = loadScreen(screenPrefabs[i]);
                screenObject.SetActive(false);
            }
            
            List<GameObject> overlayPrefabs = canvasLayers.overlayList.list;
            for (int i = 0; i < overlayPrefabs.Count; i++)
            {
                GameObject overlay = Util.AddChild(canvasLayers.overlay, overlayPrefabs[i]);
                overlayMap.Add(overlay.name, overlay);
            }

            EventManager.AddListener(GameEvent.OnGameLoaded, HandleOnGameLoaded);
            EventManager.AddListener(GameEvent.OnGameBooted, HandleOnGameBooted);

			// Forces a layout pass so the freshly added screens and overlays have computed sizes.
			Canvas.ForceUpdateCanvases();

			base.Init();
		}

		void InitCamera()
        {
			GameObject mainCameraPrefab = null;
			mainCameraPrefab = Resources.Load<GameObject>("World/Prefabs/Main Camera");
			if (mainCameraPrefab == null)
			{
				Debug.LogError("[SpaceGameManager] Error - Could not find 'Main Camera' prefab");
				return;
			}
			GameObject instantiated = UnityEngine.Object.Instantiate(mainCameraPrefab);
			Camera camera = instantiated.GetComponent<Camera>();

			if (camera != null)
			{
                Engine.game.SetMainCamera(camera);
            }
		}
		
		public override void Deinit()
		{
			EventManager.RemoveListener(GameEvent.OnGameLoaded, HandleOnGameLoaded);
			EventManager.RemoveListener(GameEvent.OnGameBooted, HandleOnGameBooted);

			OnScreenChanged = null;
            GameObject canvasGo = canvasLayers.gameObject;
			// Destroying the canvas also removes every screen and overlay instance parented under
			// it.
			UnityEngine.Object.DestroyImmediate(canvasGo);

			UnityEngine.Object.Destroy(Engine.game.GetMainCamera().gameObject);

			canvasLayers = null;
			Instance = null;
			
			base.Deinit();
		}
		
		void HandleOnGameLoaded(System.Object o)
		{
            if (Engine.CurrentProcessingMode == Engine.ProcessingMode.SERVERRENDER)
            {
                return;
            }

			//we have data so we are going to go to the Home screen
			if (!TutorialManager.ShowNufDesign)
			{
                // The home screen opens only when TutorialManager.ShowNufDesign is false;
                // otherwise no transition happens here.
                Transition(HOME_SCREEN_NAME, null);
            }
		}

		void HandleOnGameBooted(System.Object o)
		{
			Transition(LOADING_SCREEN_NAME);
		}
		
		/// <summary>
		/// Transition the specified screenName, o and OnOpen.
		/// </summary>
		/// <param name="screenName">Screen name.</param>
		/// <param name="o">O.</param>
		/// <param name="OnOpen">On open.</param>
		public void Transition(string screenName, System.Object o = null , Action<UIScreen> OnOpen = null)
		{
            // In SERVERRENDER mode no screen is opened or stacked.
            if (Engine.CurrentProcessingMode == Engine.ProcessingMode.SERVERRENDER)
            {
                return;
            }
            GameObject obj = GetScreen(screenName);

            // Transitioning to the screen already open pushes no stack entry; the screen takes the
            // new data itself through TransitionToSelf.
            if (mOpenScreen == obj)
            {
                UIScreen uiScreen = obj.GetComponent<UIScreen>();
                uiScreen.TransitionToSelf(o);
                return;
            }

            if (mOpenScreen != null)
            { 
                mOpenScreen.SetActive(false);
            }

            UIScreen open = obj.GetComponent<UIScreen>();
            // A screen registered in the footer map acts as a root: every stacked screen is closed
            // and the stacks are emptied, so the back stack restarts from it.
            if (Footer.Instance.screenMap.ContainsKey(open.name))
            {
                while (screenStack.Count > 0)
                {
                    CloseCurrent();
                }
                screenStack.Clear();
                dataStack.Clear();
                actionStack.Clear();
                // The target is fetched again because closing may have destroyed it: a NeverCache
                // screen that was on the stack is removed from screenMap, and GetScreen then loads
                // a fresh instance.
                obj = GetScreen(screenName);
                open = obj.GetComponent<UIScreen>();
            }

            screenStack.Push(open);
            dataStack.Push(o);
            actionStack.Push(OnOpen);

            Open(obj, o, true, OnOpen);

            // Runs after every transition so assets released by closed or destroyed screens can be
            // freed.
            Resources.UnloadUnusedAssets();

        }

		
		void Open(GameObject obj, object o, bool open, Action<UIScreen> OnOpen = null)
		{
			mOpenScreen = obj;

			UIScreen openScreen = mOpenScreen.GetComponent<UIScreen>();
			mOpenScreen = openScreen.gameObject;
			openScreen.gameObject.SetActive(true);
			openScreen.SetData(o);
			// open() runs only on forward transitions; going back passes false, so the screen
			// returned to gets its data again without rerunning its opening logic.
			if(open)
            {
				openScreen.open();
            }
            
            // Moving the screen to the last sibling position draws it above the other screens.
            mOpenScreen.transform.SetAsLastSibling();

			RaiseOnScreenChanged(openScreen);

			if (OnOpen != null)
			{
				OnOpen(openScreen);
			}

            EventManager.Invoke(GameEvent.OnScreenChanged, openScreen.name);
        }

		void CloseCurrent()
        {
			UIScreen current = screenStack.Pop();
			dataStack.Pop();
			actionStack.Pop();
			
			if (current == null)
            {
                return;
            }
            
            current.close();

            // NeverCache screens are destroyed and dropped from screenMap, so the next visit loads
            // the prefab again; other settings just hide the instance for reuse.
            if (current.cacheSetting == CacheSetting.NeverCache)
            {
                DestroyScreen(current.gameObject.name);
        }
            else
            {
                current.gameObject.SetActive(false);
		}
		}

        public string getFilePath()
        {
            return "UI/Prefabs/Screens/";
        }

		/// <summary>
		/// Toggles the overlay.
		/// </summary>
		/// <param name="s">S.</param>
		public void ToggleOverlay(string s)
        {
			GameObject go = GetOverlay(s);
			if (go != null)
				go.SetActive(!go.activeSelf);
			
		}

		public void SetOverlay(string s, bool b)
        {
			SafeSet.SafeSetActive(GetOverlay(s), b);
		}
		
		/// <summary>
		/// Gets the overlay given a name
		/// </summary>
		/// <returns>The overlay.</returns>
		/// <param name="s">overlay name</param>
		public GameObject GetOverlay(string s)
        {
			GameObject obj = null;
			overlayMap.TryGetValue(s, out obj);
            // An overlay not yet in the map is loaded from the Overlays resource folder on first
            // request, then cached under its instance name.
            if (obj == null)
            {
                GameObject prefab = Resources.Load<GameObject>("UI/Prefabs/Overlays/" + s);
                obj = Util.AddChild(canvasLayers.overlay, prefab);
                overlayMap.Add(obj.name, obj);
            }

			return obj;	
		}

		public void OnBackPressed() 
		{
			UIScreen current = screenStack.Peek();

			// The current screen handles the back press first; when its handler returns true, the
			// press is consumed.
			if (current.OnBackPressedHandler())
			{
				return;
			}
							
			// has a screen to go back to
		    if (screenStack.Count > 1)
            {
                CloseCurrent();

                UIScreen back = screenStack.Peek();
				// The screen below is reopened with its saved data, but with no open callback and
				// without calling open().
				Open(back.gameObject, dataStack.Peek(), false, null);
            }
		    else              
		    {
			    Action quit = QuitApplication;
                // The combined delegate runs QuitApplication first and then dismisses the popup.
                quit += PopupManager.Instance.DismissPopup;
                PopupManager.Instance.QueuePopup("GenericPopup", obj =>
                {
                    GenericPopup popup = obj as GenericPopup;
                    popup.SetData(
                        new GenericPopup.Message()
                        {
                            title = "ARE YOU SURE?",
                            text = string.Empty,
                            boldText = "Do you want to leave Design Home?",
                            buttonDatas = new GenericButton.Data[]
                            {
                                new GenericButton.Data("NO", () =>
                                {
                                    PopupManager.Instance.DismissPopup();
                                    // Both answers clear the input's back-button override.
                                    Engine.input.backButtonOverride = null;
                                }),
                                new GenericButton.Data("YES", () =>
                                {
                                    Engine.input.backButtonOverride = null;
                                    quit();
                                })
                            }
                        });
                });
		    }
		}

        public void QuitApplication()
        {
            try
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // Sends the Android task to the background rather than ending the process; off
                // Android the call throws and only a warning is logged.
                activity.Call<bool>("moveTaskToBack", true);
            }
            catch
            {
                Debug.LogWarning("Unable to quit!");
            }
        }

        public void ToggleCanvas(bool active = false)
        {
            canvasLayers.gameObject.SetActive(active);
        }
		
			/// <summary>
			/// Gets the screen default is to load, alternate is to create
			/// </summary>
			/// <returns>The screen.</returns>
			/// <param name="screenName">Screen name.</param>
        public GameObject GetScreen(string screenName)
        {
            GameObject obj = null;
            if (screenMap.ContainsKey(screenName))
            {
                obj = screenMap[screenName];
            }
            else
            {
                obj = loadScreen(screenName);
            }

            return obj;
        }

        private GameObject loadScreen(string screenName)
        {
            if (screenMap.ContainsKey(screenName))
            {
                Debug.LogWarning("Attempt to load screen already in map");
                return screenMap[screenName];
        }

            GameObject prefab = Resources.Load(getFilePath() + screenName) as GameObject;
            return loadScreen(prefab);
        }

        private GameObject loadScreen(GameObject prefab)
		{
            // A screen already in screenMap is returned as it is, with a warning, so each name
            // maps to one instance.
            if (screenMap.ContainsKey(prefab.name))
            {
                Debug.LogWarning("Attempt to load screen already in map");
                return screenMap[prefab.name];
            }

            GameObject go = Util.AddChild(canvasLayers.screens, prefab);
            // The layout is rebuilt before init so the screen's RectTransform sizes are settled
            // when it initialises.
            LayoutRebuilder.ForceRebuildLayoutImmediate(go.transform as RectTransform);

            UIScreen screen = go.GetComponent<UIScreen>();
            screen.init();
            // Keyed by prefab name; loading by name gives the same key because a Resources asset's
            // name is its file name.
            screenMap[prefab.name] = go;
            return go;
        }

        private void DestroyScreen(string screenName)
        {
            // The lookup uses the instance's gameObject name, so an entry is removed only when
            // that name matches its prefab-name key.
            if (screenMap.ContainsKey(screenName))
            {
                GameObject go = null;
                if (screenMap.TryGetValue(screenName, out go))
                {
                    screenMap.Remove(screenName);
                    UnityEngine.Object.Destroy(go);
                }
            }
		}
	}
}
