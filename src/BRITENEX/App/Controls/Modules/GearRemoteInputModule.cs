/*
 * Routes Unity EventSystem pointer events from an Oculus tracked remote. Each frame Process
 * raycasts from the controller and moves pointer enter, exit and hover between objects. It then
 * runs ProcessInput, ProcessTouchPad and ProcessDrag in that order, so a press recorded this frame
 * can begin a drag in the same frame. Update binds the module's Controller to whichever remote
 * OVRInput reports active and gives it a LaserPointerPhysicsRaycaster, while UpdateAllRaycasters
 * strips the main camera's PhysicsRaycaster. The touch pad is tracked as a small TouchPhase state
 * machine whose swipes become scroll events with an inverted direction, and all steps share the
 * base class's _pointerData.
 */
namespace BRITENEX.App.Controls.Modules
{
    using System.Collections.Generic;
    using global::BRITENEX.Controls;
    using global::BRITENEX.Controls.Raycasters;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.XR;

    /// <summary>
    /// Custom VR input module for the Gear controllers. This class customizes what happens on pointer and drag events,
    /// and maps swipes on the touch pad to scroll events.
    /// </summary>
    internal class GearRemoteInputModule : BaseLaserPointerInputModule {

        /// <summary>
        /// Defines touch location and type for the touch pad.
        /// </summary>
        internal class TouchPadPosition {
            /// <summary>
            /// Position read from the touch pad this frame, in the touch pad's two-axis range.
            /// </summary>
            public Vector2 TouchPosition;
            /// <summary>
            /// Holds the start of the touch until the phase reaches Moved, and after that the
            /// position seen on the previous frame, so each scroll uses a per-frame delta.
            /// </summary>
            public Vector2 LastTouchPosition;
        }

        /// <summary>
        /// Minimum pointer movement in degrees to start dragging
        /// </summary>
        [Header("Dragging")]
        [Tooltip("Minimum pointer movement in degrees to start dragging")]
        public float angleDragThreshold = 1;

        /// <summary>
        /// Touch pad distance, in axis units, below which a touch counts as stationary and a flick
        /// as having no direction.
        /// </summary>
        private const float TOUCHPAD_REMOTE_TOLERANCE = 0.1f;
        /// <summary>
        /// Multiplier from touch pad distance to scroll delta, so a 0.3 swipe gives a delta of
        /// length 6.
        /// </summary>
        private const float SCROLL_VELOCITY = 20.0f;

        /// <summary>
        /// The last active controller that Update acted on; a change triggers rebinding.
        /// </summary>
        private OVRInput.Controller _controller;

        private float _touchTolerance = TOUCHPAD_REMOTE_TOLERANCE;

        private readonly TouchPadPosition _touchPadPosition = new TouchPadPosition();
        /// <summary>
        /// Ended means no finger is on the pad; the sequence is Ended, Began, then Stationary or
        /// Moved until release.
        /// </summary>
        private TouchPhase _currentTouchPhase = TouchPhase.Ended;

        /// <summary>
        /// Mirrors pointerEnter so OnPointerExit knows which hierarchy receives the exit.
        /// </summary>
        private GameObject _selectedGameObject;

        /// <summary>
        /// Found lazily in Update; holds the left and right remote objects.
        /// </summary>
        private GearRemoteManager _gearRemoteManager;

        /// <summary>
        /// After the base pass, any PhysicsRaycaster on the main camera is destroyed, leaving
        /// physics hits to the raycaster that Update adds to the controller; with no main camera
        /// nothing is removed.
        /// </summary>
        public override void UpdateAllRaycasters() {
            base.UpdateAllRaycasters();
            if (!Camera.main) {
                return;
            }
            PhysicsRaycaster cameraRaycaster = Camera.main.GetComponent<PhysicsRaycaster>();
            if (cameraRaycaster != null) {
                Destroy(cameraRaycaster);
            }
        }

        /// <summary>
        /// Does the same camera clean-up as the parameterless overload, after the base pass over
        /// baseObject.
        /// </summary>
        public override void UpdateAllRaycasters(GameObject baseObject) {
            base.UpdateAllRaycasters(baseObject);
            if (!Camera.main) {
                return;
            }
            PhysicsRaycaster cameraRaycaster = Camera.main.GetComponent<PhysicsRaycaster>();
            if (cameraRaycaster != null) {
                Destroy(cameraRaycaster);
            }
        }

