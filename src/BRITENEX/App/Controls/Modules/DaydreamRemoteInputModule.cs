/*
 * Turns a Daydream controller's click button, app button and touchpad into Unity EventSystem
 * pointer events. Update looks up the tracked controller the first time it runs and makes that
 * controller's first child the pointer object. Each Process call hands the app button to the
 * back-button handler and stops there. Otherwise it raycasts with the shared _pointerData, updates
 * hover enter and exit, and then runs press and release, drag and touchpad scrolling in that
 * order. The touchpad fields carry an anchor position and a TouchPhase from one frame to the next.
 */
using BRITENEX.Controls;
using BRITENEX.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;

namespace BRITENEX.App.Controls.Modules
{
  internal class DaydreamRemoteInputModule : BaseLaserPointerInputModule
  {
    private GvrTrackedController _gvrTrackedController;

    /// <summary>
    /// Scrolling threshold to start scrolling
    /// </summary>
    private float MINIMUM_SCROLL_MAGNITUDE = 0.1f;

    /// <summary>
    /// Factor for scroll velocity multiplication
    /// </summary>
    private float SCROLL_MULTIPLIER = 20f;

    /// <summary>
    /// Allow for some drift of the arm and head rotation while still maintaining the drag.
    /// </summary>
    [Header("Dragging")]
    [Tooltip("Minimum pointer movement in degrees to start dragging")]
    public float _angleDragThreshold = 1.0f;

    // Last touchpad position recorded
    private Vector3 _lastTouchPosition = Vector3.zero;

    // Cache current touchpad position
    private Vector3 _touchPosition = Vector3.zero;

    // Store current TouchPhase
    private TouchPhase _currentTouchPhase = TouchPhase.Ended;

    // Minimum movement magnitude threshold
    private float _minMovMagnitude = 0.01f;

    #region BaseVRInputModule's override for toggling other InputModules
    /// <summary>
    /// Runs the base refresh and then destroys any PhysicsRaycaster on the main camera, so that
    /// raycaster takes no part in later RaycastAll calls. It returns early when there is no main
    /// camera.
    /// </summary>
    public override void UpdateAllRaycasters()
    {
      base.UpdateAllRaycasters();

      if (!Camera.main)
        return;

      PhysicsRaycaster raycaster = Camera.main.GetComponent<PhysicsRaycaster>();
      if (raycaster != null)
        Object.Destroy(raycaster);
    }

    /// <summary>
    /// Same as the parameterless overload; the raycaster removed still comes from Camera.main, not
    /// from baseObject.
    /// </summary>
    public override void UpdateAllRaycasters(GameObject baseObject)
    {
      base.UpdateAllRaycasters(baseObject);

      if (!Camera.main)
        return;

      PhysicsRaycaster raycaster = Camera.main.GetComponent<PhysicsRaycaster>();
      if (raycaster != null)
        Object.Destroy(raycaster);
    }

    public override bool CanEnableModule()
    {
      // Prevents Click button from triggering Daydream controls unintentionally if activate.
      if (Application.platform == RuntimePlatform.Android)
      {
        // Needs Android, an XR device present and a loaded device name containing "daydream" in
        // any letter case.
        return XRDevice.isPresent && XRSettings.loadedDeviceName.ToLower().Contains(("daydream"));
      }
      return false;
    }

    public void Update()
    {
      // The lookup runs only while the field is null, so after the first success it happens once;
      // Controller becomes the first child, which must exist.
      if (_gvrTrackedController == null)
      {
        _gvrTrackedController = Object.FindObjectOfType<GvrTrackedController>();
        Controller = _gvrTrackedController.transform.GetChild(0).gameObject;
      }
    }
    #endregion

