using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;
using System.Collections.Generic;
using BRITENEX.App.Managers;
using BRITENEX.Utils;
using UnityEngine.XR;
using BRITENEX.Controls;

namespace BRITENEX.App.Controls.Modules
{
    /// <summary>
    /// PointerInputModule for Vive Input using new Unity UI
    /// Allows use of Unity events on hover and on click
    /// </summary>
    public class ViveInputModule : BaseLaserPointerInputModule
    {
        /// <summary>
        /// The threshold is an angle between the press ray and the current ray, so drag sensitivity
        /// does not depend on how far away the canvas is.
        /// </summary>
        [Header("Dragging")]
        [Tooltip("Minimum pointer movement in degrees to start dragging")]
        public float angleDragThreshold = 1f;

        // current tracked controller
        private SteamVR_TrackedController _controller;

        // current device for the tracked controller
        private SteamVR_Controller.Device _device;

        // trigger button
        private EVRButtonId triggerButton = EVRButtonId.k_EButton_Axis1;

        // touch pad button
        private EVRButtonId trackpadButton = EVRButtonId.k_EButton_Axis0;

        // menu button
        private EVRButtonId returnButton = EVRButtonId.k_EButton_ApplicationMenu;

        /// <summary>
        /// Reading the proximity sensor as a press on the headset device tells us when the headset
        /// has been put on.
        /// </summary>
        private EVRButtonId sensor = EVRButtonId.k_EButton_ProximitySensor;

        // hover object
        private GameObject _selectedGameObject;

        // movement tolerance around the touch pad
        private float _touchTolerance = 0.01f;

        // touch pad remoting support for Editor, not for device
        private const float TOUCHPAD_REMOTE_TOLERANCE = 0.01f;

        // touch pad sliding distance until scroll stops
        private const float SCROLL_MULTIPLIER = 20f;

        private const string INPUT_AXIS_HORIZONTAL = "Horizontal";
        private const string INPUT_AXIS_VERTICAL = "Vertical";

        // drag component
        private TouchPhase _currentTouchPhase = TouchPhase.Canceled;
        private Vector2 _touchPosition;
        private Vector2 _lastTouchPosition;

        // SteamVR controller
        private SteamVR_ControllerManager steamvrControlManager;
        private SteamVR_TrackedController controllerRight, controllerLeft;

        /// <summary>
        /// Gets the headset device
        /// </summary>
        private SteamVR_Controller.Device headset
        {
            // The headset is read through the same controller input API as the hand controllers,
            // using the HMD tracked index.
            get { return SteamVR_Controller.Input((int)SteamVR_TrackedObject.EIndex.Hmd); }
        }

        // bool to determine if we need to reset VR view
        private bool _isHeadSetOn = false;

        /// <summary>
        /// Whether the module can be enabled or not
        /// </summary>
        public override bool CanEnableModule()
        {
            // Only enable on desktop platforms (not mobile)
            RuntimePlatform platform = Application.platform;
            // Only Windows player and editor builds qualify, since SteamVR input is read through
            // OpenVR here.
            if (!(platform == RuntimePlatform.WindowsPlayer ||
                  platform == RuntimePlatform.WindowsEditor))
            {
                return false;
            }

            // XR must be loaded, enabled and initialized
            bool xrActive = XRSettings.enabled
                            && XRDevice.isPresent
                            && XRDevice.model.ToLower().Contains("vive")
                            && XRSettings.loadedDeviceName.ToLower().Contains("openvr");

            // All four checks must hold: XR enabled, a device present, a Vive model and the OpenVR
            // loader; any one failing keeps the module disabled.
            return xrActive;
        }

        public override void ActivateModule()
        {
            base.ActivateModule();

            // Index 0 with connected=true does not match a real disconnect, so this just tries to
            // bind whichever controller is already active before any event arrives.
            OnViveControllerConnected(0, true);
            SteamVR_Events.DeviceConnected.Listen(OnViveControllerConnected);
        }

        /// <summary>
        /// To clean up when destroyed
        /// </summary>
        protected override void OnDestroy()
        {
            _selectedGameObject = null;
            // Without removing the listener, the static SteamVR event would keep calling into this
            // destroyed module.
            SteamVR_Events.DeviceConnected.Remove(OnViveControllerConnected);
        }


        // Unity Methods -------------------------------------------------------------

