/*
 * Base for the VR input modules, holding the single pointer record, id 0, that subclasses read and
 * write each frame. Process fetches or creates and resets that record, so an override calls it
 * first before filling in position and raycast; ProcessPress then turns press and release flags
 * into down, up, click and drag events on it.
 */
using BRITENEX.Controls;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace BRITENEX.Controls
{
    public abstract class BaseVRInputModule : PointerInputModule
    {
        protected PointerEventData _pointerData;

        public abstract bool CanEnableModule();

        public abstract void UpdateAllRaycasters();

        public abstract void UpdateAllRaycasters(GameObject rootGameObject);

        public override void Process()
        {
            // The third argument asks PointerInputModule to create the record when none exists for
            // id 0, so after the first frame the same object is reused.
            GetPointerData(0, out _pointerData, true);

            if (_pointerData == null)
            {
                return;
            }

            _pointerData.Reset();
        }

        /// <summary>
        /// On press, presses the object under the pointer; on release, raises up, then a click if
        /// the pointer is still over the pressed object, and ends a drag.
        /// </summary>
        protected void ProcessPress(bool pressed, bool released)
        {
            // Both branches read the raycast the subclass stored beforehand; when pressed and
            // released are both true, the press runs first and its state is cleared in the same
            // call.
            GameObject go = _pointerData.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                _pointerData.pressPosition = _pointerData.position;
                _pointerData.pointerPressRaycast = _pointerData.pointerCurrentRaycast;
                _pointerData.eligibleForClick = true;
                _pointerData.rawPointerPress = go;
                _pointerData.pointerPress = ExecuteEvents.ExecuteHierarchy(go, _pointerData, ExecuteEvents.pointerDownHandler)
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
                _pointerData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
                if (_pointerData.pointerDrag != null)
                    ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.initializePotentialDrag);
            }

            if (!released)
                return;

            ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);
            // A click fires only when the release lands on the same click handler that was
            // pressed; releasing elsewhere sends just the up event.
            if (_pointerData.eligibleForClick && _pointerData.pointerPress != null
                && _pointerData.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(go))
                ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerClickHandler);
            if (_pointerData.pointerDrag != null && _pointerData.dragging)
                ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);

            _pointerData.eligibleForClick = false;
            _pointerData.dragging = false;
            _pointerData.pointerPress = null;
            _pointerData.rawPointerPress = null;
            _pointerData.pointerDrag = null;
        }

        public bool IsPointerOverGameObject(string layerNameFilter)
        {
            if (_pointerData.pointerEnter == null
                || string.IsNullOrEmpty(layerNameFilter))
            {
                return false;
            }

            // NameToLayer returns -1 for an unknown layer name, and no object's layer equals -1,
            // so an unknown name yields false.
            if (_pointerData.pointerEnter.layer == LayerMask.NameToLayer(layerNameFilter))
            {
                return true;
            }

            return false;
        }
    }
}
