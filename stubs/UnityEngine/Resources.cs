// Stand-in for the Unity engine: Resources, serving what the project ships under src/Resources/
// (copied beside the program): a text file loads as a TextAsset, an image as a Texture2D, a
// prefab (.prefab) as its GameObject and a material (.mat) as a Material, each of these two built
// once per path (Prefab.cs). A missing asset loads as null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp" };

        static string Root
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("SPACE_RESOURCES");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "Resources") : dir;
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var registered = EngineLoop.FindAsset(path);
            if (registered != null) return systemTypeInstance.IsInstanceOfType(registered) ? registered : null;
            var file = FindFile(path);
            if (file == null) return null;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object asset = null;
            if (ext == ".prefab" || ext == ".mat")
            {
                asset = ext == ".prefab" ? Prefab.LoadPrefab(file) : Prefab.LoadMaterial(file);
                asset.name = Path.GetFileName(path);
                EngineLoop.AddAsset(path, asset);
                return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
            }
            if (TextExtensions.Contains(ext) && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                asset = new TextAsset(File.ReadAllBytes(file));
            else if (ImageExtensions.Contains(ext) && systemTypeInstance.IsAssignableFrom(typeof(Texture2D)))
            {
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(File.ReadAllBytes(file))) asset = tex;
            }
            if (asset != null) asset.name = Path.GetFileName(path);
            return asset;
        }

        static string FindFile(string path)
        {
            var full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(full);
            // The first file whose name without extension matches is taken, whatever type was
            // asked for, so with a.png and a.txt side by side Load<TextAsset>("a") can find the
            // image and return null; Unity picks the asset of the requested type.
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem);
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// The asset is loaded synchronously before this returns, whereas Unity loads it over later
        /// frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(Load(path, type)); }

        /// <summary>
        /// Nothing is unloaded here; Unity frees the assets no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        /// <summary>The loaded objects of the type (scene objects, assets and the objects the code created), in an array of that type.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = Object.Loaded().FindAll(type.IsInstanceOfType);
            var result = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(result);
            return result;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return (T[])FindObjectsOfTypeAll(typeof(T)); }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly Object mAsset;
        internal ResourceRequest(Object asset) { mAsset = asset; }
        public Object asset { get { return mAsset; } }
    }

    public class TextAsset : Object
    {
        readonly byte[] mBytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { mBytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { mBytes = bytes; }

        public string text
        {
            get
            {
                var s = System.Text.Encoding.UTF8.GetString(mBytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes { get { return mBytes; } }
        public override string ToString() { return text; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }

    /// <summary>Writes the fields Unity serialises (public or [SerializeField]) as JSON, through System.Text.Json.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var node = ToNode(obj, 0);
            return node.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        static System.Text.Json.Nodes.JsonNode ToNode(object value, int depth)
        {
            switch (value)
            {
                case null: return null;
                case string s: return System.Text.Json.Nodes.JsonValue.Create(s);
                case bool b: return System.Text.Json.Nodes.JsonValue.Create(b);
                case Enum e: return System.Text.Json.Nodes.JsonValue.Create(Convert.ToInt64(e));
                case Object o: return new System.Text.Json.Nodes.JsonObject { ["instanceID"] = o.GetInstanceID() };
            }
            var t = value.GetType();
            if (t.IsPrimitive) return System.Text.Json.Nodes.JsonValue.Create(Convert.ToDouble(value));
            if (value is System.Collections.IList list)
            {
                var arr = new System.Text.Json.Nodes.JsonArray();
                foreach (var item in list) arr.Add(ToNode(item, depth + 1));
                return arr;
            }
            var result = new System.Text.Json.Nodes.JsonObject();
            if (depth > 7) return result;
            foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                if (f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
                result[f.Name] = ToNode(f.GetValue(value), depth + 1);
            }
            return result;
        }
    }
}
