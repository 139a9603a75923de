// Stand-in for the Unity engine: EventSystem, input modules and raycasters.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Base of the UI components: the lifecycle hooks that the program's subclasses override.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
    }

    // Each frame, runs the first enabled input module on its GameObject (the first enabled EventSystem only).
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> _enabled = new List<EventSystem>();
        BaseInputModule _module;

        public static EventSystem current { get { return _enabled.Count > 0 ? _enabled[0] : null; } }

        public int pixelDragThreshold { get; } = 10;

        // The program sets a selection but never reads it back, so none is kept.
        public void SetSelectedGameObject(GameObject selected) { }

        // Asks every enabled raycaster, then orders the hits nearest first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in BaseRaycaster.Enabled.ToArray())
                raycaster.Raycast(eventData, raycastResults);
            raycastResults.Sort((a, b) => a.distance != b.distance ? a.distance.CompareTo(b.distance) : a.index.CompareTo(b.index));
        }

        protected override void OnEnable() { _enabled.Add(this); }

        protected override void OnDisable() { _enabled.Remove(this); }

        // A newly chosen module is activated this frame and first processed on the next.
        void Update()
        {
            if (current != this) return;
            BaseInputModule chosen = null;
            foreach (var module in GetComponents<BaseInputModule>())
                if (module.isActiveAndEnabled) { chosen = module; break; }
            if (chosen == null) return;
            if (chosen != _module)
            {
                _module = chosen;
                _module.ActivateModule();
                return;
            }
            _module.Process();
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        EventSystem _eventSystem;

        protected EventSystem eventSystem { get { return _eventSystem != null ? _eventSystem : (_eventSystem = GetComponent<EventSystem>()); } }

        public abstract void Process();
        public virtual void ActivateModule() { }

        // No module of the program has anything to undo when it is let go.
        public void DeactivateModule() { }

        // The first result that hit an object (an empty result when there is none).
        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (var candidate in candidates)
                if (candidate.gameObject != null) return candidate;
            return new RaycastResult();
        }

        // The nearest object that is a parent (or the object itself) of both, or null.
        protected static GameObject FindCommonRoot(GameObject first, GameObject second)
        {
            if (first == null || second == null) return null;
            for (var a = first.transform; a != null; a = a.parent)
                for (var b = second.transform; b != null; b = b.parent)
                    if (a == b) return a.gameObject;
            return null;
        }

        // Moves the pointer's hover to newTarget: the objects it leaves get an exit, those it reaches an enter;
        // their shared parents get neither.
        protected void HandlePointerExitAndEnter(PointerEventData pointer, GameObject newTarget)
        {
            if (newTarget == null || pointer.pointerEnter == null)
            {
                foreach (var left in pointer.hovered.ToArray())
                    ExecuteEvents.Execute(left, pointer, ExecuteEvents.pointerExitHandler);
                pointer.hovered.Clear();
                if (newTarget == null) { pointer.pointerEnter = null; return; }
            }
            if (pointer.pointerEnter == newTarget) return;

            var shared = FindCommonRoot(pointer.pointerEnter, newTarget);
            for (var t = pointer.pointerEnter != null ? pointer.pointerEnter.transform : null; t != null && t.gameObject != shared; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, pointer, ExecuteEvents.pointerExitHandler);
                pointer.hovered.Remove(t.gameObject);
            }
            pointer.pointerEnter = newTarget;
            for (var t = newTarget.transform; t != null && t.gameObject != shared; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
                pointer.hovered.Add(t.gameObject);
            }
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        readonly Dictionary<int, PointerEventData> _pointers = new Dictionary<int, PointerEventData>();

        // The pointer of that id; with create, a new one is made when missing (and true returned).
        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (_pointers.TryGetValue(id, out data) || !create) return false;
            data = new PointerEventData(eventSystem);
            _pointers.Add(id, data);
            return true;
        }

        // A pressed pointer that moves starts dragging once it has gone pixelDragThreshold from the press
        // (at once when the object asked for no threshold); dragging away from the pressed object lets it go.
        protected virtual void ProcessDrag(PointerEventData pointer)
        {
            if (pointer.pointerDrag == null || pointer.delta.sqrMagnitude <= 0f) return;
            if (!pointer.dragging)
            {
                float threshold = eventSystem.pixelDragThreshold;
                if (pointer.useDragThreshold && (pointer.position - pointer.pressPosition).sqrMagnitude < threshold * threshold) return;
                ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.beginDragHandler);
                pointer.dragging = true;
            }
            if (pointer.pointerPress != pointer.pointerDrag)
            {
                ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
                pointer.eligibleForClick = false;
                pointer.pointerPress = null;
                pointer.rawPointerPress = null;
            }
            ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.dragHandler);
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> Enabled = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable() { Enabled.Add(this); }
        protected override void OnDisable() { Enabled.Remove(this); }
    }

    // Casts the ray of its camera through the pointer's screen position against the physics colliders.
    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        public override Camera eventCamera { get { return GetComponent<Camera>(); } }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var cam = eventCamera;
            if (cam == null) return;
            var hits = Physics.RaycastAll(cam.ScreenPointToRay(eventData.position), cam.farClipPlane, cam.cullingMask);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var hit in hits)
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.collider.gameObject,
                    module = this,
                    distance = hit.distance,
                    worldPosition = hit.point,
                    worldNormal = hit.normal,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count
                });
        }
    }
}
