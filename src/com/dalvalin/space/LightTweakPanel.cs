/*
 * Provides an in-game tuning panel for scene lighting and uploads the result through a CMS
 * request. It edits environment values (ambient intensity, light-probe coefficient scale, two
 * shadow intensities on the transparent material, reflection intensity) and per-light attributes.
 * On each enable it snapshots the environment and every scene light into record and current
 * LightSettingData objects, and rebuilds the light dropdown with a leading None entry. Dropdowns
 * choose which value each slider edits, and slider changes write straight into RenderSettings, the
 * light probes, the material or the chosen Light. The two reset buttons toggle between the
 * recorded values and the current edits, locking sliders and the send button while recorded values
 * are shown.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    public class LightTweakPanel : MonoBehaviour
    {
        #region public part
        public RectTransform platform;
        public RectTransform envirionment;
        public RectTransform lightList;
        public RectTransform lightInfo;
        public RectTransform attribute;
        public Button resetLighting;
        public Button resetLights;
        public Button sendToCMS;
        public Dropdown switchShadowDrop;
        public Dropdown switchAttributesDrop;
        public Dropdown environmentDrop;
        public LightSettingData record;
        public LightSettingData current;
        #endregion

        #region private part
        private Dropdown platformDrop;
        private Dropdown lightListDrop;
        private Slider envSlider;
        private Slider valueSlider;
        private Text envText;
        private Text lightInfoText;
        private Text valueText;
        private RoomDesignScreen designScreen;
        private bool allSet = false;

        /// <summary>
        /// These are slider maxima per attribute index, in the order used by the getter and setter
        /// switches: intensity, shadowStrength, shadowNormalBias, shadowBias, shadowNearPlane,
        /// spotAngle. For example, index 5 lets spotAngle reach 180.
        /// </summary>
        private int[]  attributeMaxValues = { 8, 1, 2, 3, 10, 180 };
        /// <summary>
        /// These are slider maxima per environment index, matching the switch cases in
        /// GetEnvironmentValue: ambient up to 2, and each other entry up to 1.
        /// </summary>
        private int[]  envMaxValues = { 2, 1, 1, 1, 1};
        /// <summary>
        /// lightOptions is lights with a leading None entry, so dropdown value v maps to lights[v -
        /// 1] and 0 means no light is selected.
        /// </summary>
        private List<string> lightOptions = new List<string>();
        private List<Light> lights = new List<Light>();

        /// <summary>
        /// RefreshLightSetting raises this so SetLightAttributeValue skips its change log when
        /// code, not the user, moves the slider.
        /// </summary>
        private bool setByProgram = false;
        /// <summary>
        /// A false flag means the next press applies the recorded values; a true flag means it
        /// reapplies the current edits.
        /// </summary>
        private bool redoLighting = false;
        private bool redoLights = false;
        #endregion
        /// <summary>
        /// Init must run before the panel is first enabled, because OnEnable reads designScreen.
        /// </summary>
        public void Init(RoomDesignScreen screen)
        {
            designScreen = screen;
        }
        public void Close()
        {
            gameObject.SetActive(false);
        }
        private void OnEnable()
        {
            // Setup happens only while the design screen is active. Component lookups and listener
            // wiring run once, guarded by allSet.
            if (designScreen.gameObject.activeSelf)
            {
                if (!allSet)
                    SetAllComponents();
                Debug.Log("Enabled!");
                lightListDrop.ClearOptions();

                record = null;
                // Both snapshots receive each scene light in list order, which keeps them aligned
                // with the index a passed later to ResetLight and SaveLightChange. Only record
                // saves the environment at this point.
                current = new LightSettingData();
                record = new LightSettingData();
                record.SaveEnvironment();
                redoLighting = false;
                redoLights = false;
                // Any reset toggle left from an earlier session is cleared, so the panel opens
                // editable with the ambient entry selected.
                envSlider.interactable = true;
                valueSlider.interactable = true;
                sendToCMS.interactable = true;
                environmentDrop.value = 0;
                SafeSet.SetValue(envSlider, RenderSettings.ambientIntensity);

                lightOptions.Clear();
                lightOptions.Add("None");
                lights.Clear();
                List<Light> sceneLight = Engine.world.SceneData.lights;
                for (int a = 0; a < sceneLight.Count; ++a)
                {
                    lightOptions.Add(sceneLight[a].name);
                    lights.Add(sceneLight[a]);
                    record.AddLight(lights[a]);
                    current.AddLight(lights[a]);
                }
                lightListDrop.AddOptions(lightOptions);
                lightListDrop.value = 0;

                lightListDrop.onValueChanged.AddListener((a) => { OnLightListChanged(); });

                //refresh screenshot
                Engine.game.GetImageEffectExporter().mSlowScreenCapture = true;
            }
        }
        private void OnDisable()
        {
            Engine.game.GetImageEffectExporter().mSlowScreenCapture = false;
        }
        private void SetAllComponents()
        {
            platformDrop = platform.GetComponentInChildren<Dropdown>();
            lightListDrop = lightList.GetComponentInChildren<Dropdown>();
            envSlider = envirionment.GetComponentInChildren<Slider>();
            valueSlider = attribute.GetComponentInChildren<Slider>();
            envText = envirionment.GetComponentInChildren<Text>();
            valueText = attribute.GetComponent<Text>();
            lightInfoText = lightInfo.GetComponent<Text>();

            envSlider.onValueChanged.AddListener((a) => { OnEnvironmentSliderChanged(); });
            valueSlider.onValueChanged.AddListener((a) => { OnSliderValueChanged(); });

            // The maxima start at index 0 to match the dropdown values set just below.
            envSlider.maxValue = envMaxValues[0];
            valueSlider.maxValue = attributeMaxValues[0];

            SafeSet.AddListener(resetLighting, () => { OnResetLighting(); });
            SafeSet.AddListener(resetLights, () => { OnResetLights(); });
            SafeSet.AddListener(sendToCMS, () => { OnSendToCMS(); });


            // The platform dropdown defaults to 0 on Android and 1 elsewhere. OnSendToCMS maps 0
            // to android and any other value to ios.
            platformDrop.value = (Application.platform == RuntimePlatform.Android) ? 0 : 1;
            environmentDrop.value = 0;
            environmentDrop.onValueChanged.AddListener((a) => { OnEnvironmentDropChanged(); });
            switchShadowDrop.value = 0;
            switchShadowDrop.onValueChanged.AddListener((a) => { OnSwitchShadow(); });
            switchAttributesDrop.value = 0;
            switchAttributesDrop.onValueChanged.AddListener((a) => { RefreshLightSetting(); });
            allSet = true;
        }
        private void OnLightListChanged()
        {
            // Index 0 is the None entry. Setting switchShadowDrop.value fires OnSwitchShadow when
            // the value changes, which for a real light writes the same shadow mode back.
            if (lightListDrop.value > 0)
            {
                RefreshLightSetting();
                lightInfoText.text = "Shadow : " + lights[lightListDrop.value - 1].shadows;
                switchShadowDrop.value = (int)lights[lightListDrop.value - 1].shadows;
            }
            else
            {
                lightInfoText.text = lightOptions[0];
                switchShadowDrop.value = 0;
            }
        }
        private void OnEnvironmentDropChanged()
        {
            // The value for the newly chosen entry is read before the range changes, then
            // reassigned. For example, switching to ambient (max 2) with intensity 1.5 shows 1.5
            // rather than a value clamped to 1.
            float tempValue = GetEnvironmentValue();
            envSlider.maxValue = envMaxValues[environmentDrop.value];
            SafeSet.SetValue(envSlider, tempValue);
        }
        private void OnEnvironmentSliderChanged()
        {
            // The label reads like "caption: 0.750/1", using the dropdown caption and the current
            // maximum.
            envText.text = environmentDrop.captionText.text + ": " +
                envSlider.value.ToString("0.000") + "/" +
                envMaxValues[environmentDrop.value];

            // Cases 2 and 3 do nothing when the scene has no transparent material, and
            // GetEnvironmentValue reports 0 for them.
            Material transparentMaterial = Engine.world.SceneData.TransparentMaterial;
            switch (environmentDrop.value)
            {
                case 0:
                    RenderSettings.ambientIntensity = envSlider.value;
                    break;
                case 1:
                    Engine.game.GetLightProbes().mCoefficientScale = envSlider.value;
                    break;
                case 2:
                    if (transparentMaterial != null)
                        transparentMaterial.SetFloat("_ShadowIntensity", envSlider.value);
                    break;
                case 3:
                    if (transparentMaterial != null)
                        transparentMaterial.SetFloat("_AddShadowIntensity", envSlider.value);
                    break;
                case 4:
                    RenderSettings.reflectionIntensity = envSlider.value;
                    break;
                default: break;
            }
        }
        private float GetEnvironmentValue()
        {
            Material transparentMaterial = Engine.world.SceneData.TransparentMaterial;
            switch (environmentDrop.value)
            {
                case 0: return RenderSettings.ambientIntensity;
                case 1: return Engine.game.GetLightProbes().mCoefficientScale;
                case 2: return (transparentMaterial == null) ? 0 : transparentMaterial.GetFloat("_ShadowIntensity");
                case 3: return (transparentMaterial == null) ? 0 : transparentMaterial.GetFloat("_AddShadowIntensity");
                case 4: return RenderSettings.reflectionIntensity;
                default: return 0;
            }
        }
        private void OnSliderValueChanged()
        {
            valueText.text = switchAttributesDrop.captionText.text + ": " + 
                valueSlider.value.ToString("0.000") + "/" +
                attributeMaxValues[switchAttributesDrop.value];

            // With None selected the label still updates, but no light is changed.
            if (lightListDrop.value > 0)
            {
                SetLightAttributeValue();
            }
        }
        private void RefreshLightSetting()
        {
            // If writing the slider fires its change listener, SetLightAttributeValue sees this
            // flag and skips its log line.
            setByProgram = true;
            float attributeValue = GetLightAttributeValue();
            valueSlider.maxValue = attributeMaxValues[switchAttributesDrop.value];
            SafeSet.SetValue(valueSlider, attributeValue);

            setByProgram = false;
        }
        private float GetLightAttributeValue()
        {
            int attributeIndex = switchAttributesDrop.value;
            // With None selected the slider shows zero.
            if (lightListDrop.value == 0)
                return 0;

            Light light = lights[lightListDrop.value - 1];
            switch (attributeIndex)
            {
                case 0: return light.intensity;
                case 1: return light.shadowStrength;
                case 2: return light.shadowNormalBias;
                case 3: return light.shadowBias;
                case 4: return light.shadowNearPlane;
                case 5: return light.spotAngle;
                default: return 0;
            }
        }
        private void SetLightAttributeValue()
        {
            int attributeIndex = switchAttributesDrop.value;
            if (lightListDrop.value == 0)
                return;

            Light light = lights[lightListDrop.value - 1];
            if ( ! setByProgram)
                Debug.Log("light : " + light.name + " changed!");
            switch (attributeIndex)
            {
                case 0: light.intensity = valueSlider.value; break;
                case 1: light.shadowStrength = valueSlider.value; break;
                case 2: light.shadowNormalBias = valueSlider.value; break;
                case 3: light.shadowBias = valueSlider.value; break;
                case 4: light.shadowNearPlane = valueSlider.value; break;
                case 5: light.spotAngle = valueSlider.value; break;
                default: break;
            }

            // The light is always updated, but the edit is stored in current only while the slider
            // is interactable, that is, while OnResetLights is not showing recorded values.
            if (valueSlider.interactable)
                current.SaveLightChange(light, lightListDrop.value - 1);
        }
        private void OnResetLighting()
        {
            // The first press saves the live environment into current, applies record and locks
            // the environment slider. The second press reapplies current and unlocks it.
            if (redoLighting)
            {
                envSlider.interactable = true;
                current.ResetEnvironment();
                SafeSet.SetValue(envSlider, GetEnvironmentValue());
                lightInfoText.text = "Current Lighting!";
            }
            else
            {
                envSlider.interactable = false;
                current.SaveEnvironment();
                record.ResetEnvironment();
                SafeSet.SetValue(envSlider, GetEnvironmentValue());
                lightInfoText.text = "Original Lighting!";
            }
            redoLighting = !redoLighting;
            // Sending is allowed only when neither reset toggle is showing recorded values.
            sendToCMS.interactable = envSlider.interactable && valueSlider.interactable;
        }
        private void OnResetLights()
        {
            if (redoLights)
            {
                valueSlider.interactable = true;
                // With None selected the toggle applies to every light by index; otherwise it
                // applies only to the chosen light, and OnLightListChanged refreshes its slider
                // and shadow display.
                if (lightListDrop.value == 0)
                {
                    for (int a = 0; a < lights.Count; ++a)
                        current.ResetLight(lights[a], a);
                    RefreshLightSetting();
                    lightInfoText.text = "Current All Lights!";
                }
                else
                {
                    Light light = lights[lightListDrop.value - 1];
                    current.ResetLight(light, lightListDrop.value - 1);
                    OnLightListChanged();
                    lightInfoText.text = "Current " + light.name;
                }
            }
            else
            {
                valueSlider.interactable = false;
                if (lightListDrop.value == 0)
                {
                    for (int a = 0; a < lights.Count; ++a)
                        record.ResetLight(lights[a], a);
                    RefreshLightSetting();
                    lightInfoText.text = "Orignal All Lights!";
                }
                else
                {
                    Light light = lights[lightListDrop.value - 1];
                    record.ResetLight(light, lightListDrop.value - 1);
                    OnLightListChanged();
                    lightInfoText.text = "Orignal " + light.name;
                }
            }
            redoLights = !redoLights;
            sendToCMS.interactable = envSlider.interactable && valueSlider.interactable;
        }
        private void OnSendToCMS()
        {
            lightInfoText.text = "Sending...";
            Dictionary<string, string> info = new Dictionary<string, string>();
            // Only the per-light data is taken from current. The environment values are read from
            // the live scene and formatted to three decimals.
            string lightJson = Util.Serialize(current.lights, false);
            Material transparentMaterial = Engine.world.SceneData.TransparentMaterial;

            info.Add("challengeId", ChallengeManager.Instance.CurrentChallenge.Id.ToString());
            info.Add("platform", platformDrop.value == 0 ? "android" : "ios");
            info.Add("AI", RenderSettings.ambientIntensity.ToString("0.000"));
            info.Add("SHScale", Engine.game.GetLightProbes().mCoefficientScale.ToString("0.000"));
            info.Add("MainShadow", ((transparentMaterial == null) ? 0 : transparentMaterial.GetFloat("_ShadowIntensity")).ToString("0.000"));
            info.Add("AddShadow", ((transparentMaterial == null) ? 0 : transparentMaterial.GetFloat("_AddShadowIntensity")).ToString("0.000"));
            // The light JSON is escaped before it becomes a URL parameter.
            info.Add("lights", LightSettingData.JsonEscapeURL(lightJson));

            string url = Util.GetCMSURL("UpdateLightSettings", info);
            Debug.Log(url);
            // CMSFailedHandle is called with the request URL and a null error on success.
            Util.SendCMSResponse(url, CMSFailedHandle);
        }
        private void CMSFailedHandle(string url, string error)
        {
            if (error == null)
            {
                lightInfoText.text = "Update CMS Done!";
            }
            else
            {
                lightInfoText.text = "send to CMS failed: " + error;
                Application.OpenURL(url);
            }
        }
        private string LightsDiffData()
        {
            return string.Empty;
        }
        private void OnSwitchShadow()
        {
            if (lightListDrop.value > 0)
            {
                Light light = lights[lightListDrop.value - 1];
                // The dropdown index is cast straight to LightShadows, so its options must follow
                // the enum's order, as the reverse cast in OnLightListChanged also assumes.
                light.shadows = (LightShadows)switchShadowDrop.value;
                if (valueSlider.interactable)
                    current.SaveLightChange(light, lightListDrop.value - 1);
                lightInfoText.text = "Shadow : " + lights[lightListDrop.value - 1].shadows;
            }
        }
    }
}
