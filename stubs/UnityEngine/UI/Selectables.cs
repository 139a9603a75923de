// Stand-in for the Unity engine: UI selectables (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // A control that takes pointer events while it is interactable. It shows no states (nothing is drawn),
    // so its pointer handlers do nothing of their own; they are there for the dispatch and for subclasses.
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler
    {
        bool _interactable = true;

        public bool interactable { get { return _interactable; } set { _interactable = value; } }

        public Image image { get { return GetComponent<Image>(); } }

        // Interactable itself, enabled, and no enabled CanvasGroup above it (or on it) forbids interaction.
        protected bool Usable()
        {
            if (!_interactable || !isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable) return false;
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Usable()) onClick.Invoke();
        }
    }

    // A toggle in a group: turning one on turns the group's others off, and the one that is on can't be turned
    // off (it stays on, and says so again).
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();
        bool _on;
        ToggleGroup _group;

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                if (_group != null) _group.Leave(this);
                _group = value;
                JoinGroup();
            }
        }

        public bool isOn
        {
            get { return _on; }
            set
            {
                if (_on == value) return;
                _on = value;
                if (InActiveGroup())
                {
                    if (!_on && !_group.AnyOtherOn(this)) _on = true;
                    if (_on) _group.TurnOthersOff(this);
                }
                onValueChanged.Invoke(_on);
            }
        }

        bool InActiveGroup() { return _group != null && _group.isActiveAndEnabled && isActiveAndEnabled; }

        void JoinGroup()
        {
            if (_group == null || !isActiveAndEnabled) return;
            _group.Join(this);
            if (_on) _group.TurnOthersOff(this);
        }

        protected override void OnEnable() { JoinGroup(); }

        protected override void OnDisable() { if (_group != null) _group.Leave(this); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Usable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> _members = new List<Toggle>();

        // The members that still name this group (a copied group may list the original's toggles).
        IEnumerable<Toggle> Members() { return _members.Where(t => t != null && t.group == this).ToArray(); }

        internal void Join(Toggle toggle) { if (!_members.Contains(toggle)) _members.Add(toggle); }
        internal void Leave(Toggle toggle) { _members.Remove(toggle); }
        internal bool AnyOtherOn(Toggle toggle) { return Members().Any(t => t != toggle && t.isOn); }

        internal void TurnOthersOff(Toggle keep)
        {
            foreach (var toggle in Members())
                if (toggle != keep) toggle.isOn = false;
        }

        // A group starts with one toggle on: the first that is on, else its first toggle.
        protected override void Start()
        {
            var members = Members().ToList();
            var on = members.FirstOrDefault(t => t.isOn) ?? members.FirstOrDefault();
            if (on == null) return;
            on.isOn = true;
            TurnOthersOff(on);
        }
    }

    // A horizontal value from 0 to maxValue (nothing sets another minimum); pressing or dragging over it moves
    // the value to the pointer's place along its rectangle.
    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float _max = 1;
        float _value;

        public float minValue { get { return 0f; } }
        public float maxValue { get { return _max; } set { _max = value; this.value = _value; } }
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        public float value
        {
            get { return _value; }
            set
            {
                float clamped = Mathf.Clamp(value, 0f, _max);
                if (clamped == _value) return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        void MoveToPointer(PointerEventData eventData)
        {
            var area = (RectTransform)transform;
            Vector2 local;
            if (!Usable() || area.rect.width <= 0 || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out local)) return;
            value = _max * Mathf.Clamp01((local.x - area.rect.xMin) / area.rect.width);
        }

        public override void OnPointerDown(PointerEventData eventData) { MoveToPointer(eventData); }
        public virtual void OnDrag(PointerEventData eventData) { MoveToPointer(eventData); }

        // A slider follows the pointer from the first pixel of a drag.
        public void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    // A value from 0 to 1, rounded to numberOfSteps positions when there are more than one.
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        float _value;

        public int numberOfSteps { get; set; }
        public float size { get; set; }
        public ScrollEvent onValueChanged { get; } = new ScrollEvent();

        public float value
        {
            get { return numberOfSteps > 1 ? Mathf.Round(_value * (numberOfSteps - 1)) / (numberOfSteps - 1) : _value; }
            set
            {
                float before = this.value;
                _value = Mathf.Clamp01(value);
                if (this.value != before) onValueChanged.Invoke(this.value);
            }
        }
    }
}
