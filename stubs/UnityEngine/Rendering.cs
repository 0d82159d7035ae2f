// Stand-in for the Unity engine: the rendering types (Camera, Light, Material, Shader, Mesh,
// MeshFilter, Renderer, MeshRenderer, Cubemap, ParticleSystem, RenderSettings, DynamicGI and their
// enums). There is no renderer: they hold the values set on them and drawing does nothing. A
// Camera maps between world and screen through its field of view, viewport rect and transform.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum DefaultReflectionMode { Skybox, Custom }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum LightShadows { None, Hard, Soft }
    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, AnyEmissive = 3, EmissiveIsBlack = 4 }
    public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        Rect PixelRect { get { var r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } }
        /// <summary>
        /// aspect is read-only here and is always the pixel rect's width over its height, or 1 when
        /// that height is 0; Unity also lets code set a camera's aspect.
        /// </summary>
        public float aspect { get { var p = PixelRect; return p.height > 0f ? p.width / p.height : 1f; } }
        float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        /// <summary>x, y in screen pixels; z the distance along the view direction.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var p = PixelRect;
            float t = TanHalfFov;
            float nx = local.x / (local.z * t * aspect), ny = local.y / (local.z * t);
            return new Vector3(p.x + (nx + 1f) * 0.5f * p.width, p.y + (ny + 1f) * 0.5f * p.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var p = PixelRect;
            float t = TanHalfFov;
            float nx = (position.x - p.x) / p.width * 2f - 1f, ny = (position.y - p.y) / p.height * 2f - 1f;
            return new Ray(transform.position, transform.rotation * new Vector3(nx * t * aspect, ny * t, 1f));
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public LightRenderMode renderMode { get; set; }
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public float shadowNearPlane { get; set; } = 0.2f;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        Shader() { }

        /// <summary>The shader of that name (there is no shader code here).</summary>
        public static Shader Find(string name)
        {
            // Any name yields a shader here, made on the first call and returned again on later
            // calls, whereas Unity's Shader.Find returns null for a name it has no shader for.
            if (!known.TryGetValue(name, out var s)) known[name] = s = new Shader { name = name };
            return s;
        }
    }

    /// <summary>A material's named properties, as set on it.</summary>
    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        List<string> keywords = new List<string>();

        Material() { }

        public Material(Shader shader) { this.shader = shader; name = shader.name; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
            CopyPropertiesFromMaterial(source);
        }

        internal override void OwnCopies()
        {
            floats = new Dictionary<string, float>(floats);
            colors = new Dictionary<string, Color>(colors);
            textures = new Dictionary<string, Texture>(textures);
            offsets = new Dictionary<string, Vector2>(offsets);
            scales = new Dictionary<string, Vector2>(scales);
            keywords = new List<string>(keywords);
        }

        public Shader shader { get; set; }
        /// <summary>
        /// A new material here starts at queue 2000 whatever its shader, while in Unity a queue
        /// left unset comes from the shader, so a transparent shader gives 3000 there.
        /// </summary>
        public int renderQueue { get; set; } = 2000;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public string[] shaderKeywords { get { return keywords.ToArray(); } set { keywords = new List<string>(value); } }

        public bool HasProperty(string propertyName)
        {
            // Only names set through SetFloat, SetColor or SetTexture count here; Unity asks the
            // shader instead, so a property the shader declares but no code has set is false here
            // and true in Unity.
            return floats.ContainsKey(propertyName) || colors.ContainsKey(propertyName) || textures.ContainsKey(propertyName);
        }

        public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out var v) ? v : 0f; }
        public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }
        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out var v) ? v : default(Color); }
        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out var v) ? v : null; }
        public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }
        public Vector2 GetTextureOffset(string propertyName) { return offsets.TryGetValue(propertyName, out var v) ? v : Vector2.zero; }
        public Vector2 GetTextureScale(string propertyName) { return scales.TryGetValue(propertyName, out var v) ? v : Vector2.one; }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { offsets["_MainTex"] = value; } }

        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            floats = new Dictionary<string, float>(mat.floats);
            colors = new Dictionary<string, Color>(mat.colors);
            textures = new Dictionary<string, Texture>(mat.textures);
            offsets = new Dictionary<string, Vector2>(mat.offsets);
            scales = new Dictionary<string, Vector2>(mat.scales);
            keywords = new List<string>(mat.keywords);
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector2[] uv4 { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public int subMeshCount { get; set; } = 1;
        public int vertexCount { get { return vertices.Length; } }
        /// <summary>
        /// Always true here, while in Unity a mesh imported without Read/Write enabled reports
        /// false.
        /// </summary>
        public bool isReadable { get { return true; } }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] mMaterials = new Material[0];
        [NonSerialized] bool ownsMaterial;

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
            set { mMaterials = new[] { value }; ownsMaterial = false; }
        }

        public Material[] sharedMaterials { get { return (Material[])mMaterials.Clone(); } set { mMaterials = (Material[])value.Clone(); ownsMaterial = false; } }

        /// <summary>As in Unity, reading it gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                var shared = sharedMaterial;
                if (shared == null || ownsMaterial) return shared;
                var own = new Material(shared) { name = shared.name + " (Instance)" };
                mMaterials[0] = own;
                ownsMaterial = true;
                return own;
            }
            set { sharedMaterial = value; ownsMaterial = value != null; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class Cubemap : Texture
    {
        readonly Color[][] faces = new Color[6][];
        readonly int size;

        public Cubemap(int width, TextureFormat format, bool mipmap)
        {
            size = Math.Max(1, width);
            this.format = format;
            for (int i = 0; i < 6; i++) faces[i] = new Color[size * size];
        }

        internal override void OwnCopies() { for (int i = 0; i < 6; i++) faces[i] = (Color[])faces[i].Clone(); }

        public override int width { get { return size; } set { } }
        public override int height { get { return size; } set { } }
        public TextureFormat format { get; private set; }

        public Color[] GetPixels(CubemapFace face) { return (Color[])faces[(int)face].Clone(); }
        public void SetPixels(Color[] colors, CubemapFace face) { Array.Copy(colors, faces[(int)face], Math.Min(colors.Length, size * size)); }
        public void Apply() { }
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Both do nothing here; in Unity Play starts the system and Emit spawns count particles at
        /// once.
        /// </summary>
        public void Play() { }
        public void Emit(int count) { }
    }

    public static class RenderSettings
    {
        /// <summary>The scene's skybox material; a scene starts with Unity's default one.</summary>
        public static Material skybox { get; set; } = new Material(Shader.Find("Skybox/Procedural")) { name = "Default-Skybox" };
        public static float ambientIntensity { get; set; } = 1f;
        public static float reflectionIntensity { get; set; } = 1f;
        public static int reflectionBounces { get; set; } = 1;
        public static Rendering.DefaultReflectionMode defaultReflectionMode { get; set; }
        public static Cubemap customReflection { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>No global illumination is computed.</summary>
        public static void UpdateEnvironment() { }
    }
}
