/*
 * Drives a reticle pointer from an Oculus remote on the Windows player. Update turns held d-pad
 * buttons into pan arguments that persist until any button is released. Process sends press,
 * release and click for button One, plus touch pad begin, pan and end events to the nearest
 * ITouchPadHandler above the common root of the old and new hovered objects. touchpadArgs is the
 * state shared between the two, and both raycaster updates are overridden to do nothing.
 */
namespace BRITENEX.App.Controls.Modules
{
    using BRITENEX.Controls;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.XR;

    internal class OculusRemoteInputModule : BaseReticleInputModule
    {
        /// <summary>
        /// Null after a button release; otherwise rebuilt on each Update as a pan gesture.
        /// </summary>
        private TouchPadArgs touchpadArgs;
        private const string INPUT_AXIS_HORIZONTAL = "Horizontal";
        private const string INPUT_AXIS_VERTICAL = "Vertical";
        /// <summary>
        /// Remembers the d-pad button seen going down, so its direction keeps being reported on
        /// later frames while it is held.
        /// </summary>
        private OVRInput.Button pressedButton;

        /// <summary>
        /// Requires the platform reported by AppManager.EditorPlatformUtil to be the Windows
        /// player, and a loaded XR device whose name contains "oculus" in any case.
        /// </summary>
        public override bool CanEnableModule()
        {
            if (AppManager.EditorPlatformUtil.platform != RuntimePlatform.WindowsPlayer)
            {
                return false;
            }
            return XRDevice.isPresent && XRSettings.loadedDeviceName.ToLower().Contains("oculus");
        }

        /// <summary>
        /// Both overloads do nothing, so this module adds and removes no raycasters.
        /// </summary>
        public override void UpdateAllRaycasters() { }

        public override void UpdateAllRaycasters(GameObject rootGameObject) { }

        private void Update()
        {
            // Releasing any button clears the held direction and the pan for this frame.
            if (OVRInput.GetUp(OVRInput.Button.Any, OVRInput.Controller.Active))
            {
                touchpadArgs = null;
                pressedButton = OVRInput.Button.None;
                return;
            }

            // Built on every frame without a release, so with no d-pad active the args carry only
            // what the constructor sets.
            touchpadArgs = new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero);
            // Earlier branches win: a held left keeps reporting left even if another d-pad button
            // goes down.
            if (OVRInput.GetDown(OVRInput.Button.DpadLeft, OVRInput.Controller.Active) || pressedButton == OVRInput.Button.DpadLeft)
            {
                touchpadArgs.axisValue = Input.GetAxis(INPUT_AXIS_HORIZONTAL);
                // Horizontal buttons map to the opposite MoveDirection with a vertical velocity of
                // 200, while vertical buttons map to the same direction with a horizontal velocity
                // of 50.
                touchpadArgs.velocity = new Vector3(0f, 200f, 0f);
                touchpadArgs.direction = MoveDirection.Right;
                pressedButton = OVRInput.Button.DpadLeft;
            }
            else if (OVRInput.GetDown(OVRInput.Button.DpadRight, OVRInput.Controller.Active) || pressedButton == OVRInput.Button.DpadRight)
            {
                touchpadArgs.axisValue = Input.GetAxis(INPUT_AXIS_HORIZONTAL);
                touchpadArgs.velocity = new Vector3(0f, 200f, 0f);
                touchpadArgs.direction = MoveDirection.Left;
                pressedButton = OVRInput.Button.DpadRight;
            }
            else if (OVRInput.GetDown(OVRInput.Button.DpadUp, OVRInput.Controller.Active) || pressedButton == OVRInput.Button.DpadUp)
            {
                touchpadArgs.axisValue = Input.GetAxis(INPUT_AXIS_VERTICAL);
                touchpadArgs.velocity = new Vector3(50f, 0f, 0f);
                touchpadArgs.direction = MoveDirection.Up;
                pressedButton = OVRInput.Button.DpadUp;
            }
            else if (OVRInput.GetDown(OVRInput.Button.DpadDown, OVRInput.Controller.Active) || pressedButton == OVRInput.Button.DpadDown)
            {
                touchpadArgs.axisValue = Input.GetAxis(INPUT_AXIS_VERTICAL);
                touchpadArgs.velocity = new Vector3(50f, 0f, 0f);
                touchpadArgs.direction = MoveDirection.Down;
                pressedButton = OVRInput.Button.DpadDown;
            }
        }

