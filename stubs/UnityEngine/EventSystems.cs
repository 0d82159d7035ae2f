// Stand-in for the Unity engine: UnityEngine.EventSystems. UIBehaviour is the MonoBehaviour base of
// the UI components; EventSystem.current tells whether a pointer that Input reports lies over a
// raycast-taking graphic on a canvas, and holds the selected object. Pointer events reach
// handlers only through their callers (the game's own forwarding, or a test).
using System;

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
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
}
