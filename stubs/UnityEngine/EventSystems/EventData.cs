// Stand-in for the Unity engine: EventSystems event data, handler interfaces and ExecuteEvents dispatch.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        /// <summary>
        /// This stub drops the event system it is given, unlike Unity, whose event data keeps it to
        /// reach the current input module and the selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }

        // Nothing marks an event as used, so a reset has nothing to clear.
        public void Reset() { }
    }

    // One pointer's state, kept by the input module from frame to frame.
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public List<GameObject> hovered { get; } = new List<GameObject>();
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public float clickTime { get; set; }

        public Camera pressEventCamera { get { var raycaster = pointerPressRaycast.module; return raycaster != null ? raycaster.eventCamera : null; } }
    }

    // What one raycaster found under a pointer.
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        public void Clear() { this = new RaycastResult(); }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>
        /// Event data that is not a PointerEventData makes this cast throw InvalidCastException,
        /// whereas Unity's pointer callbacks check the type first and throw ArgumentException;
        /// either way Execute logs the exception and goes on to the next handler.
        /// </summary>
        static EventFunction<T> Pointer<T>(Action<T, PointerEventData> call) { return (handler, data) => call(handler, (PointerEventData)data); }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = Pointer<IPointerEnterHandler>((h, d) => h.OnPointerEnter(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = Pointer<IPointerExitHandler>((h, d) => h.OnPointerExit(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = Pointer<IPointerDownHandler>((h, d) => h.OnPointerDown(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = Pointer<IPointerUpHandler>((h, d) => h.OnPointerUp(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = Pointer<IPointerClickHandler>((h, d) => h.OnPointerClick(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = Pointer<IInitializePotentialDragHandler>((h, d) => h.OnInitializePotentialDrag(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = Pointer<IBeginDragHandler>((h, d) => h.OnBeginDrag(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = Pointer<IDragHandler>((h, d) => h.OnDrag(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = Pointer<IEndDragHandler>((h, d) => h.OnEndDrag(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = Pointer<IScrollHandler>((h, d) => h.OnScroll(d));
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        // The components of an active object that take events of type T (a disabled Behaviour takes none).
        static List<T> HandlersOn<T>(GameObject target) where T : IEventSystemHandler
        {
            var found = new List<T>();
            if (target == null || !target.activeInHierarchy) return found;
            foreach (var component in target.GetComponents<Component>())
            {
                if (!(component is T)) continue;
                var behaviour = component as Behaviour;
                if (behaviour == null || behaviour.isActiveAndEnabled) found.Add((T)(object)component);
            }
            return found;
        }

        // Calls every handler of T on the target; a handler's exception is logged and the others still run.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = HandlersOn<T>(target);
            foreach (var handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        // Sends the event to the first object from root upwards that takes it, and returns that object.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var receiver = GetEventHandler<T>(root);
            if (receiver != null) Execute(receiver, eventData, callbackFunction);
            return receiver;
        }

        // The first object from root upwards with a handler of T.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (HandlersOn<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }
    }
}