        public override void Process()
        {
            base.Process();
            // With nothing under the reticle, the whole frame is skipped, except a release of the
            // select button, which still reaches the pressed object.
            GameObject currentOverGo = _pointerData.pointerCurrentRaycast.gameObject;
            if (currentOverGo == null && !OVRInput.GetUp(OVRInput.Button.One, OVRInput.Controller.Active))
            {
                return;
            }
            // Touch pad events go to a handler at or above the ancestor shared by the previous and
            // current hovered objects.
            GameObject goCommonRoot = FindCommonRoot(_pointerData.pointerEnter, currentOverGo);
            GameObject touchPadHandler = ExecuteEvents.GetEventHandler<ITouchPadHandler>(goCommonRoot);
            if (OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active))
            {
                _pointerData.clickTime = Time.unscaledTime;
                // rawPointerPress records the hit object, while pointerPress is the nearest object
                // in its hierarchy that handled pointer-down.
                _pointerData.rawPointerPress = currentOverGo;
                _pointerData.eligibleForClick = true;
                _pointerData.pressPosition = _pointerData.position;
                _pointerData.pointerPressRaycast = _pointerData.pointerCurrentRaycast;
                _pointerData.pointerPress = ExecuteEvents.ExecuteHierarchy(currentOverGo, _pointerData, ExecuteEvents.pointerDownHandler);
                if (_pointerData.pointerPress != null)
                {
                    _pointerData.rawPointerPress = currentOverGo;
                }
            }
            else if (OVRInput.GetUp(OVRInput.Button.One, OVRInput.Controller.Active))
            {
                ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);
                if (_pointerData.eligibleForClick && ExecuteEvents.GetEventHandler<IPointerClickHandler>(_pointerData.pointerPressRaycast.gameObject) == ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo))
                {
                    // The click targets the current hit, only when it is the pressed object.
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, _pointerData, ExecuteEvents.pointerClickHandler);
                }
                _pointerData.eligibleForClick = false;
                _pointerData.pointerPress = null;
                _pointerData.rawPointerPress = null;
                _pointerData.clickTime = 0f;
            }

            // Begin, pan and end are checked in that order, so one frame can send more than one of
            // them.
            if (touchPadHandler != null)
            {
                if (OVRInput.GetDown(OVRInput.Button.DpadDown, OVRInput.Controller.Active)
                    || OVRInput.GetDown(OVRInput.Button.DpadUp, OVRInput.Controller.Active)
                    || OVRInput.GetDown(OVRInput.Button.DpadRight, OVRInput.Controller.Active)
                    || OVRInput.GetDown(OVRInput.Button.DpadLeft, OVRInput.Controller.Active))
                {
                    ExecuteEvents.Execute<ITouchPadHandler>(touchPadHandler, _pointerData, (x, y) =>
                        x.OnBeginTouchPad(new TouchPadArgs(TouchPadGestureType.Hold, Vector3.zero)
                        {
                            gestureType = TouchPadGestureType.Hold
                        }));
                }
                // Pan is forwarded on every frame in which touchpadArgs is set, not only while a
                // d-pad button is held.
                if (touchpadArgs != null)
                {
                    ExecuteEvents.Execute<ITouchPadHandler>(touchPadHandler, _pointerData, (x, y) => x.OnPanTouchPad(touchpadArgs));
                }
                if (OVRInput.GetUp(OVRInput.Button.DpadDown, OVRInput.Controller.Active)
                    || OVRInput.GetUp(OVRInput.Button.DpadUp, OVRInput.Controller.Active)
                    || OVRInput.GetUp(OVRInput.Button.DpadRight, OVRInput.Controller.Active)
                    || OVRInput.GetUp(OVRInput.Button.DpadLeft, OVRInput.Controller.Active))
                {
                    ExecuteEvents.Execute<ITouchPadHandler>(touchPadHandler, _pointerData, (x, y) =>
                        x.OnEndTouchPad(new TouchPadArgs(TouchPadGestureType.Hold, Vector3.zero)
                        {
                            gestureType = TouchPadGestureType.Hold
                        }));
                }
            }
        }
    }
}
