// Stand-in for the Unity engine: Profiler (memory sizes measured from the objects' own data and
// the .NET heap), StackTraceUtility, TouchScreenKeyboard (there is no on-screen keyboard),
// ScriptableObject and the SceneManagement namespace (nothing in it is called).
using System;

namespace UnityEngine
{
    public static class Profiler
    {
        /// <summary>The bytes an object's data takes: pixels, mesh arrays or text; 0 for the rest.</summary>
        public static int GetRuntimeMemorySize(Object o)
        {
            switch (o)
            {
                case Texture2D t: return t.width * t.height * 4;
                case Cubemap c: return 6 * c.width * c.height * 4;
                case Mesh m: return m.vertexCount * (12 + 12 + 16 + 16 + 8 * 4) + m.triangles.Length * 4;
                case TextAsset a: return a.bytes.Length;
                default: return 0;
            }
        }

        public static uint GetMonoHeapSize() { return (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().HeapSizeBytes); }
        public static uint GetMonoUsedSize() { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStringFromException(object exception) { return exception == null ? "" : exception.ToString(); }
    }

    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialization.FillNulls(so);
            return so;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
