// Stand-in for the Unity engine: placeholders for the types still to be written (removed as they are).
using System;

namespace UnityEngine.SceneManagement { public static class SceneManager {} }
namespace UnityEngine.Rendering { public enum DefaultReflectionMode { Skybox, Custom } public enum ShadowCastingMode { Off, On } }
namespace UnityEngine {
   
 public class Animator : Behaviour {} public class Material : Object {} public class Light : Behaviour {} public class Camera : Behaviour {}
 public class Cubemap : Texture {} public enum CubemapFace { PositiveX }  
 public class AssetBundle : Object {} public class AssetBundleRequest : AsyncOperation {} public static class Caching {}
 public class Renderer : Component {} public class MeshRenderer : Renderer {} public class MeshFilter : Component {} public class Mesh : Object {}
 public class ParticleSystem : Component {} public class AudioSource : Behaviour {} public class AudioClip : Object {}
 public class AndroidJavaObject {} public class AndroidJavaClass : AndroidJavaObject {} public class AndroidJavaProxy {}
   public class ScriptableObject : Object {}
 public enum RenderingPath { DeferredLighting } public static class RenderSettings {} public static class DynamicGI {}
    
 public class TouchScreenKeyboard {} public static class Profiler {} public static class StackTraceUtility {} 
 public enum LightRenderMode { Auto } public enum LightShadows { None } public enum LightType { Spot } public enum MaterialGlobalIlluminationFlags { None }
   public class Shader : Object {} 
}