        private void Update()
        {
            // Recenter the headset as soon as the user puts on the HMD
            if (!_isHeadSetOn)
            {
                // GetPressDown fires only on the frame the sensor becomes covered, so the
                // re-centre runs once per put-on, not every frame.
                bool isHeadSetOnHead = headset.GetPressDown(sensor);
                if (isHeadSetOnHead)
                {
                    // ResetSeatedZeroPose makes the current head pose the new forward, so the
                    // screen is in front of the viewer.
                    OpenVR.System.ResetSeatedZeroPose();
                    // After this flag is set, the sensor is no longer polled, so taking the
                    // headset off and on again will not re-centre.
                    _isHeadSetOn = true;
                }
            }

            if (_controller == null)
            {
                // Controllers can appear after activation without a connect event reaching us, so
                // binding is retried every frame until one is found.
                OnViveControllerConnected(0, true);
            }

            if (_controller == null || _device == null)
            {
                return;
            }

            // The trackpad click, menu button and touch tracking are exclusive per frame; a click
            // never also updates touch positions.
            if (_device.GetPressDown(trackpadButton))
            {
                // toggle playback of the movie
                Singleton<MoviePlayerManager>.Instance.PlayPause();
            }
            else if (_device.GetPressDown(returnButton))
            {
                // forward the menu button to the back button handling
                Singleton<BackButtonManager>.Instance.OnUIBackButtonClicked();
            }
            else if (_device.GetTouchUp(trackpadButton) || !_device.GetTouch(trackpadButton))
            {
                _lastTouchPosition = Vector2.zero;
            }
            else
            {
                _touchPosition = new Vector2(_device.GetAxis(trackpadButton).x, _device.GetAxis(trackpadButton).y);
                // A zero last position marks a fresh touch, so the first sample only seeds the
                // baseline instead of producing a jump from the centre.
                if (_lastTouchPosition == Vector2.zero)
                {
                    _lastTouchPosition = _touchPosition;
                    return;
                }

                _lastTouchPosition = _touchPosition;
            }
        }

        private void ConnectAnyController()
        {
            if (steamvrControlManager == null)
            {
                // FindObjectOfType searches the whole scene, so the result is cached and the
                // search only repeats while no manager has been found.
                steamvrControlManager = GameObject.FindObjectOfType<SteamVR_ControllerManager>();
            }

            if (steamvrControlManager == null)
            {
                return;
            }

            if (controllerLeft == null)
            {
                controllerLeft = steamvrControlManager.left.GetComponent<SteamVR_TrackedController>();
            }

            if (controllerRight == null)
            {
                controllerRight = steamvrControlManager.right.GetComponent<SteamVR_TrackedController>();
            }

            // The right hand is preferred; the left is used only when the right controller object
            // is inactive.
            if (controllerRight.gameObject.activeInHierarchy)
            {
                _controller = controllerRight;
                _controller.controllerIndex = controllerRight.controllerIndex;
            }
            else if(controllerLeft.gameObject.activeInHierarchy)
            {
                _controller = controllerLeft;
                _controller.controllerIndex = controllerLeft.controllerIndex;
            }
        }


        /// <summary>
        /// Event fired when a controller is connected
        /// </summary>
        /// <param name="i">SteamVR 'controller id'</param>
        /// <param name="connected">is it connected</param>
        private void OnViveControllerConnected(int i, bool connected)
        {
            // Only a disconnect of the bound controller clears it; other devices disconnecting
            // leave the binding alone.
            if (!connected && (_controller != null && _controller.controllerIndex == i))
            {
                Debug.Log("[ViveInputModule] Vive controller disconnected (index = " + i + ")");
                _controller = null;
            }

            if (_controller != null)
            {
                return;
            }

            // find which controller generated connection event
            ConnectAnyController();

            if (_controller == null)
            {
                return;
            }
            // Setting Controller hands the bound controller to the base module, which points the
            // laser from it.
            Controller = _controller.gameObject;
            Debug.Log("[ViveInputModule] Vive controller connected (index = " + _controller.controllerIndex + ")");
        }

        /// <summary>
        /// Enters hover state
        /// </summary>
        private void TriggerEnter(GameObject go)
        {
            if (go == null)
            {
                return;
            }

            _selectedGameObject = go;
            // ExecuteHierarchy sends enter to the first handler found walking up from the hit
            // object, not only the object itself.
            ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, ExecuteEvents.pointerEnterHandler);
            _pointerData.pointerEnter = _selectedGameObject;

