// Stand-in for the Unity engine: the UI's controls (UnityEngine.UI Selectable, Button, Toggle,
// ToggleGroup, Slider, InputField, Dropdown, ScrollRect, ColorBlock). They keep their state and
// raise their events when a value changes, as Unity's do; a Selectable tints its target graphic
// with the colour of its state (normal or disabled). A tap the EventSystem delivers clicks a
// Button or Toggle that is active and interactable (its own flag and its parent CanvasGroups'),
// selects an InputField, opens a Dropdown's option list (a tap on an option picks it), and a drag moves a Slider's value. There is no on-screen keyboard: an
// InputField changes through its text (EventSystem.Type). A ScrollRect moves its content when dragged (kept
// inside the viewport, as the Clamped movement type does), glides with its velocity afterwards,
// and reports the new normalised position in LateUpdate.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        /// <summary>
        /// Unity's ColorBlock also holds a selectedColor, which this stub lacks.
        /// </summary>
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    disabledColor = new Color32(200, 200, 200, 128),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

        [SerializeField] bool mInteractable = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        public bool interactable
        {
            get { return mInteractable; }
            set { if (mInteractable == value) return; mInteractable = value; if (IsActive()) DoStateTransition(State, false); }
        }

        /// <summary>
        /// Only Normal or Disabled is ever reached here, so hovering or pressing never shows
        /// Unity's highlighted or pressed colour, and OnPointerUp has nothing to undo.
        /// </summary>
        SelectionState State { get { return mInteractable ? SelectionState.Normal : SelectionState.Disabled; } }

        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.currentSelectedGameObject = gameObject; }

        /// <summary>Its own flag, and no CanvasGroup above it that is not interactable.</summary>
        public virtual bool IsInteractable()
        {
            if (!mInteractable) return false;
            // Walks every ancestor; Unity stops at a CanvasGroup whose ignoreParentGroups is set,
            // a flag this stub's CanvasGroup does not have.
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData) { if (IsActive() && IsInteractable()) Select(); }
        public virtual void OnPointerUp(PointerEventData eventData) { }

        protected override void OnEnable() { DoStateTransition(State, true); }

        /// <summary>Tints the target graphic with the state's colour.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Only the colour-tint transition exists here; Unity's Selectable can instead swap
            // sprites or drive an animator, as its transition setting chooses.
            if (targetGraphic == null) return;
            var c = state == SelectionState.Highlighted ? colors.highlightedColor : state == SelectionState.Pressed ? colors.pressedColor
                : state == SelectionState.Disabled ? colors.disabledColor : colors.normalColor;
            targetGraphic.CrossFadeColor(c * colors.colorMultiplier, instant ? 0f : colors.fadeDuration, true, true);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Any pointer button clicks here; Unity's Button and Toggle react only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool mIsOn;
        [SerializeField] ToggleGroup mGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get { return mGroup; }
            set
            {
                if (mGroup != null) mGroup.UnregisterToggle(this);
                mGroup = value;
                if (mGroup != null && IsActive())
                {
                    mGroup.RegisterToggle(this);
                    if (mIsOn) mGroup.NotifyToggleOn(this);
                }
            }
        }

        /// <summary>In an active group that allows no switching off, the last toggle on stays on.</summary>
        public bool isOn
        {
            get { return mIsOn; }
            set
            {
                if (mIsOn == value) return;
                mIsOn = value;
                // This stub's group has no allowSwitchOff and acts as Unity's group with that flag
                // cleared, so the last toggle on in the group cannot be turned off.
                if (mGroup != null && IsActive() && (mIsOn || !mGroup.AnyTogglesOn()))
                {
                    mIsOn = true;
                    mGroup.NotifyToggleOn(this);
                }
                if (mIsOn == value) onValueChanged.Invoke(mIsOn);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (mGroup != null) mGroup.RegisterToggle(this);
        }
        protected override void OnDisable() { if (mGroup != null) mGroup.UnregisterToggle(this); }

        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized] readonly List<Toggle> toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in toggles.ToArray()) if (t != toggle) t.isOn = false;
        }

        internal bool AnyTogglesOn() { return toggles.Exists(t => t.isOn); }
    }

    public class Slider : Selectable, IDragHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float mMinValue, mMaxValue = 1f, mValue;

        public RectTransform handleRect { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get { return mMinValue; } set { mMinValue = value; this.value = mValue; } }
        public float maxValue { get { return mMaxValue; } set { mMaxValue = value; this.value = mValue; } }

        public float value
        {
            get { return mValue; }
            set
            {
                float v = Mathf.Clamp(value, mMinValue, mMaxValue);
                if (v == mValue) return;
                // handleRect is never moved as the value changes, while Unity's Slider repositions
                // its handle and fill.
                mValue = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>A horizontal drag across the slider's width moves the value from its minimum to its maximum.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            float width = ((RectTransform)transform).rect.width * transform.lossyScale.x;
            // Moves by the drag's horizontal delta over the slider's width; Unity's Slider sets
            // the value from the pointer's place along its handle area, follows its direction
            // setting and can round to whole numbers.
            if (IsActive() && IsInteractable() && width > 0f) value += eventData.delta.x / width * (mMaxValue - mMinValue);
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string mText = "";

        public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        /// <summary>
        /// Nothing in this stub raises onEndEdit; Unity raises it when editing of the field ends.
        /// </summary>
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get { return mText; }
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == mText) return;
                mText = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>Would open the device keyboard; there is none.</summary>
        public void ActivateInputField() { }

        /// <summary>
        /// A tap only selects the field here; Unity's InputField also starts editing.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) Select(); }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        [SerializeField] int mValue;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get { return mValue; }
            set
            {
                if (value == mValue || options.Count == 0) return;
                mValue = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(mValue);
            }
        }

        public void AddOptions(List<string> texts)
        {
            foreach (var t in texts) options.Add(new OptionData(t));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            mValue = 0;
            RefreshShownValue();
        }

        void RefreshShownValue()
        {
            if (captionText != null) captionText.text = mValue < options.Count ? options[mValue].text : "";
        }

        [NonSerialized] GameObject mList;

        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) Show(); }

        /// <summary>Opens the option list under the dropdown: an item per option (a Toggle named as Unity names it, with its label), which a tap picks, closing the list.</summary>
        public void Show()
        {
            if (mList != null) return;
            // Built from bare objects, with no template clone or blocker, and no item is checked
            // as the current choice, unlike Unity, which clones its template.
            mList = new GameObject("Dropdown List", typeof(RectTransform));
            mList.transform.SetParent(transform, false);
            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                var item = new GameObject("Item " + i + ": " + options[i].text, typeof(RectTransform), typeof(Toggle));
                item.transform.SetParent(mList.transform, false);
                new GameObject("Item Label", typeof(RectTransform), typeof(Text)).transform.SetParent(item.transform, false);
                item.GetComponentInChildren<Text>().text = options[i].text;
                item.GetComponent<Toggle>().onValueChanged.AddListener(on => { value = index; Hide(); });
            }
        }

        public void Hide() { if (mList != null) Destroy(mList); mList = null; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        const float DecelerationRate = 0.135f, ScrollSensitivity = 1f;

        [NonSerialized] bool dragging;
        [NonSerialized] Vector2 pointerStart, contentStart, prevPosition;
        [NonSerialized] Rect prevContent, prevView;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        RectTransform ViewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }
        Rect ViewBounds { get { return ViewRect.rect; } }

        /// <summary>The content's rect in the view's space, at least as large as the view.</summary>
        Rect ContentBounds
        {
            get
            {
                var r = content.rect;
                Vector2 a = ViewRect.InverseTransformPoint(content.TransformPoint(r.min));
                Vector2 b = ViewRect.InverseTransformPoint(content.TransformPoint(r.max));
                Vector2 min = Vector2.Min(a, b), size = Vector2.Max(a, b) - min, view = ViewBounds.size;
                for (int i = 0; i < 2; i++)
                {
                    float excess = view[i] - size[i];
                    if (excess <= 0f) continue;
                    min[i] -= excess * content.pivot[i];
                    size[i] = view[i];
                }
                return new Rect(min, size);
            }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            Rect c = ContentBounds, v = ViewBounds;
            if (c.size[axis] <= v.size[axis]) return v.min[axis] > c.min[axis] ? 1f : 0f;
            return (v.min[axis] - c.min[axis]) / (c.size[axis] - v.size[axis]);
        }

        void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            Rect c = ContentBounds, v = ViewBounds;
            float hidden = c.size[axis] - v.size[axis];
            float shift = v.min[axis] - value * hidden - c.min[axis];
            var pos = content.anchoredPosition;
            pos[axis] += shift;
            content.anchoredPosition = pos;
            var vel = velocity;
            vel[axis] = 0f;
            velocity = vel;
        }

        /// <summary>How far the content must move, after moving by delta, to lie within the view.</summary>
        Vector2 Overflow(Vector2 delta)
        {
            Rect c = ContentBounds, v = ViewBounds;
            Vector2 min = c.min + delta, max = c.max + delta, offset = Vector2.zero;
            for (int i = 0; i < 2; i++)
            {
                if (i == 0 ? !horizontal : !vertical) continue;
                if (min[i] > v.min[i]) offset[i] = v.min[i] - min[i];
                else if (max[i] < v.max[i]) offset[i] = v.max[i] - max[i];
            }
            return offset;
        }

        void MoveContentTo(Vector2 position)
        {
            var current = content.anchoredPosition;
            if (!horizontal) position.x = current.x;
            if (!vertical) position.y = current.y;
            position += Overflow(position - current);
            content.anchoredPosition = position;
        }

        Vector2 LocalPoint(Vector2 screen) { return ViewRect.InverseTransformPoint(screen); }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (content == null || !IsActive()) return;
            dragging = true;
            pointerStart = LocalPoint(eventData.position);
            contentStart = content.anchoredPosition;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || content == null || !IsActive()) return;
            MoveContentTo(contentStart + LocalPoint(eventData.position) - pointerStart);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }

        public virtual void OnScroll(PointerEventData eventData)
        {
            if (content == null || !IsActive()) return;
            var delta = eventData.scrollDelta;
            delta.y *= -1f;
            if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            MoveContentTo(content.anchoredPosition + delta * ScrollSensitivity);
        }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            float dt = Time.unscaledDeltaTime;
            var pos = content.anchoredPosition;
            if (dragging && dt > 0f)
                velocity = Vector2.Lerp(velocity, (pos - prevPosition) / dt, dt * 10f);
            else if (!dragging && velocity != Vector2.zero)
            {
                // Gliding always happens here; Unity's ScrollRect glides only when its inertia
                // flag is set.
                var v = velocity * Mathf.Pow(DecelerationRate, dt);
                // Velocity stops on both axes once its length falls under 1; Unity zeroes each
                // axis on its own when that axis falls under 1.
                if (v.magnitude < 1f) v = Vector2.zero;
                var target = pos + v * dt;
                var overflow = Overflow(target - pos);
                for (int i = 0; i < 2; i++) if (overflow[i] != 0f) v[i] = 0f;
                velocity = v;
                MoveContentTo(target);
            }
            Rect c = ContentBounds, view = ViewBounds;
            pos = content.anchoredPosition;
            if (pos != prevPosition || c != prevContent || view != prevView)
            {
                onValueChanged.Invoke(normalizedPosition);
                prevPosition = pos;
                prevContent = c;
                prevView = view;
            }
        }
    }
}
