/*
 * Drives reticle-based UI from an Xbox controller. Update reads the left stick each frame into
 * touchpadArgs, or clears it inside the dead zone, and toggles movie playback on the pause button.
 * Process reads whatever Update last stored: it sends pointer down, up and click on the Submit
 * button to the object under the reticle, and sends touchpad begin, pan and end events to the
 * ITouchPadHandler found from the common root. ActivateModule must run before Update, because
 * Update uses the player it finds.
 */
using BRITENEX.Controls;
using BRITENEX.MoviePlayer;
using BRITENEX.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BRITENEX.App.Controls.Modules
{
    class XBoxOneInputModule : BaseReticleInputModule
    {
        /// <summary>
        /// Names of Input Manager axes, read by both Update and Process.
        /// </summary>
        private static string INPUT_AXIS_HORIZONTAL = "Horizontal";
        private static string INPUT_AXIS_VERTICAL = "Vertical";

        private string m_SubmitButton = "Submit";
        /// <summary>
        /// Input.GetButtonDown throws an ArgumentException if no Input Manager button has this
        /// name.
        /// </summary>
        private string m_PauseButton = "Xbox X";

        private MoviePlayerBehaviour playerBehaviour;

        /// <summary>
        /// Null while the stick rests in the dead zone; otherwise it holds the pan built by the
        /// last Update.
        /// </summary>
        private TouchPadArgs touchpadArgs;

        public override void ActivateModule()
        {
            base.ActivateModule();

            if (_reticle != null)
            {
                _reticle.Type = UIReticle.ReticleType.Stationary;
            }

            // Found once, at activation; Update's pause button calls PlayPause on this reference.
            playerBehaviour = GameObject.FindObjectOfType<MoviePlayerBehaviour>();
        }

        /// <summary>
        /// We can only be used when an XBox One controller is attached
        /// </summary>
        public override bool CanEnableModule()
        {
            RuntimePlatform platform = AppManager.EditorPlatformUtil.platform;
            if (platform != RuntimePlatform.WindowsPlayer)
            {
                return false;
            }

            // The match ignores case, so any attached pad whose name contains "xbox" enables the
            // module.
            foreach (string joystickName in Input.GetJoystickNames())
            {
                if (joystickName.ToLower().Contains("xbox"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Empty override: this module updates no raycasters.
        /// </summary>
        public override void UpdateAllRaycasters()
        {
        }

        public override void UpdateAllRaycasters(GameObject rootGameObject)
        {
        }

        private void Update()
        {
            float x = Input.GetAxis(INPUT_AXIS_HORIZONTAL);
            float y = Input.GetAxis(INPUT_AXIS_VERTICAL);

            // Pause takes priority and returns early, so on that frame touchpadArgs keeps its
            // previous value.
            if (Input.GetButtonDown(m_PauseButton))
            {
                // pause the player here
                playerBehaviour.PlayPause();
                return;
            }

            // Dead zone of 0.05 on both axes; for example x = 0.03 and y = -0.02 clears
            // touchpadArgs.
            if (x.AlmostEquals(0f, 0.05f) && y.AlmostEquals(0f, 0.05f))
            {
                touchpadArgs = null;
                return;
            }

            Vector3 panningVector = Vector3.zero;
            // The larger axis wins. For x = 0.4 and y = -0.7 this gives panningVector (0, -0.7,
            // 0), velocity (0, 70, 0) and direction Down.
            if (Mathf.Abs(y) > Mathf.Abs(x))
            {
                panningVector.y = y;
                touchpadArgs = new TouchPadArgs(TouchPadGestureType.LeftStick, panningVector);
                touchpadArgs.velocity = new Vector3(0f, Mathf.Abs(y) * 100f, 0);
                // Reads the same axis again, so within a frame it equals y.
                touchpadArgs.axisValue = Input.GetAxis(INPUT_AXIS_VERTICAL);
                if (y > 0f)
                {
                    touchpadArgs.direction = MoveDirection.Up;
                }
                else
                {
                    touchpadArgs.direction = MoveDirection.Down;
                }
            }
            else
            {
                panningVector.x = x;
                touchpadArgs = new TouchPadArgs(TouchPadGestureType.LeftStick, panningVector);
                // Horizontal speed is scaled by 150 instead of 100; for example x = -0.5 gives
                // velocity (75, 0, 0).
                touchpadArgs.velocity = new Vector3(Mathf.Abs(x) * 150f, 0, 0);
                touchpadArgs.axisValue = Input.GetAxis(INPUT_AXIS_HORIZONTAL);
                // Negative x maps to Right and positive x maps to Left.
                if (x < 0f)
                {
                    touchpadArgs.direction = MoveDirection.Right;
                }
                else
                {
                    touchpadArgs.direction = MoveDirection.Left;
                }
            }
        }

        /// <summary>
        /// Main processing
        /// </summary>
        public override void Process()
        {
            base.Process();

            // Unless we're doing a raycast over nothing, bail
            GameObject currentOverGo = _pointerData.pointerCurrentRaycast.gameObject;
            // With nothing under the reticle, presses and stick input are not handled at all this
            // frame; a release still reaches the pressed object.
            if (currentOverGo == null && !Input.GetButtonUp(m_SubmitButton))
            {
                return;
            }

            // Get new common root to determine whether raycast is over something semantically meaningful
            GameObject commonRootGo = FindCommonRoot(_pointerData.pointerEnter, currentOverGo);
            // This is null when nothing from the previous hovered object up to the common root
            // handles touchpad events.
            GameObject touchpadObjectHandler = ExecuteEvents.GetEventHandler<ITouchPadHandler>(commonRootGo);

            // press
            if (Input.GetButtonDown(m_SubmitButton))
            {
                _pointerData.clickTime = Time.unscaledTime;
                _pointerData.rawPointerPress = currentOverGo;
                _pointerData.eligibleForClick = true;
                _pointerData.pressPosition = _pointerData.position;
                _pointerData.pointerPressRaycast = _pointerData.pointerCurrentRaycast;
                // Holds the object up the hierarchy that took pointer down, or null if none did.
                // The click test on release compares click handlers, not this value.
                _pointerData.pointerPress =
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, _pointerData, ExecuteEvents.pointerDownHandler);
                if (_pointerData.pointerPress != null)
                {
                    _pointerData.rawPointerPress = currentOverGo;
                }
            }
            // release
            else if (Input.GetButtonUp(m_SubmitButton))
            {
                // release
                ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);

                // Click fires only if the press began with this module on the object under the
                // reticle, so a release alone or over another object never clicks.
                if (_pointerData.eligibleForClick && ExecuteEvents.GetEventHandler<IPointerClickHandler>(_pointerData.pointerPressRaycast.gameObject) == ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo))
                {
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, _pointerData, ExecuteEvents.pointerClickHandler);
                }

                // pointerPressRaycast is not cleared here. eligibleForClick being false keeps a
                // later lone release from clicking.
                _pointerData.eligibleForClick = false;
                _pointerData.pointerPress = null;
                _pointerData.rawPointerPress = null;
                _pointerData.clickTime = 0f;
            }

            float x = Input.GetAxis(INPUT_AXIS_HORIZONTAL);
            float y = Input.GetAxis(INPUT_AXIS_VERTICAL);

            // touchpad
            if (touchpadObjectHandler != null)
            {
                // A value from 0.05 up to 0.06 on either axis counts as the stick leaving the dead
                // zone; for example x = 0.055 sends begin. A frame whose value jumps past this
                // band sends no begin.
                if ((Mathf.Abs(x) >= 0.05f && Mathf.Abs(x) < 0.06f) || (Mathf.Abs(y) >= 0.05f && Mathf.Abs(y) < 0.06f))
                {
                    ExecuteEvents.Execute<ITouchPadHandler>(touchpadObjectHandler, _pointerData,
                        (handler, eventData) => handler.OnBeginTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero)
                        { gestureType = TouchPadGestureType.PAN })
                    );
                }

                // Sent every frame while Update has stored a pan.
                if (touchpadArgs != null)
                {
                    ExecuteEvents.Execute<ITouchPadHandler>(touchpadObjectHandler, _pointerData,
                        (handler, eventData) => handler.OnPanTouchPad(touchpadArgs)
                    );
                }

                // Sent on every frame the stick stays centred while a handler is found, not only
                // once.
                if (x.AlmostEquals(0f, 0.05f) && y.AlmostEquals(0f, 0.05f))
                {
                    ExecuteEvents.Execute<ITouchPadHandler>(touchpadObjectHandler, _pointerData,
                         (handler, eventData) => handler.OnEndTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero)
                         { gestureType = TouchPadGestureType.PAN })
                    );
                }
            }
        }
    }
}