            // The device is re-fetched on each enter because the bound controller, and so its
            // index, can change.
            _device = SteamVR_Controller.Input((int)_controller.controllerIndex);

            if (_device == null)
            {
                return;
            }

            // Trigger Haptic feedback
            var selectable = _selectedGameObject.GetComponent<Selectable>();
            // Haptics are given only for interactable Selectables, so hovering plain graphics or
            // disabled buttons gives no buzz.
            if (selectable == null || !selectable.interactable)
            {
                return;
            }

            // 2000 is the pulse duration in microseconds for OpenVR, a short tick.
            _device.TriggerHapticPulse(2000, EVRButtonId.k_EButton_Axis0);
        }

        /// <summary>
        /// Exits hover state
        /// </summary>
        private void TriggerExit()
        {
            // Execute the appropriate event
            // ( _selectedGameObject should not be null here )

            ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, ExecuteEvents.pointerExitHandler);

            _pointerData.pointerEnter = null;
            _selectedGameObject = null;
        }


        /// <summary>
        /// Main processing
        /// </summary>
        public override void Process()
        {
            base.Process();

            // Process can run before a controller is bound; nothing is raycast until one exists.
            if (_pointerData == null || _controller == null)
            {
                return;
            }

            // Send a raycast
            List<RaycastResult> candidates = new List<RaycastResult>();
            EventSystem.current.RaycastAll(_pointerData, candidates);

            RaycastResult pointerCurrentRaycast = FindFirstRaycast(candidates);
            _pointerData.pointerCurrentRaycast = pointerCurrentRaycast;

            // Assign a default screen position for the raycast
            if (_pointerData.position == Vector2.zero)
            {
                // The raycast screen position is used only when no position has been set, so a
                // position assigned earlier is kept.
                _pointerData.position = pointerCurrentRaycast.screenPosition;
            }

            _device = SteamVR_Controller.Input((int)_controller.controllerIndex);

            if (_device == null)
            {
                Debug.Log("[ViveInputModule] Device is null. Aborting Process()");
                return;
            }

            // The hit object is compared with pointerEnter to choose between enter, exit-and-enter
            // and continued hover.
            GameObject currentOverGo = _pointerData.pointerCurrentRaycast.gameObject;

            // Get new common root
            GameObject commonRootGo = FindCommonRoot(_pointerData.pointerEnter, currentOverGo);

            // Nothing to enter or exit
            if (_pointerData.pointerEnter == null && currentOverGo != null)
            {
                TriggerEnter(_pointerData.pointerCurrentRaycast.gameObject);
            }
            // Exit and enter
            else if (_pointerData.pointerEnter != null && currentOverGo != _pointerData.pointerEnter)
            {
                // Enter
                if (currentOverGo != null)
                {
                    var t = _pointerData.pointerEnter.transform;

                    bool commonRootFound = false;

                    // Exit is sent up the old hover chain until the shared ancestor; objects under
                    // both old and new targets stay hovered.
                    while (t != null)
                    {
                        if (commonRootGo != null && commonRootGo.transform == t)
                        {
                            commonRootFound = true;
                            break;
                        }

                        ExecuteEvents.Execute(t.gameObject, _pointerData, ExecuteEvents.pointerExitHandler);

                        _pointerData.hovered.Remove(t.gameObject);
                        t = t.parent;
                    }

                    // When no shared ancestor was reached the whole old chain was left, so the
                    // full exit also clears the selection.
                    if (!commonRootFound)
                    {
                        TriggerExit();
                    }

                    TriggerEnter(currentOverGo);
                }
                // Exit
                else
                {
                    TriggerExit();
                }
            }
            // Same go so set the hover
            else if (currentOverGo == _pointerData.pointerEnter)
            {
                // keep triggering while hovering over
                ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, CustomExecuteEvents.pointerHoverHandler);
            }

            // Input runs after the hover update so presses go to the object hovered in this frame.
            ProcessInput();
            ProcessDrag(_pointerData);

            ProcessTouchPad();
        }

        /// <summary>
        /// Process the current controller input.
        /// </summary>
        private void ProcessInput()
        {
            // If the pointer enter is null we need to make sure that we clear that it has been clicked for the currently selected object
            if (_pointerData.pointerEnter == null)
            {
                // Clearing press state when nothing is hovered stops a trigger release elsewhere
                // from clicking the old target; the pressed object is released first.
                ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);
                _pointerData.eligibleForClick = false;
                _pointerData.pointerPress = null;
                _pointerData.pointerPressRaycast.Clear();
                _pointerData.clickTime = 0f;
                // A trigger release over nothing still ends the drag.
                if (_pointerData.pointerDrag != null && _device.GetPressUp(triggerButton))
                {
                    if (_pointerData.dragging)
                        ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);
                    _pointerData.dragging = false;
                    _pointerData.pointerDrag = null;
                }
                return;
            }

            // User pressed the trigger button
            if (_device.GetPressDown(triggerButton))
            {
                // execute pointer down handler
                var pressHandler = ExecuteEvents.ExecuteHierarchy(_pointerData.pointerEnter, _pointerData, ExecuteEvents.pointerDownHandler);

                // Unscaled time keeps click timing right while the film or game is paused with a
                // zero time scale.
                _pointerData.clickTime = Time.unscaledTime;
                _pointerData.eligibleForClick = true;
                _pointerData.pressPosition = _pointerData.position;
                _pointerData.pointerPress = pressHandler;
                _pointerData.pointerPressRaycast = _pointerData.pointerCurrentRaycast;
                _pointerData.rawPointerPress = _pointerData.pointerEnter;

                // Selecting the press handler gives it the focus that Unity UI selection events
                // expect.
                eventSystem.SetSelectedGameObject(_pointerData.pointerPress);

                // if we have clicked something new, deselect the old thing
                // leave 'selection handling' up to the press event though.
                _pointerData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(_pointerData.pointerEnter);
                // initializePotentialDrag lets scroll views and sliders prepare before the drag
                // threshold is crossed.
                if (_pointerData.pointerDrag != null)
                    ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.initializePotentialDrag);
                
            }
            // User pressed up on the trigger button
            else if (_device.GetPressUp(triggerButton))
            {
                // execute pointer up handler on the pressed object
                ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);

                // execute pointer click handler if the hovered object is the one pressed
                if (_pointerData.eligibleForClick && ExecuteEvents.GetEventHandler<IPointerClickHandler>(_pointerData.pointerPressRaycast.gameObject) == ExecuteEvents.GetEventHandler<IPointerClickHandler>(_pointerData.pointerEnter))
                    ExecuteEvents.ExecuteHierarchy(_pointerData.pointerEnter, _pointerData, ExecuteEvents.pointerClickHandler);
                if (_pointerData.dragging)
                    ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);

                // cleanup
                _pointerData.eligibleForClick = false;
                // Resetting drag state here means the next press starts with the threshold enabled
                // and no drag target.
                _pointerData.pointerPress = null;
                _pointerData.pointerPressRaycast.Clear();
                _pointerData.clickTime = 0f;
                _pointerData.dragging = false;
                _pointerData.useDragThreshold = true;
                _pointerData.pointerDrag = null;

                // Selection is cleared on release, so focus lasts only while the trigger is held.
                eventSystem.SetSelectedGameObject(null);
            }

            // do pointer enter handlers for child hovered objects
            Transform t = _pointerData.pointerEnter.transform;
            // The loop starts at pointerEnter itself and the condition is false at once, so no
            // events are sent in this loop.
            while (t != null && t.gameObject != _pointerData.pointerEnter)
            {
                ExecuteEvents.Execute(t.gameObject, _pointerData, ExecuteEvents.pointerEnterHandler);
                _pointerData.hovered.Add(t.gameObject);
                t = t.parent;
            }
        }

        /// <summary>
        /// Process the current touch pad state
        /// </summary>
        private void ProcessTouchPad()
        {
            if (_device.GetTouchUp(trackpadButton))
            {
                // A touch-up with no touch in progress sends nothing, avoiding end-drag on a null
                // target.
                if (_currentTouchPhase == TouchPhase.Canceled)
                    return;

                ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);
                ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.cancelHandler);

                _currentTouchPhase = TouchPhase.Canceled;
                return;
            }

            _touchPosition = _device.GetAxis(trackpadButton);
            switch (_currentTouchPhase)
            {
                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    // The first sample of a touch only sets the baseline, so a swipe never starts
                    // with a jump from the old finger position.
                    _lastTouchPosition = _touchPosition;
                    _currentTouchPhase = TouchPhase.Began;
                    break;

                case TouchPhase.Began:
                case TouchPhase.Stationary:

                    // Pad axes run from -1 to 1; moving 0.01 or more from the baseline turns the
                    // touch into a scroll.
                    _currentTouchPhase = Vector3.Distance(_touchPosition, _lastTouchPosition) <
                                         _touchTolerance
                        ? TouchPhase.Stationary
                        : TouchPhase.Moved;

                    break;

                case TouchPhase.Moved:

                    GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(_pointerData.pointerEnter);

                    // A 0.1 vertical slide gives direction (0,-5) times 0.1 times 20, a delta of
                    // (0,-10).
                    _pointerData.scrollDelta = ScrollDirection() *
                                               Vector3.Distance(_touchPosition, _lastTouchPosition) *
                                               SCROLL_MULTIPLIER;
                    // Casting to bool uses Unity's object check, so a destroyed handler counts as
                    // absent.
                    if (_pointerData.scrollDelta != Vector2.zero && (bool)scrollHandler)
                    {
                        ExecuteEvents.Execute(scrollHandler, _pointerData, ExecuteEvents.scrollHandler);
                    }

                    _lastTouchPosition = _touchPosition;
                    // The delta is zeroed so later handlers reading this shared event data do not
                    // see a stale scroll.
                    _pointerData.scrollDelta = Vector2.zero;
                    break;
            }
        }

        /// <summary>
        /// http://answers.unity3d.com/questions/1040689/how-can-add-drag-handler-even-to-game-object-for-2d.html
        /// </summary>
        private bool ShouldStartDrag(PointerEventData pointerEvent)
        {
            if (!pointerEvent.useDragThreshold)
            {
                return true;
            }

            // The press camera must be set, since the drag angle is measured from its position.
            var originPosition = pointerEvent.pressEventCamera.transform.position;
            var pressDirection = (pointerEvent.pointerPressRaycast.worldPosition - originPosition).normalized;
            var currentDirection = (pointerEvent.pointerCurrentRaycast.worldPosition - originPosition).normalized;

            // Dot of two unit vectors is the cosine of their angle; below cos(1 degree) means the
            // ray moved more than one degree.
            return Vector3.Dot(pressDirection, currentDirection) < Mathf.Cos(Mathf.Deg2Rad * angleDragThreshold);
        }


        /// <summary>
        /// http://answers.unity3d.com/questions/1040689/how-can-add-drag-handler-even-to-game-object-for-2d.html
        /// </summary>
        protected override void ProcessDrag(PointerEventData pointerEvent)
        {
            Vector2 position = pointerEvent.position;
            if (pointerEvent.pointerDrag != null && !pointerEvent.dragging
                && ShouldStartDrag(pointerEvent))
            {
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
                pointerEvent.dragging = true;
            }

            // Drag notification
            if (pointerEvent.dragging && pointerEvent.pointerDrag != null)
            {
                // Before doing drag we should cancel any pointer down state
                // And clear selection!
                if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
                {
                    // Once dragging starts, a separate press target gets pointer up and loses its
                    // click, so a drag never also clicks.
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

                    pointerEvent.eligibleForClick = false;
                    pointerEvent.pointerPress = null;
                    pointerEvent.rawPointerPress = null;
                }
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
            }
        }

        /// <summary>
        /// Convert user direction into a scroll movement
        /// </summary>
        private Vector2 ScrollDirection()
        {
            var deltaVector = _touchPosition - _lastTouchPosition;
            // Movements under the tolerance give no direction, so finger jitter does not scroll.
            if (deltaVector.magnitude < _touchTolerance)
            {
                return Vector2.zero;
            }

            var normal = deltaVector.normalized;
            // The larger axis wins, so diagonal swipes scroll in one direction only.
            if (Mathf.Abs(normal.x) > Mathf.Abs(normal.y))
            {
                if (normal.x < -_touchTolerance)
                {
                    // Directions are inverted so content follows the finger like a touch screen.
                    return Vector2.right;
                }
                if (normal.x > _touchTolerance)
                {
                    return Vector2.left;
                }
            }
            else
            {
                if (deltaVector.y > _touchTolerance)
                {
                    // Vertical scrolls are five times stronger than horizontal ones.
                    return Vector2.down * 5f;
                }
                if (deltaVector.y < -_touchTolerance)
                {
                    return Vector2.up * 5f;
                }
            }
            return Vector2.zero;
        }
    }
}
