// Stand-in for the Unity engine: UnityEngine.EventSystems. UIBehaviour is the MonoBehaviour base of
// the UI components; EventSystem.current tells whether a pointer that Input reports lies over a
// raycast-taking graphic on a canvas, and holds the selected object. The host (the start program
// or a test) names the object a finger lands on, as the screen would report it, and the
// EventSystem delivers the pointer events as Unity's does for a touch: enter and exit to the object
// and those above it, the others to the first object from there up that handles them; a tap holds
// the finger down for one frame (down, up, and a click when the press and click handlers are the
// same object), a drag moves it over frames (down, begin, drag, end, up), and typing fills an
// InputField. An exception from a handler is logged (Debug.LogException) and the event goes on,
// as Unity's ExecuteEvents does.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; internal set; }

        protected override void OnEnable() { if (current == null) current = this; }
        protected override void OnDisable() { if (current == this) current = null; }

        /// <summary>The mouse (a button pressed this frame).</summary>
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        /// <summary>A touch with this finger id, or the mouse for a negative id.</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 point;
            if (pointerId < 0)
            {
                if (!Input.AnyMouseButtonDown) return false;
                point = Input.mousePosition;
            }
            else
            {
                int i = 0;
                while (i < Input.touchCount && Input.GetTouch(i).fingerId != pointerId) i++;
                if (i == Input.touchCount) return false;
                point = Input.GetTouch(i).position;
            }
            foreach (var g in FindObjectsOfType<UI.Graphic>())
                if (g.raycastTarget && g.GetComponentInParent<Canvas>() != null && g.BlocksRaycasts() && g.ScreenRect().Contains(point)) return true;
            return false;
        }

        /// <summary>
        /// A finger down on the object, held for one frame, and lifted: enter and down, a frame,
        /// then up, the click (when the press and click handlers are the same object) and exit.
        /// False if the object is inactive or nothing there takes a press or click.
        /// </summary>
        public static bool Tap(GameObject target)
        {
            if (!Reaches(target)) return false;
            var data = new PointerEventData(current) { position = target.transform.position };
            var press = Touch(target, data);
            var click = Handler<IPointerClickHandler>(target);
            if (press == null) press = click;
            EngineLoop.RunFrame();
            Lift(target, press, data);
            if (press != null && press == click) Send<IPointerClickHandler>(click, h => h.OnPointerClick(data));
            return press != null;
        }

        /// <summary>A finger down on the object, moved by delta (screen pixels) over a frame and lifted; false if nothing there takes a drag.</summary>
        public static bool Drag(GameObject target, Vector2 delta)
        {
            if (!Reaches(target) || Handler<IDragHandler>(target) == null) return false;
            var data = new PointerEventData(current) { position = target.transform.position };
            var press = Touch(target, data);
            Send<IInitializePotentialDragHandler>(target, h => h.OnInitializePotentialDrag(data));
            EngineLoop.RunFrame();
            var dragged = Send<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
            data.delta = delta;
            data.position += delta;
            Send<IDragHandler>(target, h => h.OnDrag(data));
            EngineLoop.RunFrame();
            Send<IEndDragHandler>(dragged ?? target, h => h.OnEndDrag(data));
            Lift(target, press, data);
            return true;
        }

        /// <summary>Whether a finger can land on the object: it is active and no CanvasGroup from it up lets raycasts through.</summary>
        public static bool Reaches(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            for (var t = target.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return false;
            }
            return true;
        }

        /// <summary>The finger lands: enter on the object and each one above it, down to the first that takes it.</summary>
        static GameObject Touch(GameObject target, PointerEventData data)
        {
            foreach (var t in Above(target)) foreach (var h in Handlers<IPointerEnterHandler>(t)) Execute(() => h.OnPointerEnter(data));
            return Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
        }

        /// <summary>The finger lifts: up to the pressed object, then exit from the object and each one above it.</summary>
        static void Lift(GameObject target, GameObject press, PointerEventData data)
        {
            Send<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            foreach (var t in Above(target)) foreach (var h in Handlers<IPointerExitHandler>(t)) Execute(() => h.OnPointerExit(data));
        }

        static List<GameObject> Above(GameObject target)
        {
            var list = new List<GameObject>();
            for (var t = target.transform; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }

        /// <summary>A tap on the input field, the text typed into it (its value changes) and the keyboard's Done (its edit ends).</summary>
        public static bool Type(GameObject target, string text)
        {
            var field = target == null ? null : target.GetComponentInParent<UI.InputField>();
            if (field == null || !Tap(field.gameObject) || !field.IsInteractable()) return false;
            Execute(() => field.text = text);
            Execute(() => field.onEndEdit.Invoke(field.text));
            return true;
        }

        /// <summary>The active, enabled components of the object that handle T.</summary>
        static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler
        {
            var list = new List<T>();
            if (go != null && go.activeInHierarchy)
                foreach (var c in go.GetComponents<T>()) if (!(c is Behaviour b) || b.isActiveAndEnabled) list.Add(c);
            return list;
        }

        /// <summary>The first object from target up that handles T.</summary>
        static GameObject Handler<T>(GameObject target) where T : class, IEventSystemHandler
        {
            for (var t = target == null ? null : target.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        static GameObject Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            var handler = Handler<T>(target);
            if (handler != null) foreach (var h in Handlers<T>(handler)) Execute(() => call(h));
            return handler;
        }

        /// <summary>Calls a handler; an exception is logged, as Unity logs it, and the event goes on.</summary>
        static void Execute(Action call)
        {
            try { call(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (EngineLoop.RethrowExceptions) throw;
            }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
}