    #region BaseVRInputModule's Overrides
    public override void Process()
    {
      // Allow this Module to process only when actual remote is of type Daydream
      // Currently, Gaze mode causes issue in behavior, as it responds to App button
      if (GvrControllerInput.AppButtonDown)
      {
        // The app button consumes the frame: no raycast, hover, click, drag or scroll is processed
        // until the next call.
        BackButtonManager.Instance.OnUIBackButtonClicked();
        return;
      }

      base.Process();
      List<RaycastResult> raycastResults = new List<RaycastResult>();
      eventSystem.RaycastAll(_pointerData, raycastResults);
      // The event system collects hits for the current pointer, and only the first hit that has a
      // GameObject is kept as the current raycast.
      RaycastResult result = FindFirstRaycast(raycastResults);
      
      _pointerData.pointerCurrentRaycast = result;
      // The hit's screen position is copied only while the pointer position is still zero.
      if (_pointerData.position == Vector2.zero)
      {
        _pointerData.position = result.screenPosition;
      }

      GameObject currentOverGo = _pointerData.pointerCurrentRaycast.gameObject;
      // ExecuteHierarchy returns the ancestor that handled pointerEnter, and that ancestor is
      // stored as the enter target.
      if (_pointerData.pointerEnter == null && currentOverGo != null)
      {
        _pointerData.pointerEnter = ExecuteEvents.ExecuteHierarchy(currentOverGo, _pointerData, ExecuteEvents.pointerEnterHandler);
      }
      else if (_pointerData.pointerEnter != null && currentOverGo != _pointerData.pointerEnter)
      {
        // New enter target. We need to clear up the old objects
        var commonRoot = FindCommonRoot(_pointerData.pointerEnter, currentOverGo);
        // Starting from the old target, each object up to the common root gets pointerUp and then
        // pointerExit and leaves the hovered list; objects above the root stay hovered. When
        // nothing is hit now, the root is null and the walk goes to the top.
        var current = _pointerData.pointerEnter.transform;
        bool commonRootFound = false;
        // Walk up our old set of objecst, calling exit on each until we hit common root
        while (current != null)
        {
          if (commonRoot != null && commonRoot.transform == current)
          {
            commonRootFound = true;
            break;
          }
          ExecuteEvents.Execute(current.gameObject, _pointerData, ExecuteEvents.pointerUpHandler);
          ExecuteEvents.Execute(current.gameObject, _pointerData, ExecuteEvents.pointerExitHandler);
          _pointerData.hovered.Remove(current.gameObject);
          current = current.parent;
        }
        if (!commonRootFound)
        {
          ExecuteEvents.ExecuteHierarchy(_pointerData.pointerEnter, _pointerData, ExecuteEvents.pointerExitHandler);
          _pointerData.pointerEnter = null;
        }
        // New enter targets. Call entry on each item.
        _pointerData.pointerEnter = ExecuteEvents.ExecuteHierarchy(currentOverGo, _pointerData, ExecuteEvents.pointerEnterHandler);
      }

      // Press runs before drag, so a drag target set by this frame's press can begin dragging in
      // the same call; scrolling runs last.
      ProcessInput(_pointerData);

      ProcessDrag(_pointerData);

      ProcessTouchpad(_pointerData);
    }

    private void ProcessInput(PointerEventData pointerEventData)
    {
      // Press
      if (GvrControllerInput.ClickButtonDown)
      {
        pointerEventData.clickTime = Time.unscaledTime;
        pointerEventData.eligibleForClick = true;
        pointerEventData.pressPosition = pointerEventData.position;
        pointerEventData.pointerPressRaycast = pointerEventData.pointerCurrentRaycast;
        pointerEventData.pointerPress = ExecuteEvents.ExecuteHierarchy(pointerEventData.pointerEnter, _pointerData, ExecuteEvents.pointerDownHandler);
        // The drag candidate is the IDragHandler ancestor of the hovered object, not of the
        // raycast hit.
        GameObject newPressGameObject = ExecuteEvents.GetEventHandler<IDragHandler>(pointerEventData.pointerEnter);
        if (newPressGameObject != null)
        {
          ExecuteEvents.Execute(newPressGameObject, pointerEventData, ExecuteEvents.initializePotentialDrag);
          pointerEventData.pointerDrag = newPressGameObject;
        }
      }

      // Release
      if (GvrControllerInput.ClickButtonUp)
      {
        ExecuteEvents.Execute(pointerEventData.pointerPress, pointerEventData, ExecuteEvents.pointerUpHandler);
        // Only the pressed object is clicked, if it is still under the pointer.
        if (_pointerData.eligibleForClick && ExecuteEvents.GetEventHandler<IPointerClickHandler>(pointerEventData.pointerPressRaycast.gameObject) == ExecuteEvents.GetEventHandler<IPointerClickHandler>(pointerEventData.pointerEnter))
        {
          ExecuteEvents.ExecuteHierarchy(pointerEventData.pointerEnter, pointerEventData, ExecuteEvents.pointerClickHandler);
        }

        // Cancel and endDrag are sent whenever a drag target exists, even if dragging never began.
        if (_pointerData.pointerDrag)
        {
          ExecuteEvents.ExecuteHierarchy(pointerEventData.pointerDrag, pointerEventData, ExecuteEvents.cancelHandler);
          ExecuteEvents.ExecuteHierarchy(pointerEventData.pointerDrag, pointerEventData, ExecuteEvents.endDragHandler);
        }

        pointerEventData.useDragThreshold = true;
        pointerEventData.eligibleForClick = false;
        pointerEventData.pointerPress = null;
        pointerEventData.pointerPressRaycast.Clear();

        pointerEventData.clickTime = 0;

        // reset the drag state...
        pointerEventData.dragging = false;
        pointerEventData.pointerDrag = null;

        eventSystem.SetSelectedGameObject(null);
      }
    }

