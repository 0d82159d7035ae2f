/*
 * Holds per-platform lighting values received as CMS dictionaries and copies them to and from
 * Unity's render settings, the light-probe scale, a shared transparent material and the scene's
 * lights. DeviceLightSetting pairs a platform string with a LightSettingData and applies it only
 * when that string matches the running platform, or on any entry in the macOS editor.
 * LightSettingData captures the current environment and lights, restores them, and reports
 * field-by-field differences between two captures. Lights are matched by list index, so the stored
 * order must follow the scene's light list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace com.dalvalin.space
{

    [Serializable]
    public class DeviceLightSetting
    {
        public string platform;
        public LightSettingData settings;

        /// <summary>
        /// If either key is missing, platform and settings stay null, and ApplyLightSetting then
        /// returns at once.
        /// </summary>
        public DeviceLightSetting(Dictionary<string, object> data)
        {
            if (data == null || !data.ContainsKey("platform") || !data.ContainsKey("settings")) return;
            platform = Util.GetString(data, "platform");
            settings = new LightSettingData(Util.GetDict(data, "settings"));
        }

        public void ApplyLightSetting()
        {
            // settings apply to editor to for testing in Editor
            if (settings == null || !settings.CMSLoadSuccess) return;

            // On iOS or Android the entry's platform string must match; in the macOS editor any
            // entry applies.
            if ((UnityEngine.RuntimePlatform.IPhonePlayer == UnityEngine.Application.platform && platform == "ios")
            ||   (UnityEngine.RuntimePlatform.Android == UnityEngine.Application.platform && platform == "android")
            ||   (UnityEngine.RuntimePlatform.OSXEditor == UnityEngine.Application.platform))
            {
                UnityEngine.Debug.Log("applying : " + platform + " light settings : " + settings.lights.Count);
                // The CMS sends no reflection intensity, so the level's own stays.
                settings.ReflectionIntensity = UnityEngine.RenderSettings.reflectionIntensity;
                settings.ResetEnvironment();

                var lights = Engine.world.SceneData.lights;
                // Bounded by both counts: 3 stored lights and 5 scene lights reset the first 3 and
                // leave the other 2 untouched.
                for (int i = 0; i < settings.lights.Count && i < lights.Count; i++)
                    settings.ResetLight(lights[i], i);
            }
        }
    }


    /// <summary>
    /// One light's values; id is its index in the list when created by AddLight, and shadowType
    /// stores the LightShadows enum as an int.
    /// </summary>
    [Serializable]
    public class LightData
    {
        public int id;
        public float intensity;
        public float strength;
        public float normalBias;
        public float shadowBias;
        public float nearPlane;
        public int shadowType;
        public float spotAngle;

        public LightData()
        {
            id = 0;
            intensity = strength = normalBias = shadowBias = nearPlane = 0;
            shadowType = 0;
        }

        /// <summary>
        /// Copies each of the eight fields from the given light.
        /// </summary>
        public LightData(LightData light)
        {
            id = light.id;
            intensity = light.intensity;
            strength = light.strength;
            normalBias = light.normalBias;
            shadowBias = light.shadowBias;
            nearPlane = light.nearPlane;
            shadowType = light.shadowType;
            spotAngle = light.spotAngle;
        }
    }

    [Serializable]
    public class LightSettingData
    {
        // marks if the CMS data is loaded successfully
        public bool CMSLoadSuccess;

        // environment data
        public float AI;
        public float SHScale;
        public float MainShadow;
        public float AddShadow;
        public float ReflectionIntensity;

        // light data
        public List<LightData> lights;

        /// <summary>
        /// Leaves CMSLoadSuccess false and ReflectionIntensity at 0.
        /// </summary>
        public LightSettingData()
        {
            AI = SHScale = MainShadow = AddShadow = 0;
            lights = new List<LightData>();
        }

        /// <summary>
        /// lights is never left null. If any of the four environment keys is missing, everything
        /// stays at defaults, and an empty lights string keeps the environment values but leaves
        /// CMSLoadSuccess false.
        /// </summary>
        public LightSettingData(Dictionary<string, object> data)
        {
            lights = new List<LightData>();
            if (data == null || !data.ContainsKey("AI") || !data.ContainsKey("SHScale") || !data.ContainsKey("MainShadow") || !data.ContainsKey("AddShadow")) return;
            
            AI = Util.GetFloat(data, "AI");
            SHScale = Util.GetFloat(data, "SHScale");
            MainShadow = Util.GetFloat(data, "MainShadow");
            AddShadow = Util.GetFloat(data, "AddShadow");

            if (Util.GetString(data, "lights") == string.Empty) return;
            
            // The stored string uses the replacement characters, so it is unescaped before
            // deserializing.
            lights = Util.Deserialize<List<LightData>>(JsonUnescapeURL(Util.GetString(data, "lights")));
            // A null deserialization result becomes an empty list and still counts as a successful
            // load.
            if (lights == null) lights = new List<LightData>();
            
            // load success
            CMSLoadSuccess = true;
        }

        // by default vpd parser does not allow '{','}','[',']' in string, so we need use '*','-','_','=','~' as replacement
        public static char[] InvalidChars = new char[] { '{', '}', '[', ']', '"' };
        /// <summary>
        /// Paired by index with InvalidChars, so both arrays must keep the same length and order;
        /// escaping "[{}]" gives "_*-=".
        /// </summary>
        public static char[] ReValidChars = new char[] { '*', '-', '_', '=', '~' };

        /// <summary>
        /// Replaces each bracket and quote with its paired character, one character kind at a time.
        /// </summary>
        public static string JsonEscapeURL(string url)
        {
            var temp = url;
            for (int i = 0; i < InvalidChars.Length; i++)
                temp = temp.Replace(InvalidChars[i], ReValidChars[i]);
            return temp;
        }

        /// <summary>
        /// Reverses the mapping: "_*-=" becomes "[{}]".
        /// </summary>
        public static string JsonUnescapeURL(string json)
        {
            var temp = json;
            for (int i = 0; i < InvalidChars.Length; i++)
                temp = temp.Replace(ReValidChars[i], InvalidChars[i]);
            return temp;
        }

        /// <summary>
        /// The two shadow values keep their previous contents when the scene has no transparent
        /// material.
        /// </summary>
        public void SaveEnvironment()
        {
            AI = UnityEngine.RenderSettings.ambientIntensity;
            SHScale = Engine.game.GetLightProbes().mCoefficientScale;
            ReflectionIntensity = UnityEngine.RenderSettings.reflectionIntensity;
            UnityEngine.Material m = Engine.world.SceneData.TransparentMaterial;
            if (m != null)
            {
                MainShadow = m.GetFloat("_ShadowIntensity");
                AddShadow = m.GetFloat("_AddShadowIntensity");
            }
        }

        /// <summary>
        /// Writes back what SaveEnvironment captured; without a transparent material only the
        /// render settings and probe scale change.
        /// </summary>
        public void ResetEnvironment()
        {
            UnityEngine.RenderSettings.ambientIntensity = AI;
            Engine.game.GetLightProbes().mCoefficientScale = SHScale;
            UnityEngine.RenderSettings.reflectionIntensity = ReflectionIntensity;
            UnityEngine.Material m = Engine.world.SceneData.TransparentMaterial;
            if (m != null)
            {
                m.SetFloat("_ShadowIntensity", MainShadow);
                m.SetFloat("_AddShadowIntensity", AddShadow);
            }
        }

        public void AddLight(UnityEngine.Light light)
        {
            LightData ltData = new LightData();
            // The id is the current count, so lights added in order get ids 0, 1, 2, matching
            // their list positions.
            ltData.id = lights.Count;
            ltData.intensity = light.intensity;
            ltData.strength = light.shadowStrength;
            ltData.normalBias = light.shadowNormalBias;
            ltData.shadowBias = light.shadowBias;
            ltData.nearPlane = light.shadowNearPlane;
            ltData.shadowType = (int)light.shadows;
            ltData.spotAngle = light.spotAngle;

            lights.Add(ltData);
        }

        /// <summary>
        /// index must be within lights; it is the same position used by ResetLight.
        /// </summary>
        public void SaveLightChange(UnityEngine.Light light, int index)
        {
            lights[index].intensity = light.intensity;
            lights[index].strength = light.shadowStrength;
            lights[index].normalBias = light.shadowNormalBias;
            lights[index].shadowBias = light.shadowBias;
            lights[index].nearPlane = light.shadowNearPlane;
            lights[index].shadowType = (int)light.shadows;
            lights[index].spotAngle = light.spotAngle;
        }

        public void ResetLight(UnityEngine.Light light, int index)
        {
            light.intensity = lights[index].intensity;
            light.shadowStrength = lights[index].strength;
            light.shadowNormalBias = lights[index].normalBias;
            light.shadowBias = lights[index].shadowBias;
            light.shadowNearPlane = lights[index].nearPlane;
            light.shadows = (UnityEngine.LightShadows)lights[index].shadowType;
            light.spotAngle = lights[index].spotAngle;
            UnityEngine.Debug.Log("reset : " + light.name);
        }
        /// <summary>
        /// Returns an empty string when nothing differs. One null side yields an add or remove
        /// message with the other side serialized. Environment floats differ when their gap exceeds
        /// float.Epsilon, so AI going from 1 to 1.2 adds "AI: 1 -&gt; 1.2". Lights are compared as
        /// serialized JSON, so any change prints both full lists. ReflectionIntensity and
        /// CMSLoadSuccess are not compared.
        /// </summary>
        public static string CompareLightSettingData(LightSettingData source, LightSettingData other)
        {
            if (source == null && other == null) return string.Empty;
            if (source == null) return "Add data: " + Util.Serialize(other, true);
            if (other == null) return "Remove data: " + Util.Serialize(source, true);

            StringBuilder sb = new StringBuilder();
            if (UnityEngine.Mathf.Abs(source.AI - other.AI) > float.Epsilon)
                sb.AppendLine("AI: " + source.AI + " -> " + other.AI);
            if (UnityEngine.Mathf.Abs(source.SHScale - other.SHScale) > float.Epsilon)
                sb.AppendLine("SHScale: " + source.SHScale + " -> " + other.SHScale);
            if (UnityEngine.Mathf.Abs(source.MainShadow - other.MainShadow) > float.Epsilon)
                sb.AppendLine("MainShadow: " + source.MainShadow + " -> " + other.MainShadow);
            if (UnityEngine.Mathf.Abs(source.AddShadow - other.AddShadow) > float.Epsilon)
                sb.AppendLine("AddShadow: " + source.AddShadow + " -> " + other.AddShadow);

            var sourceListJson = Util.Serialize(source.lights, true);
            var otherListJson = Util.Serialize(other.lights, true);
            if (sourceListJson != otherListJson)
                sb.AppendLine("Lights: " + sourceListJson + " -> " + otherListJson);
            
            if (sb.Length > 0) return sb.ToString();
            return string.Empty;
        }
    }

}
