// Stand-in for the Unity engine: AssetBundle, AssetBundleRequest and Caching. A bundle is what
// the stand-in game server serves for it: a zip whose entries are the bundle's assets, named by
// their paths. A text entry loads as a TextAsset and an image as a Texture2D; any other asset
// (.mat Material, .prefab/.fbx GameObject, .cubemap Cubemap, or whatever type is asked) loads as
// a blank placeholder of the asked type. Loaded assets are kept, so a second load gives the same
// object. Bundles are not kept on disk, so the cache has nothing to clean.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp" };

        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        bool unloaded;

        AssetBundle() { }

        /// <summary>The bundle in these bytes, or null (with an error logged) when they are not one.</summary>
        internal static AssetBundle FromBytes(byte[] data)
        {
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    foreach (var e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        using (var s = e.Open())
                        using (var m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            bundle.entries[e.FullName.ToLowerInvariant()] = m.ToArray();
                        }
                    }
                }
                return bundle;
            }
            catch (InvalidDataException)
            {
                Debug.LogError("The AssetBundle can't be loaded because it is not a valid AssetBundle.");
                return null;
            }
        }

        public string[] GetAllAssetNames() { return unloaded ? new string[0] : entries.Keys.ToArray(); }

        public bool Contains(string name) { return Find(name) != null; }

        string Find(string name)
        {
            if (unloaded || name == null) return null;
            name = name.ToLowerInvariant();
            if (entries.ContainsKey(name)) return name;
            return entries.Keys.FirstOrDefault(k => Path.GetFileName(k) == name || Path.GetFileNameWithoutExtension(k) == name);
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        Object LoadAsset(string name, Type type)
        {
            var key = Find(name);
            return key == null ? null : Load(key, type);
        }

        Object Load(string key, Type type)
        {
            if (loaded.TryGetValue(key, out var asset) && type.IsInstanceOfType(asset)) return asset;
            string ext = Path.GetExtension(key);
            if (TextExtensions.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(entries[key]);
            else if (ImageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D)))
            {
                var tex = new Texture2D(2, 2);
                if (!tex.LoadImage(entries[key])) tex.SetBlank(8, 8);
                asset = tex;
            }
            else asset = Blank(type == typeof(Object) ? TypeOfExtension(ext) : type);
            if (asset == null) return null;
            asset.name = Path.GetFileNameWithoutExtension(key);
            loaded[key] = asset;
            return asset;
        }

        static Type TypeOfExtension(string ext)
        {
            switch (ext)
            {
                case ".mat": return typeof(Material);
                case ".prefab": case ".fbx": return typeof(GameObject);
                case ".cubemap": return typeof(Cubemap);
                default: return typeof(TextAsset);
            }
        }

        static Object Blank(Type type)
        {
            if (type == typeof(GameObject)) return GameObject.CreateBare("", true);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(8, 8);
            if (type == typeof(Cubemap)) return new Cubemap(8, TextureFormat.RGBA32, false);
            if (type == typeof(TextAsset)) return new TextAsset();
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            return (Object)Activator.CreateInstance(type, true);
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest(new[] { LoadAsset(name, typeof(T)) });
        }

        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
        {
            if (unloaded) return new AssetBundleRequest(new Object[0]);
            return new AssetBundleRequest(entries.Keys.OrderBy(k => k, StringComparer.Ordinal).Select(k => Load(k, typeof(T))).Where(a => a != null).ToArray());
        }

        /// <summary>The bundle can load nothing more; with true, what it loaded is destroyed as well.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in loaded.Values) DestroyImmediate(a);
            loaded.Clear();
            unloaded = true;
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] assets;
        internal AssetBundleRequest(Object[] assets) { this.assets = assets; }

        public Object asset { get { return assets.Length > 0 ? assets[0] : null; } }
        public Object[] allAssets { get { return assets; } }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }

        /// <summary>Nothing is cached, so the cache is already clean.</summary>
        public static bool CleanCache() { return true; }
    }
}
