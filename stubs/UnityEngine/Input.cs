// Stand-in for the Unity engine: Input and Physics. There is no touch screen, mouse or keyboard:
// nothing is pressed unless the host or a test says so (SetTouches stays until changed; a pressed
// key or mouse button is down for the next frame only). No colliders are simulated, so casts hit
// nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Return = 13, Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<int> buttonsDown = new HashSet<int>();
        static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }
        internal static bool AnyMouseButtonDown { get { return buttonsDown.Count > 0; } }

        /// <summary>The touches the screen reports from now on.</summary>
        public static void SetTouches(params Touch[] current) { touches = current ?? new Touch[0]; }

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        /// <summary>The mouse button goes down at this position in the next frame.</summary>
        public static void PressMouseButton(int button, Vector3 position) { buttonsDown.Add(button); mousePosition = position; }

        internal static void EndFrame() { keysDown.Clear(); buttonsDown.Clear(); }
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Transform transform { get { return null; } }
    }

    public static class Physics
    {
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) { hitInfo = default(RaycastHit); return false; }
    }
}