        private void Update() {
            // Check for controller updates
            if (_controller == OVRInput.GetActiveController()) {
                return;
            }
            // Returning here leaves _controller unchanged, so the lookup and binding are retried
            // on the next frame.
            if (_gearRemoteManager == null) {
                _gearRemoteManager = FindObjectOfType<GearRemoteManager>();
                if (_gearRemoteManager == null) {
                    return;
                }
            }
            _controller = OVRInput.GetActiveController();
            // Controllers other than the two tracked remotes leave Controller as it was.
            if (_controller == OVRInput.Controller.LTrackedRemote) {
                Controller = _gearRemoteManager.LTrackedRemote.gameObject;
            }
            else if (_controller == OVRInput.Controller.RTrackedRemote) {
                Controller = _gearRemoteManager.RTrackedRemote.gameObject;
            }
            if (Controller) {
                LaserPointerPhysicsRaycaster controllerRaycaster = Controller.GetComponent<LaserPointerPhysicsRaycaster>();
                // The raycaster is added only once per controller object, so rebinding to the same
                // remote reuses it.
                if (controllerRaycaster == null) {
                    Controller.AddComponent<LaserPointerPhysicsRaycaster>();
                }
            }
        }

        /// <summary>
        /// Can we currently use this module?
        /// Basically we can if we are running on Android, loaded the OculusVR plugin,
        /// and there is a tracked remote connected
        /// </summary>
        public override bool CanEnableModule() {
            if (Application.platform != RuntimePlatform.Android) {
                return false;
            }
            // The name check ignores case, so any loaded device name containing "oculus" passes.
            bool isOculusPlugin = XRDevice.isPresent && XRSettings.loadedDeviceName.ToLower().Contains("oculus");
            if (!isOculusPlugin) {
                return false;
            }
            // Refreshes OVRInput state before asking which remotes are connected.
            OVRInput.Update();
            return OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote) ||
                   OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote);
        }

        public override void Process() {
            base.Process();
            // The first hit in the combined result list becomes this frame's current raycast.
            List<RaycastResult> raycastResultList = new List<RaycastResult>();
            EventSystem.current.RaycastAll(_pointerData, raycastResultList);
            RaycastResult raycastResult = FindFirstRaycast(raycastResultList);
            _pointerData.pointerCurrentRaycast = raycastResult;

            // A zero position is filled from the hit's screen position, so pressPosition, which is
            // copied from position on a press, holds that screen point.
            if (_pointerData.position == Vector2.zero) {
                _pointerData.position = raycastResult.screenPosition;
            }

            var currentOverGo = _pointerData.pointerCurrentRaycast.gameObject;
            // Used below to stop exit events at the ancestor shared by the old and new hovered
            // objects.
            var commonRoot = FindCommonRoot(_pointerData.pointerEnter, currentOverGo);

            // When nothing was hovered and something is hit, only an enter is sent.
            if (_pointerData.pointerEnter == null && currentOverGo != null) {
                OnPointerEnter(_pointerData.pointerCurrentRaycast.gameObject);
            }
            else {
                if (_pointerData.pointerEnter != null && currentOverGo != _pointerData.pointerEnter) {
                    if (currentOverGo != null) {
                        Transform t = _pointerData.pointerEnter.transform;
                        bool found = false;
                        // Walks from the old hovered object up its parents, sending pointer-up and
                        // exit to each and removing it from hovered, and stops at the common root
                        // so shared ancestors keep their hover.
                        while (t != null) {
                            if (commonRoot != null && commonRoot.transform == t) {
                                found = true;
                                break;
                            }
                            ExecuteEvents.Execute(t.gameObject, _pointerData, ExecuteEvents.pointerUpHandler);
                            ExecuteEvents.Execute(t.gameObject, _pointerData, ExecuteEvents.pointerExitHandler);
                            _pointerData.hovered.Remove(t.gameObject);
                            t = t.parent;
                        }
                        // With no common root the walk reaches the top, and OnPointerExit also
                        // ends any drag and clears the selection before the new enter.
                        if (!found) {
                            OnPointerExit();
                        }
                        OnPointerEnter(currentOverGo);
                    }
                    else {
                        // When the pointer moves off everything, the exit, drag end and selection
                        // clear all run through OnPointerExit.
                        OnPointerExit();
                    }
                }
                else if (_pointerData.pointerEnter == currentOverGo) {
                    // HOVERING
                    ExecuteEvents.ExecuteHierarchy(_pointerData.pointerEnter, _pointerData, CustomExecuteEvents.pointerHoverHandler);
                }
            }

            // The order matters: ProcessInput sets pointerDrag on a press, and ProcessDrag checks
            // it in the same frame.
            ProcessInput();
            ProcessTouchPad();
            ProcessDrag(_pointerData);
        }

        private void ProcessInput() {
            // Presses are ignored while the pointer is over nothing. A release there still sends
            // pointer-up to the pressed object and ends the drag.
            // Clicking the touch pad and pulling the trigger act the same.
            if (_pointerData.pointerEnter != null &&
                (OVRInput.GetDown(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.Active) ||
                 OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active))) {
                _pointerData.clickTime = Time.unscaledTime;
                _pointerData.eligibleForClick = true;
                _pointerData.pressPosition = _pointerData.position;
                _pointerData.pointerPressRaycast = _pointerData.pointerCurrentRaycast;
                // pointerPress becomes the nearest object in the hierarchy that handles
                // pointer-down, while pointerDrag, looked up separately, becomes the nearest one
                // that handles drag.
                _pointerData.pointerPress = ExecuteEvents
                    .ExecuteHierarchy(_pointerData.pointerEnter, _pointerData, ExecuteEvents.pointerDownHandler);
                _pointerData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(_pointerData.pointerEnter);
                
                if (_pointerData.pointerDrag != null) {
                    // Lets the drag handler prepare before ProcessDrag decides whether the
                    // threshold has been crossed.
                    ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.initializePotentialDrag);
                }
            }
            else if (OVRInput.GetUp(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.Active) ||
                     OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active)) {
                // Pointer-up goes to the pressed object, and the click to the hovered object only
                // when it is the one that was pressed.
                ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);
                if (_pointerData.eligibleForClick && ExecuteEvents.GetEventHandler<IPointerClickHandler>(_pointerData.pointerPressRaycast.gameObject) ==
                    ExecuteEvents.GetEventHandler<IPointerClickHandler>(_pointerData.pointerEnter)) {
                    ExecuteEvents.ExecuteHierarchy(_pointerData.pointerEnter, _pointerData, ExecuteEvents.pointerClickHandler);
                }
                ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);
                ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.cancelHandler);
                _pointerData.eligibleForClick = false;
                _pointerData.pointerPress = null;
                _pointerData.pointerPressRaycast.Clear();
                _pointerData.clickTime = 0.0f;
                _pointerData.dragging = false;
                _pointerData.pointerDrag = null;
                // Restoring the threshold means the next press must again move past
                // angleDragThreshold before a drag begins.
                _pointerData.useDragThreshold = true;
            }
        }

        /// <summary>
        /// A null target is ignored, leaving pointerEnter and _selectedGameObject unchanged.
        /// </summary>
        private void OnPointerEnter(GameObject go) {
            if (go == null) {
                return;
            }
            _selectedGameObject = go;
            ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, ExecuteEvents.pointerEnterHandler);
            _pointerData.pointerEnter = _selectedGameObject;
        }

        /// <summary>
        /// Clears the hover, ends any drag and clears the EventSystem selection, so leaving an
        /// object also drops an ongoing drag.
        /// </summary>
        private void OnPointerExit() {
            ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, ExecuteEvents.pointerExitHandler);
            _pointerData.pointerEnter = null;
            _selectedGameObject = null;
            ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);
            _pointerData.dragging = false;
            _pointerData.pointerDrag = null;
            eventSystem.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Compares world directions from the camera rather than screen positions, because the
        /// pointer is a ray.
        /// </summary>
        private bool ShouldStartDrag(PointerEventData pointerEvent) {
            if (!pointerEvent.useDragThreshold) {
                return true;
            }
            // The press event camera is dereferenced here whenever the threshold is in use.
            Vector3 cameraPos = pointerEvent.pressEventCamera.transform.position;
            Vector3 pressDir = (pointerEvent.pointerPressRaycast.worldPosition - cameraPos).normalized;
            Vector3 currentDir = (pointerEvent.pointerCurrentRaycast.worldPosition - cameraPos).normalized;

            // The dot product of two unit vectors is the cosine of the angle between them. With
            // the default 1 degree the cosine is about 0.99985, so a drag starts once the hit has
            // swung more than 1 degree around the camera.
            return Vector3.Dot(pressDir, currentDir) < Mathf.Cos(Mathf.Deg2Rad * angleDragThreshold);
        }

        /// <summary>
        /// Begins a drag at most once per press, then sends a drag event on every frame while
        /// dragging.
        /// </summary>
        protected override void ProcessDrag(PointerEventData pointerEvent) {
            if (pointerEvent.pointerDrag != null && !pointerEvent.dragging && ShouldStartDrag(pointerEvent)) {
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
                pointerEvent.dragging = true;
            }
            if (!pointerEvent.dragging || pointerEvent.pointerDrag == null) {
                return;
            }
            // Once dragging starts, a pressed object that is not the drag target gets pointer-up
            // and loses its click.
            if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
            {
                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
                pointerEvent.rawPointerPress = null;
            }
            ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
        }

        /// <summary>
        /// Process the touch pad input, setting up the PointerEventsData to use a scroll event.
        /// </summary>
        private void ProcessTouchPad() {
            // Lifting the finger after a touch sends end-drag and cancel to pointerDrag once, then
            // returns the phase to Ended.
            if (!OVRInput.Get(OVRInput.Touch.PrimaryTouchpad, OVRInput.Controller.Active)) {
                if (_currentTouchPhase == TouchPhase.Ended) {
                    return;
                }
                ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);
                ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.cancelHandler);
                _currentTouchPhase = TouchPhase.Ended;
                return;
            }
            _touchPadPosition.TouchPosition = OVRInput.Get(OVRInput.Axis2D.PrimaryTouchpad, OVRInput.Controller.Active);
            // Began and Stationary compare against the touch start, so movement accumulates until
            // it reaches _touchTolerance and the phase switches to Moved, where it stays until
            // release.
            switch (_currentTouchPhase) {
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    _touchPadPosition.LastTouchPosition = _touchPadPosition.TouchPosition;
                    _currentTouchPhase = TouchPhase.Began;
                    break;
                case TouchPhase.Began:
                case TouchPhase.Stationary:
                    _currentTouchPhase = Vector3.Distance(_touchPadPosition.TouchPosition, _touchPadPosition.LastTouchPosition) < _touchTolerance
                        ? TouchPhase.Stationary
                        : TouchPhase.Moved;
                    break;
                case TouchPhase.Moved:
                    var scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(_pointerData.pointerEnter);
                    // For example, LastTouchPosition (0,0) and TouchPosition (0,0.3) give
                    // direction Vector2.down and distance 0.3, so scrollDelta is (0,-6).
                    _pointerData.scrollDelta = ScrollDirection() *
                                               Vector3.Distance(_touchPadPosition.TouchPosition, _touchPadPosition.LastTouchPosition) *
                                               SCROLL_VELOCITY;
                    // The scroll goes only to the nearest IScrollHandler above the hovered object,
                    // and only for a nonzero delta.
                    if (_pointerData.scrollDelta != Vector2.zero && scrollHandler) {
                        ExecuteEvents.Execute(scrollHandler, _pointerData, ExecuteEvents.scrollHandler);
                    }
                    // In Moved the reference advances every frame, so a frame that moves less than
                    // _touchTolerance yields no scroll.
                    _touchPadPosition.LastTouchPosition = _touchPadPosition.TouchPosition;
                    _pointerData.scrollDelta = Vector2.zero;
                    break;
            }
        }

        /// <summary>
        /// Utility function to calculate a touch pad flick.
        /// </summary>
        /// <returns>Direction as a Vector2.</returns>
        private Vector2 ScrollDirection() {
            // Returns a unit axis opposite to the swipe's dominant direction, or zero for a swipe
            // shorter than _touchTolerance.
            Vector2 direction = _touchPadPosition.TouchPosition - _touchPadPosition.LastTouchPosition;
            if (direction.magnitude < _touchTolerance) {
                return Vector2.zero;
            }
            Vector2 flick = direction.normalized;
            // When the horizontal part dominates, its normalized size exceeds 0.7, so the 0.5
            // checks always pick a side; equal parts fall to the vertical branch.
            if (Mathf.Abs(flick.x) > Mathf.Abs(flick.y)) {
                if (flick.x < -0.5) {
                    return Vector2.right;
                }
                if (flick.x > 0.5) {
                    return Vector2.left;
                }
            }
            else {
                float yTolerance = 0.05f;
                if (Mathf.Abs(flick.y) > 0.5) {
                    // Swiping up on the pad (positive y) scrolls down, and swiping down scrolls
                    // up.
                    if (direction.y > yTolerance) {
                        return Vector2.down;
                    }
                    if (direction.y < -yTolerance) {
                        return Vector2.up;
                    }
                }
            }
            return Vector2.zero;
        }
    }
}
