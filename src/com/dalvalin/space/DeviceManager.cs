/*
 * Chooses an Android-specific or a generic DeviceInfo in Init and forwards rendering,
 * texture-size, quality and permission queries to it. Those calls therefore need Init first, and
 * they fail again once Deinit clears mInfo. ProcessConfig reads two comma-separated device lists
 * from the game data config. When the running device matches a list, it switches off bloom or sets
 * the asset manager's material fix flag. Tablet detection is computed from physical screen size
 * and cached after its first call.
 */
using UnityEngine;

namespace com.dalvalin.space
{
	public class DeviceManager : BaseManager {
        /// <summary>
        /// Null until Init and again after Deinit; each forwarding method below dereferences it.
        /// </summary>
        private DeviceInfo mInfo = null;

        public bool mUseBloom;
		
		public DeviceManager()
		{
		}


        public override void Update () {
        }

#region p31 methods

        public override void Init()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                mInfo = new AndroidDeviceInfo();
            } else {
                mInfo = new DeviceInfo();
            }

            mInfo.Init();
            
            base.Init();
        }

        public override void Deinit()
        {
            mInfo = null;

            base.Deinit();
        }
        #endregion

        public RenderingPath GetRenderingPath() {
            return mInfo.GetRenderingPath();
        }

        public int GetItemTextureDownsampleAmount() {
            return mInfo.GetItemTextureDownsampleAmount();
        }

        public int GetBackgroundTextureSize() {
            return mInfo.GetChallengeBackgroundImageSize();
        }

        public int GetChallengeFeedImageSize(int size) {
            return mInfo.GetChallengeFeedImageSize(size);
        }

        /// <summary>
        /// Gets the size of the skybox texture for the current device
        /// </summary>
        /// <returns>The skybox texture size.</returns>
        public int GetSkyboxTextureSize(){
            return mInfo.GetChallengeSkyboxTextureSize();
        }

        public void ReduceItemTextureSize(){
            mInfo.ReduceItemTextureSize();
        }

        public void IncrementItemTextureSize(){
            mInfo.IncrementItemTextureSize();
        }
        
        public void ProcessConfig() {
            string disableBloom = string.Empty;
            string forceFixMaterial = string.Empty;
            // Bloom is switched back on before parsing, so each call decides it afresh from the
            // current config. AssetManager.forceFixMaterial is only ever set to true here, never
            // cleared.
            mUseBloom = true;
            // A missing key yields an empty string, which ParseConfig treats as matching no
            // device.
            disableBloom = Util.GetString(Engine.GameData.config, "CLIENT_DISABLE_BLOOM_ANDROID", string.Empty);
            forceFixMaterial = Util.GetString(Engine.GameData.config, "CLIENT_FORCE_FIX_MATERIAL_ANDROID", string.Empty);
            ParseConfig(disableBloom, ConfigOperation.DisableBloom);
            ParseConfig(forceFixMaterial, ConfigOperation.ForceFixMaterial);
        }

        /// <summary>
        /// Each comma-separated entry is either a bare token or a "model+os" pair. A bare token
        /// matches when it equals lowercase "all", is a prefix of SystemInfo.deviceModel, or occurs
        /// in SystemInfo.operatingSystem. A pair matches only when both parts match, and "all" in
        /// any letter case stands for the device's own value. The first match ends the scan.
        /// Example: "SM-G9+Android OS 7, Pixel" on model "SM-G930F" with "Android OS 7.0" matches
        /// at the first entry.
        /// </summary>
        private void ParseConfig(string configList, ConfigOperation operation) {
            string[] deviceList = configList.Split(new char[] { ',' });
            bool doConfig = false;
            for (int i = 0; i < deviceList.Length; i++) {
                if (deviceList[i].Contains("+")) { //+ is used as AND operation in config setting
                    // Only the first two '+' parts are read. An empty part on either side matches
                    // everything, since StartsWith and Contains are true for an empty string.
                    string model = deviceList[i].Split(new char[] { '+' })[0].Trim();
                    model = model.ToLower() == "all" ? SystemInfo.deviceModel : model;
                    string os = deviceList[i].Split(new char[] { '+' })[1].Trim();
                    os = os.ToLower() == "all" ? SystemInfo.operatingSystem : os;
                    if (SystemInfo.deviceModel.StartsWith(model) && SystemInfo.operatingSystem.Contains(os)) {
                        doConfig = true;
                        break;
                    }
                } else {
                    deviceList[i] = deviceList[i].Trim();
                    // Blank entries, including the single empty entry from splitting an empty
                    // list, are skipped; otherwise StartsWith("") would make them match every
                    // device.
                    if (string.IsNullOrEmpty(deviceList[i])) {
                        continue;
                    }
                    if (deviceList[i] == "all" || SystemInfo.deviceModel.StartsWith(deviceList[i]) || SystemInfo.operatingSystem.Contains(deviceList[i])) {
                        doConfig = true;
                        break;
                    }
                }
            }

            if (doConfig) {
                if (operation == ConfigOperation.DisableBloom) {
                    mUseBloom = false;
                    Debug.Log("bloom disabled");
                } else if (operation == ConfigOperation.ForceFixMaterial) {
                    AssetManager.forceFixMaterial = true;
                    Debug.Log("material force fixed");
                }
            }
        }

        private bool gotDeviceType = false;
        private bool isDeviceTablet = false;

        /// <summary>
        /// Determines if this device is a tablet. The check is done using 
        /// the physical size of the screen
        /// </summary>
        /// <returns><c>true</c>, if the device is a tablet, <c>false</c> otherwise.</returns>
        public bool isTablet(){
            // The first result is cached, so later changes to screen size or dpi do not change the
            // answer.
            if(gotDeviceType){
                return isDeviceTablet;
            }

            if(DeviceDiagonalSizeInInches() >= 6.0f){
                isDeviceTablet = true;
            }else{
                isDeviceTablet = false;
            }
            gotDeviceType = true;
            return isDeviceTablet;
        }

        /// <summary>
        /// Determines diagonal screen size of the device
        /// https://developer.apple.com/library/prerelease/content/documentation/DeviceInformation/Reference/iOSDeviceCompatibility/Displays/Displays.html#//apple_ref/doc/uid/TP40013599-CH108-SW1
        /// </summary>
        /// <returns>The diagonal size in inches.</returns>
        public float DeviceDiagonalSizeInInches()
        {
            // Physical size is pixels divided by dots per inch. For example, 1080 x 1920 at 440
            // dpi gives about 2.45 x 4.36 inches and a diagonal near 5.0, which isTablet treats as
            // a phone. A dpi of 0 makes the float division give infinity, which counts as a
            // tablet.
            float screenWidth = Screen.width / Screen.dpi;
            float screenHeight = Screen.height / Screen.dpi;
            float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));
            Debug.Log("Getting device inches: " + diagonalInches);
            return diagonalInches;
        }

        public string GetRamQuality(){
            return mInfo.GetRamQuality();
        }

        /// <summary>
        /// Gets the quality of the phone
        /// </summary>
        /// <returns>The quality in string form.</returns>
        public string GetScreenQuality(){
            return mInfo.GetScreenQualityString();
        }

        /// <summary>
        /// Forces the load in max res.
        /// </summary>
        public void ForceLoadInMaxRes() {
            mInfo.ForceLoadInMaxRes();
        }

        /// <summary>
        /// Determines if has enough permissions.
        /// </summary>
        /// <returns><c>true</c>, if the device has enough permissions, <c>false</c> otherwise.</returns>
        public bool HasEnoughPermissions()
        {
            return mInfo.HasEnoughPermissions();
        }

        /// <summary>
        /// Requests the permissions.
        /// </summary>
        /// <param name="requestCode">Request code.</param>
        public void RequestPermissions(int requestCode)
        {
            mInfo.RequestPermissions(requestCode);
        }
	}
}
