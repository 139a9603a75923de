/*
 * Drives Unity UI events from a Touch controller's laser pointer. Each Process call raycasts with
 * the shared pointer data, sends enter, exit and hover events as the hit object changes, and then
 * turns trigger, thumbstick and pointer movement into press, click, scroll and drag events. The
 * pointer data and the selected-object field carry hover, press and drag state across frames, and
 * TriggerEnter and TriggerExit keep the two in step. ActiveController is set from outside and
 * chooses which hand's buttons and haptic channel are read. A separate Update handles the back
 * button and view recentering.
 */
using BRITENEX.Controls;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Submits actions from the (Oculus) Touch controllers.
/// </summary>
namespace BRITENEX.App.Controls.Modules
{
    public class OculusTouchInputModule : BaseLaserPointerInputModule
    {
        #region PRIVATE_MEMBER_VARIABLES    

        /// <summary>
        /// Last object the pointer entered. TriggerEnter sets it and TriggerExit clears it, and it
        /// is the root for hover and exit events.
        /// </summary>
        private GameObject _selectedGameObject = null;
        /// <summary>
        /// Short vibration played when the pointer enters an interactable control; it is built in
        /// Start.
        /// </summary>
        private OVRHapticsClip _hapticClip;
        private OVRInput.Controller _activeController;

        #endregion

        #region _DRAGGING        

        /// <summary>
        /// Compared against the angle between the press ray and the current ray from the event
        /// camera, not against a screen distance.
        /// </summary>
        [Tooltip("Minimum pointer movement in degrees to start dragging")]
        [Header("Dragging")]
        public float angleDragThreshold = 1f;

        #endregion

        public OVRInput.Controller ActiveController { get => _activeController; set => _activeController = value; }

        #region PUBLIC_METHODS    

        public override bool CanEnableModule()
        {
            // Only Windows editor and player builds qualify; every other platform gets false
            // before any Oculus query.
            if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.WindowsPlayer)
                return false;

            // Disable if Oculus controllers are missing
            OVRInput.Update();
            // OVRInput is updated just above, so connection state is current even if nothing has
            // polled it this frame. Any one of combined, left or right Touch is enough.
            bool controllersConnected = OVRInput.IsControllerConnected(OVRInput.Controller.Touch) || OVRInput.IsControllerConnected(OVRInput.Controller.LTouch) || OVRInput.IsControllerConnected(OVRInput.Controller.RTouch);

            // The device name is lowercased before the match, so any capitalization of oculus
            // passes.
            return UnityEngine.XR.XRSettings.enabled && UnityEngine.XR.XRDevice.isPresent && UnityEngine.XR.XRSettings.loadedDeviceName.ToLower().Contains("oculus") && controllersConnected;
        }

        protected override void Start()
        {
            base.Start();
            int numSamples = 10;
            _hapticClip = new OVRHapticsClip(numSamples);
            for (int i = 0; i < numSamples; i++)
            {
                // Even samples are 0 and odd samples are 75, giving ten samples that alternate off
                // and on.
                _hapticClip.Samples[i] = ((i % 2) == 0) ? (byte)0 : (byte)75;
            }
            // Rebuilt from the filled buffer with an explicit sample count equal to its length,
            // ten.
            _hapticClip = new OVRHapticsClip(_hapticClip.Samples, _hapticClip.Samples.Length);
        }

        protected override void OnDestroy()
        {
            _selectedGameObject = null;
        }

        private void Update()
        {
            // Returning after the back action means a thumbstick click in the same frame does not
            // also recenter.
            if (OVRInput.GetUp(OVRInput.Button.Two, ActiveController))
            {
                BackButtonManager.Instance.OnUIBackButtonClicked();
                return;
            }

            if (OVRInput.GetUp(OVRInput.Button.PrimaryThumbstick, OVRInput.Controller.LTouch) || OVRInput.GetUp(OVRInput.Button.PrimaryThumbstick, OVRInput.Controller.RTouch))
            {
                UnityEngine.XR.InputTracking.Recenter();
                return;
            }
        }

