/*
 * Builds an in-game debug panel from static registries of named buttons, sliders, toggles and
 * labels grouped into categories, and pairs it with a text console. Any code can register controls
 * through the static Add methods. Awake registers the built-in set, Start shows the first
 * category, and SetCategory rebuilds the panel's children from the registries whenever the
 * category changes. The console mirrors Unity log messages into a bounded text buffer. It runs
 * typed input either as a registered command or, for text shaped like Class.Method(args), as a
 * reflective call on a static method or on a type's static Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space {
    public class DebugOverlay : MonoBehaviour {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; ToggleDebug and Output check it for null, so with
        /// no overlay they leave the panel alone.
        /// </summary>
        public static DebugOverlay Instance = null;

        /// <summary>
        /// Each prefab must carry the matching Debug* component, since the instance Add methods
        /// fetch it with GetComponent right after instantiating it under container.
        /// </summary>
        public GameObject buttonPrefab;
        public GameObject sliderPrefab;
        public GameObject togglePrefab;
        public GameObject labelPrefab;

        /// <summary>
        /// Parent of the current category's controls; SetCategory destroys all of its children
        /// before rebuilding.
        /// </summary>
        public Transform container;
        public Text categoryLabel;
        public InputField inputField;
        public Text outputLabel;
        public RectTransform outputContainer;
        /// <summary>
        /// Index into the sorted category keys, kept in range by NextCategory and PreviousCategory.
        /// </summary>
        int currentCategory;

        /// <summary>
        /// Holds whether Return went down on the previous frame, so Update skips a press reported
        /// on two consecutive frames.
        /// </summary>
        bool enterButtonDown;

        /// <summary>
        /// Shared console text: Output appends to it and trims it, and the Clear Console button
        /// empties it.
        /// </summary>
        static StringBuilder logStringBuilder = new StringBuilder();

        /// <summary>
        /// Keyed by lower-cased command name, so the first typed word matches regardless of case.
        /// </summary>
        static Dictionary<string, Action<string>> commands = new Dictionary<string, Action<string>>();
        /// <summary>
        /// Each control registry is keyed by display name, which is also the label text and the key
        /// into debugTypes.
        /// </summary>
        static Dictionary<string, UnityEngine.Events.UnityAction<float>> sliders = new Dictionary<string, UnityEngine.Events.UnityAction<float>>();
        static Dictionary<string, UnityEngine.Events.UnityAction> buttons = new Dictionary<string, UnityEngine.Events.UnityAction>();
        static Dictionary<string, UnityEngine.Events.UnityAction<bool>> toggles = new Dictionary<string, UnityEngine.Events.UnityAction<bool>>();

        /// <summary>
        /// Optional per-toggle delegates, read each time the toggle is built; toggles without one
        /// start switched on.
        /// </summary>
        static Dictionary<string, Func<bool>> toggleInitialValues = new Dictionary<string, Func<bool>>();
        /// <summary>
        /// Maps a button name to a colour name that must exist in colorDict when the button is
        /// built, or the lookup there throws.
        /// </summary>
        static Dictionary<string, string> buttonColors = new Dictionary<string, string>();
        static Dictionary<string, Color> colorDict = new Dictionary<string, Color>();

        static Dictionary<string, Func<string>> labels = new Dictionary<string, Func<string>>();

        /// <summary>
        /// Category name to the control names in registration order; controls registered without a
        /// category share the key "\0".
        /// </summary>
        static SortedList<string, List<string>> categories = new SortedList<string, List<string>>();
        /// <summary>
        /// One name-to-control-type map for all four kinds, so a name may belong to only one kind.
        /// A second kind reusing a name passes its own duplicate check, but then throws in
        /// debugTypes.Add.
        /// </summary>
        static Dictionary<string, Type> debugTypes = new Dictionary<string, Type>();
        /// <summary>
        /// Starting value of each slider, applied every time the slider is built.
        /// </summary>
        static Dictionary<string, float> debugValues = new Dictionary<string, float>();
        /// <summary>
        /// Built in Awake; routes a control type to the instance overload that instantiates its
        /// prefab.
        /// </summary>
        Dictionary<Type, Action<string>> actionMap;
        /// <summary>
        /// Prefixes tried in order by TryCommand, each prepended to the typed class name exactly as
        /// written.
        /// </summary>
        static string[] places = new string[3]{ string.Empty, "com.dalvalin.space.", "System" };
        /// <summary>
        /// Messages starting with any of these are kept out of the console buffer.
        /// </summary>
        static string[] ignoreLogPrefix = {
            "PIXLOG",
            "Failed to load GpuProgram",
            "GpuProgram creation error",
            "Shader",
        };

        /// <summary>
        /// Publishes the instance, then registers the built-in controls. If the canvas prefab
        /// cannot be loaded, it logs and returns before actionMap is built, so none of the
        /// registrations below run.
        /// </summary>
        void Awake() {
            Instance = this;

            GameObject prefab = Resources.Load<GameObject>("UI/Prefabs/Canvas");

            if (prefab == null) {
                Debug.LogError("[ScreenManager] Error - Could not find 'Canvas' prefab");
                return;
            }

            actionMap = new Dictionary<Type, Action<string>> {
                {typeof(DebugButton), AddButton},
                {typeof(DebugSlider), AddSlider},
                {typeof(DebugToggle), AddToggle},
                {typeof(DebugLabel), AddLabel}
            };

            // These keys are the only colour names accepted by the color argument of AddButton.
            colorDict["red"] = GameConstants.Colors.SaleRed;
            colorDict["blue"] = GameConstants.Colors.FacebookBlue;
            colorDict["green"] = GameConstants.Colors.OwnedGreen;
            colorDict["purple"] = GameConstants.Colors.OptionalPurple;

            AddButton( "PrintMemoryUsage", () => PrintMemoryUsage() );
            AddButton( "UnloadResources", () => Resources.UnloadUnusedAssets() );
            AddButton( "Restart Game", () => {
                PixlogManager.Instance.SetUserID( string.Empty );
                Engine.Reset();
            } );
            AddButton( "Clear Console", () => {
                // Emptying the buffer and then logging leaves "Cleared!" as the console's only
                // line, because Output receives that log.
                logStringBuilder.Remove(0, logStringBuilder.Length);
                Debug.Log( "Cleared!" );
            } );

            // Asset Bundles
            AddButton( "Asset Bundles", "Clear Asset Bundle Cache", () => Caching.CleanCache() );
            AddButton( "Asset Bundles", "Clear Local Image Cache", () => GameCache.ClearDiskCache() );
            AddButton( "Asset Bundles", "Force Fix Material", () => {
                AssetManager.forceFixMaterial = !AssetManager.forceFixMaterial;
                Debug.Log( "force fix : " + AssetManager.forceFixMaterial );
            });

            AddButton( "Demo", "Force Get Products", () => {
                IAPManager.Instance.ForceGetProducts();
            });
            AddButton( "Demo", "Download DEMO furnitureData", () => {
                Timing.RunCoroutine(LoadingManager.Instance.DownloadData("demo_furnituredata.json", "data"));
            });
            AddButton( "Demo", "Download DEMO Manifest", () => {
                Timing.RunCoroutine(LoadingManager.Instance.DownloadBinaryData(Util.GetPlatformNameForCMS(), Util.GetPlatformNameForCMS()));
            });
            AddButton( "Demo", "Delete DEMO furnitureData", () => {
                // File.Delete does not throw for a missing file; other IO failures are caught and
                // logged so the handler finishes.
                try {
                    System.IO.File.Delete(Application.persistentDataPath + "/Data/demo_furnituredata.json");
                } catch( System.Exception e ) {
                    Debug.Log( e.Message );
                }
            });
            AddButton( "Demo", "Download ALL thumbnails", () => {
                Timing.RunCoroutine(DownloadAllThumbnails());
            });

            AddButton( "Demo", "Delete DEMO manifest", () => {
                // Unlike the furnitureData delete above, an exception here is not caught and
                // propagates out of the button handler.
                System.IO.File.Delete(Application.persistentDataPath + "/Data/" + Util.GetPlatformNameForCMS());
            });

            // No initial-state delegate is given, so this toggle is shown switched on each time it
            // is built, whatever mUseScreenCapture holds.
            AddToggle( "SwitchScreenCapture", (enabled) => {
                var imageEffect = Engine.game.GetImageEffectExporter();
                imageEffect.mUseScreenCapture = enabled;
            });
            
            AddLabel("Backend", () => {
                // Reads the stored pref on each evaluation and casts the integer to the Backend
                // enum; a missing pref reads as 0.
                return ((GameConstants.Backend)PlayerPrefs.GetInt("backend")).ToString();
            });
            AddButton("Toggle Backend Pref", () => {
                // Advances to the next backend and wraps: with three URLs, a stored 2 becomes 3 %
                // 3 = 0.
                int index = PlayerPrefs.GetInt("backend") + 1;
                index %= GameConstants.BackendUrl.Urls.Length;
                WebServiceManager.mInstance.SetBackendIndex(index);
            });

            AddLabel("Showing All Items:", () => 
                {
                    // Shows the inverse of FilterItems, so true means filtering is off.
                    return (!Engine.FilterItems).ToString();
                }
            );

            AddButton("Toggle Showing All Items", () => {
                Engine.FilterItems = !Engine.FilterItems;
            });

            // These names are also registry keys, so they must stay unique across all categories,
            // not just within Notification.
            AddButton("Notification", "_MatchBadgeNumber", () => {
                Engine.notification.mEnableBadgeNumer = !Engine.notification.mEnableBadgeNumer;
                Debug.Log("notification badge number match : " + Engine.notification.mEnableBadgeNumer);
            });
            AddButton("Notification", "_Allowance", () => {
                Engine.notification.ScheduleNotification(NotificationType.ALLOWANCE);
            });
            AddButton("Notification", "_Voting Complete", () => {
                Engine.notification.ScheduleNotification(NotificationType.VOTING_COMPLETE);
            });
            AddButton("Notification", "_We miss you 3", () => {
                Engine.notification.ScheduleNotification(NotificationType.MISSING_YOUR_DESIGN_3);
            });
            AddButton("Notification", "_We miss you 14", () => {
                Engine.notification.ScheduleNotification(NotificationType.MISSING_YOUR_DESIGN_14);
            });
            AddButton("Notification", "_We miss you 28", () => {
                Engine.notification.ScheduleNotification(NotificationType.MISSING_YOUR_DESIGN_28);
            });
            AddButton("Notification", "_Series Begin", () => {
                Engine.notification.ScheduleNotification(NotificationType.SERIES_BEGIN);
            });
            AddButton("Notification", "_Challenge is ending", () => {
                Engine.notification.ScheduleNotification(NotificationType.STARTED_CHALLENGE_ENDING);
            });
            AddButton("Notification", "_Cancel ending", () => {
                Engine.notification.CancelNotification(NotificationType.STARTED_CHALLENGE_ENDING);
            });
            AddToggle("Notification", "_Enable Notification", (enabled) =>
            {
                Engine.notification.SetNotificationEnabled(enabled);
            });
            AddButton("Notification", "_Notification Enabled", () =>
            {
                Debug.Log(Engine.notification.NotificationEnabled());
                Debug.Log("Daily allowance hour : " + Engine.notification.mDailyAllowanceHour 
                    + " \nDaily allowance spread : " + Engine.notification.mDailyAllowanceSpread 
                    + " \nVoting finished delay : " + Engine.notification.mVotingFinishedDelay
                    + " \nVoting finished spread : " + Engine.notification.mVotingFinishedSpread
                    + " \nEnable badges : " + Engine.notification.mEnableBadges
                    + " \nDaily allowance send at : " + Engine.notification.mDailyAllowanceSendTime);
            });

            // Starts at 1. Building the slider sets its value after attaching the listener, so
            // showing this category can write that stored value back to Time.timeScale.
            AddSlider("Time Scale", (timeScale) => {
                    Time.timeScale = timeScale;
            }, 1);
        }

        /// <summary>
        /// MEC coroutine that queues three thumbnail sizes per available item while keeping the
        /// network queue short. Before each item it polls every 0.1 seconds until at most three
        /// tasks are active, then adds three more, so up to six can be active at once.
        /// </summary>
        IEnumerator<float> DownloadAllThumbnails() {
            List<FurnitureData> itemData = ItemManager.availableItems;
            int numItems = itemData.Count();
            // Runs per finished download and updates the instance counters. The expected total is
            // three per item; for example, 40 items give 120. Nothing resets the counters, so a
            // second run continues from the first run's totals.
            NetworkTaskManager.NetworkTaskCallback taskCallback = (task) => {
                progressCount++;
                if (task.condition == NetworkTaskCondition.Succeed) {
                    successCount++;
                } else {
                    failCount++;
                }
                Debug.Log("progress: success: " + successCount + " fail: " + failCount + " total: " + (numItems * 3));
            };
            var remotePath = "http://thumbnails-stage.example/";
            for( var i = 0; i < numItems; i++) {
                while(Engine.networkTask.GetNumActiveTasks() > 3) {
                    yield return Timing.WaitForSeconds(0.1f);
                }
                // Each item yields thumbnails/<fileName>_icon_128.png, _256.png and _512.png. The
                // same relative name is used in the URL and as the last argument, beside the
                // persistent-data folder.
                var baseName = "thumbnails/" + itemData[i].fileName + "_icon";
                var name128 = baseName + "_128.png";
                var name256 = baseName + "_256.png";
                var name512 = baseName + "_512.png";
                Engine.networkTask.addDownload(remotePath + name128, taskCallback, 0, string.Empty, 0f, 5f, true, Application.persistentDataPath + "/" , name128);
                Engine.networkTask.addDownload(remotePath + name256, taskCallback, 0, string.Empty, 0f, 5f, true, Application.persistentDataPath + "/" , name256);
                Engine.networkTask.addDownload(remotePath + name512, taskCallback, 0, string.Empty, 0f, 5f, true, Application.persistentDataPath + "/" , name512);
            }
        }

        int progressCount = 0;
        int successCount = 0;
        int failCount = 0;

        /// <summary>
        /// Shows the first category in sorted key order; categories.Keys[0] throws if nothing has
        /// been registered. Then starts mirroring log messages into the console.
        /// </summary>
        private void Start() {
            SetCategory(0);
            Application.logMessageReceived += Output;
        }
        /// <summary>
        /// Return submits the field's text and puts focus back in the field for the next command.
        /// </summary>
        private void Update() {
            if (Input.GetKeyDown(KeyCode.Return) && !enterButtonDown) {
                TryCommand(inputField.text);
                Instance.inputField.ActivateInputField();

            }
            enterButtonDown = Input.GetKeyDown(KeyCode.Return);
        }
        /// <summary>
        /// Unhooks the log callback and empties the control registries, so a later overlay can
        /// re-register the same names without duplicate-key errors. buttonColors and colorDict are
        /// not cleared here; colorDict is refilled by the next Awake.
        /// </summary>
        private void OnDestroy() {
            Application.logMessageReceived -= Output;
            commands.Clear();
            sliders.Clear();
            buttons.Clear();
            toggles.Clear();
            labels.Clear();
            toggleInitialValues.Clear();
            categories.Clear();
            debugTypes.Clear();
            debugValues.Clear();
            Instance = null;
        }

        /// <summary>
        /// Registering a name again replaces the earlier action instead of logging an error. Only
        /// the first typed word is looked up, so a name containing a space can never match.
        /// </summary>
        public static void AddCommand(string commandName, System.Action<string> action) {
            commands[commandName.ToLower()] = action;
        }

        public static void AddLabel( string name, Func<string> action ) {
            // Registers into the unnamed "\0" category.
            AddLabel("\0", name, action);
        }

        /// <summary>
        /// A duplicate name is rejected with an error and leaves every registry untouched.
        /// Registering only records data; the control appears when SetCategory next builds its
        /// category.
        /// </summary>
        public static void AddLabel( string category, string name, Func<string> action ) {
            if (!labels.ContainsKey(name)) {
                labels.Add(name, action);
                debugTypes.Add(name, typeof(DebugLabel));

                if( !categories.ContainsKey(category)) {
                    categories.Add(category, new List<string>());
                }
                categories[category].Add(name);

            } else {
                Debug.LogError("button key already exists " + name);                
            }
        }

        public static void AddButton(string name, UnityEngine.Events.UnityAction action, string color = null) {
            AddButton("\0", name, action, color);
        }

        /// <summary>
        /// Stores only the colour name; it is resolved against colorDict when the button is built.
        /// </summary>
        public static void AddButton(string category, string name, UnityEngine.Events.UnityAction action, string color = null) {
            if (!buttons.ContainsKey(name)) {
                buttons.Add(name, action);
                debugTypes.Add(name, typeof(DebugButton));

                if( !categories.ContainsKey(category)) {
                    categories.Add(category, new List<string>());
                }
                categories[category].Add(name);

                if ( color != null ) {
                    buttonColors[name] = color;
                }

            } else {
                Debug.LogError("button key already exists " + name);                
            }
        }

        public static void AddSlider( string name, UnityEngine.Events.UnityAction<float> action, float value = 0) {
            AddSlider( "\0", name, action, value );
        }

        /// <summary>
        /// The value is stored in debugValues and becomes the slider's starting position each time
        /// its category is shown.
        /// </summary>
        public static void AddSlider( string category, string name, UnityEngine.Events.UnityAction<float> action, float value = 0) {
            if (!sliders.ContainsKey(name)) {
                sliders.Add(name, action);
                debugTypes.Add(name, typeof(DebugSlider));
                debugValues.Add (name, value);

                if( !categories.ContainsKey(category)) {
                    categories.Add(category, new List<string>());
                }
                categories[category].Add(name);
            } else {
                Debug.LogError("key already exists " + name);                
            }
        }
        public static void AddToggle(string name, UnityEngine.Events.UnityAction<bool> action, Func<bool> InitialState = null) {
            AddToggle( "\0", name, action, InitialState);
        }
        /// <summary>
        /// InitialState is stored only when given. It is invoked on every build of the category, so
        /// the toggle reflects the state at that moment.
        /// </summary>
        public static void AddToggle(string category, string name, UnityEngine.Events.UnityAction<bool> action, Func<bool> InitialState = null) {
            if (!toggles.ContainsKey(name)) {
                toggles.Add(name, action);
                debugTypes.Add(name, typeof(DebugToggle));

                if( !categories.ContainsKey(category)) {
                    categories.Add(category, new List<string>());
                }
                categories[category].Add(name);

                if (InitialState != null) {
                    toggleInitialValues.Add(name, InitialState);
                }

            } else {
                Debug.LogError("toggle key already exists " + name);                
            }
        }
        /// <summary>
        /// Rebuilds the panel for the category at categoryIndex in the SortedList's key order. Old
        /// children are gathered first and then destroyed. Each registered name is then built, in
        /// registration order, by the instance method actionMap picks for its type. An index
        /// outside 0..Count-1 throws from Keys.
        /// </summary>
        private void SetCategory(int categoryIndex) {
            string categoryKey = categories.Keys[categoryIndex];
            categoryLabel.text = categoryKey;
            List<string> buttonTypes = categories[categoryKey];

            List<GameObject> childObjects = new List<GameObject>();

            foreach (Transform child in container) {
                childObjects.Add(child.gameObject);
            }
            childObjects.ForEach( child => Destroy(child) );
            for (int i = 0; i < buttonTypes.Count; i++) {
                var key = buttonTypes[i];
                Type t = debugTypes[key];
                actionMap[t].Invoke(key);
            }
        }

        /// <summary>
        /// Hands the registered delegate itself to DebugLabel, so the shown value comes from that
        /// delegate rather than a fixed string; the name must already be in labels.
        /// </summary>
        public void AddLabel( string s ) {
            var obj = Util.AddChild(container, labelPrefab).transform;
            DebugLabel debugLabel = obj.GetComponent<DebugLabel>();
            debugLabel.SetText = labels[s];
            debugLabel.nameLabel.text = s;
        }
        /// <summary>
        /// Wires the registered action through SafeSet. When a colour was registered, it recolours
        /// the image but keeps the prefab's alpha; a half-transparent prefab stays at alpha 0.5
        /// under the new tint.
        /// </summary>
        public void AddButton(string s) {
            var obj = Util.AddChild(container, buttonPrefab).transform;
            DebugButton debugButton = obj.GetComponent<DebugButton>();
            SafeSet.AddListener(debugButton.button, buttons[s]);
            debugButton.nameLabel.text = s;
            if ( buttonColors.ContainsKey(s) ) {
                // preserve alpha channel
                Color origColor = debugButton.image.color;
                Color color = colorDict[ buttonColors[s] ];
                color.a = origColor.a;
                debugButton.image.color = color;
            }
        }
        /// <summary>
        /// The listener is attached before the stored value is applied. A value that differs from
        /// the prefab's default therefore raises onValueChanged and runs the action during the
        /// build.
        /// </summary>
        public void AddSlider(string s) {
            var obj = Util.AddChild(container, sliderPrefab).transform;
            DebugSlider debugSlider = obj.GetComponent<DebugSlider>();
            debugSlider.slider.onValueChanged.AddListener(sliders[s]);
            debugSlider.nameLabel.text = s;
            debugSlider.slider.value = debugValues[s];
        }
        /// <summary>
        /// Sets isOn before attaching the listener, so applying the initial state never calls the
        /// action; only later changes do.
        /// </summary>
        public void AddToggle(string s) {
            var obj = Util.AddChild(container, togglePrefab).transform;
            DebugToggle debugToggle = obj.GetComponent<DebugToggle>();
            if (toggleInitialValues.ContainsKey(s)) {
                debugToggle.toggle.isOn = toggleInitialValues[s].Invoke();
            } else {
                debugToggle.toggle.isOn = true;
            }
            debugToggle.toggle.onValueChanged.AddListener(toggles[s]);
            debugToggle.nameLabel.text = s;
        }
        /// <summary>
        /// Wraps forward: with 4 categories, index 3 becomes 4 % 4 = 0.
        /// </summary>
        public void NextCategory() {
            currentCategory++;
            currentCategory %= categories.Count;
            SetCategory(currentCategory);
        }
        /// <summary>
        /// Wraps backward: from index 0 it goes to Count - 1.
        /// </summary>
        public void PreviousCategory() {
            currentCategory--;
            if (currentCategory < 0) {
                currentCategory = categories.Count - 1;
            }
            SetCategory(currentCategory);
        }
        /// <summary>
        /// Only hides the panel. Registrations and the console buffer remain, and Output keeps
        /// appending while hidden because its callback stays hooked until OnDestroy.
        /// </summary>
        public void Close() {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Flips the shared instance's visibility and focuses its input field; with no instance it
        /// does nothing.
        /// </summary>
        public static void ToggleDebug() {
            if (Instance != null) {

                Instance.gameObject.SetActive(!Instance.gameObject.activeSelf);
                Instance.inputField.ActivateInputField();
            }
        }
        /// <summary>
        /// Same call as pressing Return in Update, but without the repeat guard or re-focusing the
        /// field.
        /// </summary>
        public void OnPromptEnterPressed() {
            TryCommand(inputField.text);
        }
        public void OnPromptClearPressed() {
            inputField.text = string.Empty;
        }
        /// <summary>
        /// Runs console input in one of two ways. If the first word is a registered command, that
        /// command gets the rest of the line. Otherwise, text shaped like Class.Method(args) is
        /// resolved by reflection, its arguments are parsed from literals and checked against the
        /// method's parameters, and the method is invoked with its return value logged.
        /// </summary>
        public static void TryCommand(string s) {
            if( string.IsNullOrEmpty(s) ) {
                Debug.Log("input not recognized");
                return;
            }
            var words = s.Split(' ');
            // Only the first word is lower-cased; the rest keeps its case.
            words[0] = words[0].ToLower();
            Action<string> action;

            //unescaped command: abd args
            if ( commands.TryGetValue(words[0], out action) ) {
                // Passes everything after the first space, so "give 5 gold" gives "5 gold". With
                // no space, IndexOf returns -1, so the whole input, command word included, is
                // passed.
                s = s.Substring(s.IndexOf(' ') + 1);
                action(s);
                return;
            }

            // Requires a '.', then later a '(', then a ')': "Engine.Reset()" matches, while
            // "Reset()" does not.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(".*[.].*[(].*[)]");
            System.Text.RegularExpressions.Match match = regex.Match(s);
            if(match.Success) {
                int openParantheses = s.IndexOf("(");
                int classIndex = openParantheses;

                // Walks back from the first '(' to the last '.' before it, so
                // "com.dalvalin.space.Engine.Reset()" splits into class
                // "com.dalvalin.space.Engine" and method "Reset". The regex guarantees a '.'
                // somewhere before a '('.
                while( classIndex > 0 && s[classIndex] != '.') {
                    classIndex--;
                }

                // Greedy, so it spans from the first '(' to the last ')'; the outer parentheses
                // are cut off below, and "Foo.Bar()" leaves an empty paramString with parameters
                // null.
                System.Text.RegularExpressions.Regex regex2 = new System.Text.RegularExpressions.Regex("[(].*[)]");
                string className = s.Substring(0,classIndex);
                // For "Engine.Reset()", the '(' is at 12 and the '.' at 6, so className is
                // "Engine" and method is ".Reset" until its leading dot is dropped below.
                string method = s.Substring(classIndex, openParantheses - classIndex);
                string paramString = regex2.Match(s).Value;
                method = method.Substring(1, method.Length - 1);

                paramString = paramString.Substring(1, paramString.Length-2);
                object[] parameters = null;
                if( !string.IsNullOrEmpty(paramString) ) {
                    // Arguments are split on every comma, including commas inside quotes.
                    var parts = paramString.Split(',');
                    parameters = new object[parts.Length];

                    // Checks run in order: a part containing a double quote becomes a string with
                    // every quote removed, then the literal null, then int, then float, else the
                    // raw text. For example, ("a", 3, 2.5, null) gives a string, an int, a float
                    // and null.
                    for( int i= 0; i< parts.Length; i++ ) {
                        parts[i] = parts[i].Trim();
                        int intPart = 0;
                        float floatPart = 0;
                        if(parts[i].Contains("\"") ) {
                            parameters[i] = parts[i].Replace("\"",string.Empty);
                        } else if (parts[i] == "null") {
                            parameters[i] = null;
                        } else if (int.TryParse(parts[i], out intPart)) {
                            parameters[i] = intPart;
                        } else if (float.TryParse(parts[i], out floatPart)) {
                            parameters[i] = floatPart;
                        } else {
                            parameters[i] = parts[i];
                        }
                    }
                }

                Type type = null;

                //lets try finding the class in a few different namespaces
                for (int i = 0; i < places.Length; i++) {
                    // Type.GetType with a name that is not assembly-qualified searches only the
                    // calling assembly and the core library; the first prefix that resolves wins.
                    type = Type.GetType(places[i] + className);
                    if (type != null) {
                        break;
                    }
                }
                if (type == null) {
                    Debug.Log("could not find class " + className);
                    return;
                }
                // Public static methods are tried first. Otherwise the type needs a public static
                // field named Instance holding a non-null value. The method is then looked up with
                // the default public binding and invoked on that object.
                var mi = type.GetMethod(method, System.Reflection.BindingFlags.Public| System.Reflection.BindingFlags.Static );
                object instance = null;
                if (mi == null) {
                    
                    var field = type.GetField("Instance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if( field != null ) {
                        instance = field.GetValue(null);
                        mi = type.GetMethod(method);
                    }
                    if( instance == null || mi == null) {
                        Debug.Log("could not find method " + method + " for class " + className );
                        return;
                    }
                }

                // Nothing is invoked when validation fails; ValidateParameters has already logged
                // the expected and received types.
                if( ValidateParameters(mi, parameters)) {
                    Debug.Log("invoking " + type.Name + mi.Name);

                    var returnValue = mi.Invoke(instance, parameters);
                    // Logs whatever the method returned; for a void method Invoke returns null.
                    Debug.Log(returnValue);
                }
            } else {
                Debug.Log("input not recognized");
                return;
            }
        }

        /// <summary>
        /// Accepts only an exact match: the same count, and each non-null argument's runtime type
        /// equal to the declared parameter type, with no conversions. "Foo.SetScale(2)" parses an
        /// int and fails against a float parameter, while "Foo.SetScale(2.0)" parses a float and
        /// passes. Null arguments skip the type check.
        /// </summary>
        private static bool ValidateParameters(System.Reflection.MethodInfo mi, object[] args) {
            if( args == null) {
                // Lets a parameterless call, for which TryCommand passes null, compare as zero
                // arguments.
                args = new object[0];
            }
            var paramInfos = mi.GetParameters();

            // Builds and logs the declared types against the received runtime types, with "null"
            // for null arguments.
            Action subAction = () => {
                StringBuilder sb = new StringBuilder(mi.Name + " expecting: (");
                for(int j = 0; j < paramInfos.Length ; j++) {
                    sb.Append(paramInfos[j].ParameterType);
                    if( j!= paramInfos.Length-1) {
                        sb.Append(",");
                    }
                }
                sb.Append(") and received (");

                for(int j = 0; j < args.Length; j++) {
                    sb.Append(args[j] != null ? args[j].GetType().ToString() : "null");                    
                    if(j != args.Length -1 ) {
                        sb.Append(",");
                    } 
                }
                sb.Append(")");
                Debug.Log(sb.ToString());
            };
            if (paramInfos.Length != args.Length) {
                subAction();
                return false;
            }
            for (int i = 0; i < paramInfos.Length; i++) {
                if(args[i] != null) {
                    if(paramInfos[i].ParameterType != args[i].GetType()) {
                        subAction();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true on the first listed prefix the message starts with; matching is
        /// case-sensitive.
        /// </summary>
        public static bool IgnoreMessage( string message ) {
            for( int i=0; i<ignoreLogPrefix.Length; ++i ) {
                if( message.StartsWith(ignoreLogPrefix[i]) ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Receives every log message once Start hooks it; stackTrace and type are not used. Each
        /// kept message becomes a new line cut to 1000 characters. When the buffer passes 6000
        /// characters, its oldest 1000 are dropped once, which can cut a line in the middle. Since
        /// one append adds at most 1001 characters, the buffer stays close to 6000.
        /// </summary>
        static void Output( string message = "", string stackTrace = "", LogType type = LogType.Log ) {
            if( IgnoreMessage(message) ) {
                return;
            }
            
            logStringBuilder.Append("\n");
            if( message.Length > 1000 ) {
                message = message.Substring(0, 1000);
            }
            logStringBuilder.Append(message);

            if (logStringBuilder.Length > 6000) {
                logStringBuilder.Remove(0, 1000);
            }

            if(Instance != null) {
                Instance.outputLabel.text = logStringBuilder.ToString();
                var size = Instance.outputLabel.GetComponent<RectTransform>().sizeDelta;
                // The scroll area takes the label's current size plus 700 units of height.
                size.y += 700;
                Instance.outputContainer.sizeDelta = size;
            }
        }

        /// <summary>
        /// Sums Profiler.GetRuntimeMemorySize over every loaded object by runtime type, and keeps
        /// the largest single objects above 1 MiB (1048576 bytes). Two log messages follow:
        /// per-type totals, largest first, then the kept objects, largest first.
        /// </summary>
        static void PrintMemoryUsage() {
            UnityEngine.Object[] uobjects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
            // Collect total by type
            Dictionary<Type, int> memsize = new Dictionary<Type, int>();

            List<KeyValuePair<int, UnityEngine.Object>> topItems = new List<KeyValuePair<int, UnityEngine.Object>>();
            
            for( int j = 0 ; j < uobjects.Length ; ++j ) {  
                var resource = uobjects[j];
                Type key = resource.GetType();
                if ( !memsize.ContainsKey( key ) ) {
                    memsize.Add( key, 0 );
                }
                int size = Profiler.GetRuntimeMemorySize(resource);
                memsize[key] += size;
                if(size > 1048576) {
                    topItems.Add(new KeyValuePair<int, UnityEngine.Object>(size, resource));
                    // Re-sorting in descending order after each insert keeps the biggest at the
                    // front, so removing index 20 drops the smallest and caps the list at 20.
                    topItems.Sort(delegate(KeyValuePair<int, UnityEngine.Object> a, KeyValuePair<int, UnityEngine.Object> b) { return b.Key.CompareTo(a.Key); });

                    if(topItems.Count > 20) {
                        topItems.RemoveAt(20);
                    }

                }
            }
            List<KeyValuePair<Type, int>> byType = memsize.ToList();
            byType.Sort(delegate(KeyValuePair<Type, int> a, KeyValuePair<Type, int> b) { return b.Value.CompareTo(a.Value); });

            StringBuilder sb = new StringBuilder();
            sb.Append("Unity Version: " + Application.unityVersion + "\n");
            for (int j = 0; j < byType.Count; j++) {
                // Bytes to KB. Totals are sorted descending, so the first one under 10 KB ends the
                // report. Above 1024 KB the value is shown in MB: 3145728 bytes is 3072 KB and
                // prints as 3 MB.
                float size = byType[j].Value / 1024f;
                if( size < 10) {
                    break;
                }
                if (size > 1024) {
                    sb.Append(byType[j].Key + " : " + size / 1024f + "MB \n");
                } else {
                    sb.Append(byType[j].Key + " : " + size + "KB \n");
                }
            }
            Debug.Log(sb.ToString());
            // Empties the builder so it can be reused for the second message.
            sb.Length = 0;

            foreach( KeyValuePair<int, UnityEngine.Object> kvp in topItems) {
                
                float size = kvp.Key / 1024f;
                if (size < 10) {
                    break;
                }
                if (size > 1024) {
                    sb.Append(kvp.Value + " : " + size / 1024f + "MB \n");
                } else {
                    sb.Append(kvp.Value + " : " + size + "KB \n");
                }
            }
            Debug.Log(sb.ToString());
        }
    }
}