    private void ProcessTouchpad(PointerEventData pointerEventData)
    {
      // TouchDown sets both the current position and the anchor to the same point, so the first
      // comparison starts at distance zero.
      if (GvrControllerInput.TouchDown)
      {
        _touchPosition = GvrControllerInput.TouchPos;
        _lastTouchPosition = GvrControllerInput.TouchPos;
        _currentTouchPhase = TouchPhase.Began;
      }

      if (GvrControllerInput.TouchUp)
      {
        _lastTouchPosition = GvrControllerInput.TouchPos;

        _currentTouchPhase = TouchPhase.Ended;
      }

      // Wait till touch is registered once
      if (_currentTouchPhase == TouchPhase.Began || _currentTouchPhase == TouchPhase.Stationary)
      {
        _touchPosition = GvrControllerInput.TouchPos;
        // The anchor is not moved while the touch is Stationary, so small slides add up until they
        // reach 0.1 from it. A touch that becomes Moved scrolls in this same call.
        _currentTouchPhase = (Vector3.Distance(_touchPosition, _lastTouchPosition) < MINIMUM_SCROLL_MAGNITUDE) ? TouchPhase.Stationary : TouchPhase.Moved;
      }

      // Scroll only when Moved
      if (_currentTouchPhase == TouchPhase.Moved)
      {
        // With no IScrollHandler above the hit, no event is sent, but the anchor and phase are
        // still reset below.
        GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(pointerEventData.pointerCurrentRaycast.gameObject);

        if (scrollHandler)
        {
          // Example: anchor (0.5,0.5) and touch (0.5,0.65) give distance 0.15, so the touch is
          // Moved; the direction is up and scrollDelta = (0,1)*0.15*20 = (0,3).
          _pointerData.scrollDelta = ScrollDirection() * Vector3.Distance(_touchPosition, _lastTouchPosition) * SCROLL_MULTIPLIER;

          if (_pointerData.scrollDelta != Vector2.zero)
          {
            Debug.LogFormat("[DayDreamInputModule] OnTouchPad Moved().");
            ExecuteEvents.ExecuteHierarchy(scrollHandler, _pointerData, ExecuteEvents.scrollHandler);
          }
        }

        // reset for new scroll call
        _lastTouchPosition = _touchPosition;
        _pointerData.scrollDelta = Vector2.zero;
        // Setting the phase back to Stationary means each scroll step needs another 0.1 of
        // movement from the new anchor.
        _currentTouchPhase = TouchPhase.Stationary;
      }
    }

    private bool ShouldStartDrag(PointerEventData pointerEvent)
    {
      if (!pointerEvent.useDragThreshold)
        return true;

      Vector3 origin = pointerEvent.pressEventCamera.transform.position;
      Vector3 originalRayDir = (pointerEvent.pointerPressRaycast.worldPosition - origin).normalized;
      Vector3 currentRayDir = (pointerEvent.pointerCurrentRaycast.worldPosition - origin).normalized;

      // The angle is measured between rays from the press camera to the press hit and to the
      // current hit. With 1 degree, the dot product must drop below cos 1° ≈ 0.99985 before a drag
      // begins.
      return Vector3.Dot(originalRayDir, currentRayDir) < Mathf.Cos(Mathf.Deg2Rad * _angleDragThreshold);
    }

    protected override void ProcessDrag(PointerEventData pointerEventData)
    {
      // beginDrag is sent once per press; the dragging flag stays set until the button is
      // released.
      if (pointerEventData.pointerDrag != null &&
          !pointerEventData.dragging &&
          ShouldStartDrag(pointerEventData))
      {
        Debug.LogFormat("[DayDreamInputModule] Begin Dragging().");
        ExecuteEvents.Execute(pointerEventData.pointerDrag, pointerEventData, ExecuteEvents.beginDragHandler);
        pointerEventData.dragging = true;
      }

      // Drag notification
      if (pointerEventData.dragging && pointerEventData.pointerDrag != null)
      {
        // Before doing drag we should cancel any pointer down state
        // And clear selection!
        if (pointerEventData.pointerPress != pointerEventData.pointerDrag)
        {
          ExecuteEvents.Execute(pointerEventData.pointerPress, pointerEventData, ExecuteEvents.pointerUpHandler);

          pointerEventData.eligibleForClick = false;
          pointerEventData.pointerPress = null;
          pointerEventData.rawPointerPress = null;
        }

        ExecuteEvents.Execute(pointerEventData.pointerDrag, pointerEventData, ExecuteEvents.dragHandler);
      }
    }
    #endregion

    private Vector2 ScrollDirection()
    {
      // Must move atleast certain distance to initiate scroll
      Vector2 currentDisplacement = _touchPosition - _lastTouchPosition;
      if (currentDisplacement.magnitude < MINIMUM_SCROLL_MAGNITUDE)
      {
        return Vector2.zero;
      }

      // Select direction based on greatest displacement
      if (Mathf.Abs(currentDisplacement.x) > Mathf.Abs(currentDisplacement.y))
      {
        // Horizontal direction is inverted: a finger moving left (x < 0) scrolls right. The
        // vertical direction follows the finger.
        return currentDisplacement.x < 0 ? Vector2.right : Vector2.left;
      }

      // Ties with |x| equal to |y| fall through to the vertical branch.
      return (currentDisplacement.y > 0 ? Vector2.up : Vector2.down);
    }
  }
}
