/*
 * Turns touch or mouse button 0 into pointer events while XR is off. Each frame it raycasts at the
 * finger, updates enter and exit, and runs press and drag handling. Once a held finger has moved
 * past the drag threshold, the movement becomes touchpad pan gestures. These go to the
 * ITouchPadHandler chosen when the finger went down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;

namespace BRITENEX.Controls.Modules
{
    /// <summary>
    /// Touch-screen mode with VR off: the finger points, touching then lifting clicks, and a swipe
    /// pans the list under the finger.
    /// </summary>
    public class DeviceTouchInputModule : BaseVRInputModule
    {
        /// <summary>
        /// Reused every frame, since RaycastAll clears and refills it.
        /// </summary>
        private readonly List<RaycastResult> _raycastResults = new List<RaycastResult>();
        /// <summary>
        /// Chosen only on the press frame and kept until the next press, so a pan keeps going to it
        /// even after the finger leaves it.
        /// </summary>
        private GameObject _panHandler;
        /// <summary>
        /// True from the first Pan until release; it decides when Begin is sent and whether End is
        /// sent.
        /// </summary>
        private bool _panning;

        public override bool CanEnableModule()
        {
            return !XRSettings.enabled;
        }

        public override void UpdateAllRaycasters()
        {
        }

        public override void UpdateAllRaycasters(GameObject rootGameObject)
        {
        }

        /// <summary>
        /// The finger also points at 3D objects, through a physics raycaster on the camera.
        /// </summary>
        public override void ActivateModule()
        {
            base.ActivateModule();
            if (Camera.main != null && Camera.main.GetComponent<PhysicsRaycaster>() == null)
                Camera.main.gameObject.AddComponent<PhysicsRaycaster>();
        }

        public override void Process()
        {
            base.Process();

            Vector2 position = Input.mousePosition;
            // Taken before position is overwritten, so delta is the movement since the previous
            // frame.
            _pointerData.delta = position - _pointerData.position;
            _pointerData.position = position;
            eventSystem.RaycastAll(_pointerData, _raycastResults);
            _pointerData.pointerCurrentRaycast = FindFirstRaycast(_raycastResults);
            HandlePointerExitAndEnter(_pointerData, _pointerData.pointerCurrentRaycast.gameObject);

            // No pan on the press frame itself; later frames pan only while held, moving, and at
            // least pixelDragThreshold from the press point.
            if (Input.GetMouseButtonDown(0))
                _panHandler = ExecuteEvents.GetEventHandler<ITouchPadHandler>(_pointerData.pointerCurrentRaycast.gameObject);
            else if (Input.GetMouseButton(0) && _panHandler != null && _pointerData.delta != Vector2.zero
                && Vector2.Distance(_pointerData.position, _pointerData.pressPosition) >= eventSystem.pixelDragThreshold)
                Pan();

            ProcessPress(Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            if (Input.GetMouseButton(0))
                ProcessDrag(_pointerData);

            // End goes only to a finger that actually panned.
            if (Input.GetMouseButtonUp(0) && _panning)
                ExecuteEvents.Execute<ITouchPadHandler>(_panHandler, _pointerData, (h, d) => h.OnEndTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, _pointerData.position)));
            if (Input.GetMouseButtonUp(0))
                _panning = false;
        }

        /// <summary>
        /// A swipe pans the touchpad handler under the finger, as a list follows the finger; a
        /// finger that has panned no longer clicks.
        /// </summary>
        private void Pan()
        {
            Vector2 delta = _pointerData.delta;
            // A delta of (3, -10) gives velocity (60, -200); |y| wins, and y < 0 maps to Up.
            var args = new TouchPadArgs(TouchPadGestureType.PAN, _pointerData.position) { velocity = delta * 20f };
            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                args.direction = delta.x < 0 ? MoveDirection.Left : MoveDirection.Right;
            else
                args.direction = delta.y > 0 ? MoveDirection.Down : MoveDirection.Up;

            if (!_panning)
                ExecuteEvents.Execute<ITouchPadHandler>(_panHandler, _pointerData, (h, d) => h.OnBeginTouchPad(args));
            _panning = true;
            // Keeps the later release from counting as a click.
            _pointerData.eligibleForClick = false;
            ExecuteEvents.Execute<ITouchPadHandler>(_panHandler, _pointerData, (h, d) => h.OnPanTouchPad(args));
        }
    }
}