        public override void Process()
        {
            // After base processing, the checks below skip frames with no pointer data. They also
            // skip frames whose controller value is not a single left or right Touch, such as
            // combined Touch.
            base.Process();

            if (_pointerData == null)
                return;

            if (ActiveController != OVRInput.Controller.RTouch && ActiveController != OVRInput.Controller.LTouch)
                return;

            // Find new game object
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(_pointerData, raycastResults);
            var newEnterRaycast = FindFirstRaycast(raycastResults);
            _pointerData.pointerCurrentRaycast = newEnterRaycast;
            // A zero position is treated as unset and replaced by the hit's screen position, so
            // the press position recorded later has a value.
            if (_pointerData.position == Vector2.zero)
            {
                _pointerData.position = newEnterRaycast.screenPosition;
            }
            GameObject newEnterTarget = _pointerData.pointerCurrentRaycast.gameObject;
            // Shared ancestor of the old and new targets. Exit events stop there, so parents that
            // stay under the pointer are not exited.
            GameObject commonRoot = FindCommonRoot(_pointerData.pointerEnter, newEnterTarget);

            // Detect New Enter
            if (_pointerData.pointerEnter == null && newEnterTarget != null)
            {
                TriggerEnter(newEnterTarget);
            }
            // Detect target change or exit
            else if (_pointerData.pointerEnter != null && newEnterTarget != _pointerData.pointerEnter)
            {
                if (newEnterTarget != null)
                {
                    // Walks up from the old target, sending exit to each object and removing it
                    // from hovered until the common root is reached. Example: moving from a
                    // button's label to a sibling button under the same panel exits the label and
                    // the old button, but not the panel.
                    Transform parent = _pointerData.pointerEnter.transform;
                    bool parent_is_commonRoot = false;
                    while (parent != null)
                    {
                        if (commonRoot != null && commonRoot.transform == parent)
                        {
                            parent_is_commonRoot = true;
                            break;
                        }
                        ExecuteEvents.Execute(parent.gameObject, _pointerData, ExecuteEvents.pointerExitHandler);
                        _pointerData.hovered.Remove(parent.gameObject);
                        parent = parent.parent;
                    }

                    // If the walk runs past the top without meeting a common root, the full exit
                    // also clears state and ends any drag before the new target is entered.
                    if (!parent_is_commonRoot)
                    {
                        TriggerExit();
                    }
                    TriggerEnter(newEnterTarget);
                }
                else
                {
                    TriggerExit();
                }
            }
            else if (_pointerData.pointerEnter == newEnterTarget)
            {
                // On the same target as last frame, a hover event goes up the hierarchy from the
                // selected object.
                ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, CustomExecuteEvents.pointerHoverHandler);
            }

            // Input runs after the enter and exit update, so press and click use this frame's
            // target.
            ProcessInput();
            ProcessDrag(_pointerData);
        }

        private void ProcessInput()
        {
            // With nothing under the laser, the pressed object is released and all press state is
            // dropped so a later release cannot click.
            if (_pointerData.pointerEnter == null)
            {
                ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);
                _pointerData.eligibleForClick = false;
                _pointerData.pointerPress = null;
                _pointerData.pointerPressRaycast.Clear();
                _pointerData.clickTime = 0;
                return;
            }

            // Handle Thumbstick
            Vector2 thumbstickInput = OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, ActiveController);
            // Scroll goes to the nearest IScrollHandler at or above the hovered object. It is sent
            // every frame while one is found, even with the stick centered.
            GameObject scrollObj = ExecuteEvents.GetEventHandler<IScrollHandler>(_pointerData.pointerEnter);
            if (scrollObj)
            {
                Vector2 scrollVec;
                // The stick is snapped to its dominant axis but keeps its full magnitude, and ties
                // go vertical. Example: (0.3, -0.8) has the larger y and y is negative, so the
                // delta is down times 0.854, about (0, -0.854).
                if (Mathf.Abs(thumbstickInput.x) > Mathf.Abs(thumbstickInput.y))
                {
                    scrollVec = thumbstickInput.x > 0 ? Vector2.right : Vector2.left;
                }
                else
                {
                    scrollVec = thumbstickInput.y > 0 ? Vector2.up : Vector2.down;
                }

                _pointerData.scrollDelta = scrollVec * thumbstickInput.magnitude;
                ExecuteEvents.Execute(scrollObj, _pointerData, ExecuteEvents.scrollHandler);
            }

            // Handle Press
            // Trigger pressed this frame
            if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, ActiveController))
            {
                // Pointer down goes to the first handler at or above the hovered object. That
                // handler becomes both the pressed object and the selection.
                var newPressed = ExecuteEvents.ExecuteHierarchy(_pointerData.pointerEnter, _pointerData, ExecuteEvents.pointerDownHandler);
                _pointerData.clickTime = Time.unscaledTime;
                _pointerData.eligibleForClick = true;
                _pointerData.pressPosition = _pointerData.position;
                _pointerData.pointerPress = newPressed;
                _pointerData.pointerPressRaycast = _pointerData.pointerCurrentRaycast;
                _pointerData.rawPointerPress = _pointerData.pointerEnter;
                eventSystem.SetSelectedGameObject(_pointerData.pointerPress);
                // The drag target is looked up separately, so press and drag can be different
                // objects; ProcessDrag releases the press when they differ.
                _pointerData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(_pointerData.pointerEnter);
                if (_pointerData.pointerDrag != null)
                {
                    ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.initializePotentialDrag);
                }
            }
            // Trigger released this frame
            else if (OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, ActiveController))
            {
                // Up goes to the pressed object, and the click to what is under the laser at
                // release only when it is the object that was pressed.
                ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);
                // Comparing click handlers rather than raw objects lets a press on one child and a
                // release on another child of the same clickable still count as a click.
                if (_pointerData.eligibleForClick && ExecuteEvents.GetEventHandler<IPointerClickHandler>(_pointerData.pointerPressRaycast.gameObject) == ExecuteEvents.GetEventHandler<IPointerClickHandler>(_pointerData.pointerEnter))
                    ExecuteEvents.ExecuteHierarchy(_pointerData.pointerEnter, _pointerData, ExecuteEvents.pointerClickHandler);

                // End Drag
                if (_pointerData.pointerDrag != null && _pointerData.dragging)
                {
                    // End drag is sent only if dragging actually began. A potential drag that
                    // never passed the threshold gets none.
                    ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);
                }

                // Clear data
                _pointerData.eligibleForClick = false;
                _pointerData.pointerPress = null;
                _pointerData.pointerPressRaycast.Clear();
                _pointerData.clickTime = 0;
                _pointerData.dragging = false;
                // Resetting this makes the next press wait again for the angle threshold before
                // dragging.
                _pointerData.useDragThreshold = true;
                _pointerData.pointerDrag = null;
                eventSystem.SetSelectedGameObject(null);
            }
            else if (!OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, ActiveController))
            {
                // Clear data
                _pointerData.eligibleForClick = false;
                // While the trigger is not held, press state is dropped every frame, but the drag
                // target and dragging flag are left unchanged.
                _pointerData.pointerPress = null;
                _pointerData.pointerPressRaycast.Clear();
                _pointerData.clickTime = 0;
            }

            Transform transform = _pointerData.pointerEnter.transform;
            while (transform != null && transform.gameObject != _pointerData.pointerEnter)
            {
                ExecuteEvents.Execute(transform.gameObject, _pointerData, ExecuteEvents.pointerEnterHandler);
                _pointerData.hovered.Add(transform.gameObject);
                transform = transform.parent;
            }
        }

        private void TriggerEnter(GameObject newGameObject)
        {
            // Unity's object truth test rejects destroyed objects as well as null.
            if (!newGameObject)
                return;

            _selectedGameObject = newGameObject;
            ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, ExecuteEvents.pointerEnterHandler);
            _pointerData.pointerEnter = _selectedGameObject;

            // Haptics fire only when the entered object itself carries an interactable Selectable.
            // A Selectable on a parent does not count.
            Selectable selectable = _selectedGameObject.GetComponent<Selectable>();
            if (selectable == null || !selectable.interactable)
                return;

            // Any controller other than left uses the right channel. Preempt replaces whatever
            // clip is playing on that channel.
            if (ActiveController == OVRInput.Controller.LTouch)
            {
                OVRHaptics.LeftChannel.Preempt(_hapticClip);
            }
            else
            {
                OVRHaptics.RightChannel.Preempt(_hapticClip);
            }
        }

        /// <summary>
        /// Sends exit up from the selected object and clears the hover target. It also ends the
        /// drag whenever a drag target exists, even if dragging never started.
        /// </summary>
        private void TriggerExit()
        {
            // Exit
            ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, ExecuteEvents.pointerExitHandler);
            _pointerData.pointerEnter = null;
            _selectedGameObject = null;

            //End drag
            if (_pointerData.pointerDrag != null)
            {
                ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);
                _pointerData.dragging = false;
                _pointerData.pointerDrag = null;
            }
        }

        private void TriggerCancel()
        {
            if (!_pointerData.dragging || _pointerData.pointerDrag == null)
                return;

            ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(_selectedGameObject, _pointerData, ExecuteEvents.cancelHandler);
            _pointerData.dragging = false;
            _pointerData.pointerDrag = null;
        }

        private bool ShouldStartDrag(PointerEventData pointerEvent)
        {
            // When a handler has turned the threshold off, dragging starts on the first check.
            if (!pointerEvent.useDragThreshold)
                return true;

            // The press event camera must be set, because its position is the apex of the measured
            // angle.
            Vector3 cameraPos = pointerEvent.pressEventCamera.transform.position;
            Vector3 pressDir = (pointerEvent.pointerPressRaycast.worldPosition - cameraPos).normalized;
            Vector3 currentDir = (pointerEvent.pointerCurrentRaycast.worldPosition - cameraPos).normalized;

            // The dot product of two unit rays is the cosine of the angle between them, so a value
            // below cos(threshold) means a larger angle. With the default of 1 degree, the cosine
            // is about 0.99985, so a drag begins once the hit point has swung more than 1 degree
            // around the camera.
            return (Vector3.Dot(pressDir, currentDir) < Mathf.Cos(angleDragThreshold * Mathf.Deg2Rad));
        }

        protected override void ProcessDrag(PointerEventData pointerEvent)
        {
            // Begin drag fires once per press, on the first frame the threshold test passes while
            // a drag target exists.
            if (pointerEvent.pointerDrag != null && !pointerEvent.dragging && ShouldStartDrag(pointerEvent))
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
                    // Pointer up goes to the pressed object and click eligibility is dropped, so
                    // releasing the trigger after a drag cannot click it.
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

                    pointerEvent.eligibleForClick = false;
                    pointerEvent.pointerPress = null;
                    pointerEvent.rawPointerPress = null;
                }
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
            }
        }
        #endregion
    }
}
