using BRITENEX.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;

namespace BRITENEX.Controls.Modules
{
  /// <summary>
  /// Reticle module for Oculus Android headsets: touchpad touch acts as press, short stationary
  /// taps as clicks, and swipes as scrolling.
  /// </summary>
  public class GearInputModule : BaseReticleInputModule
  {
    /// <summary>
    /// Tolerance, within which we won't care about tiny movements by user
    /// </summary>
    private const float TOUCHPAD_REMOTE_TOLERANCE = 0.01f;

    /// <summary>
    /// Scroll sensitivity as a factor, used to aggravate Scroll velocity
    /// </summary>
    private const float SCROLL_MULTIPLIER = 20f;

    /// <summary>
    /// Consider Touchpad click as Short click (in seconds), if within click seen within this threshold
    /// </summary>
    private const float SHORT_CLICK_TIME = 0.33f;

    /// <summary>
    /// Allow for some drift of the arm and head rotation while still maintaining the drag.
    /// </summary>
    [Header("Dragging")]
    [Tooltip("Minimum pointer movement in degrees to start dragging")]
    public float angleDragThreshold = 1.0f;

    private float _touchTolerance = TOUCHPAD_REMOTE_TOLERANCE;

    // Store current TouchPhase
    private TouchPhase _currentTouchPhase = TouchPhase.Ended;

    private readonly TouchPadPosition _touchPadPosition = new TouchPadPosition();

    #region PointerInputModule's Override
    protected override void Awake()
    {
      base.Awake();
      if (_reticle)
      {
        // The reticle is forced to the dot style on creation, on activation and on every frame it
        // has changed.
        _reticle.Type = UIReticle.ReticleType.Dot;
      }
    }

    public override void ActivateModule()
    {
      base.ActivateModule();
      if (_reticle)
      {
        _reticle.Type = UIReticle.ReticleType.Dot;
      }
    }

    public override bool CanEnableModule()
    {
		RuntimePlatform platform = Application.platform;
		if (platform != RuntimePlatform.Android)
			return false;

			// Prevents Click button from triggering Daydream controls unintentionally if activate.
			// On Daydream, Gear and Cardboard Applications use isPresennt and loadedDevice name being different
			return XRDevice.isPresent && XRSettings.loadedDeviceName.ToLower().Contains(("oculus"));
    }

    public override void Process()
    {
      base.Process();
      if (_reticle && _reticle.Type != UIReticle.ReticleType.Dot)
      {
        _reticle.Type = UIReticle.ReticleType.Dot;
      }

      ProcessInput();
      
      ProcessTouchPad();

      ProcessDrag(_pointerData);
    }
    #endregion

    #region InputModule's Helpers Methods
    private void ProcessInput()
    {
			
			GameObject currentOverGo = _pointerData.pointerCurrentRaycast.gameObject;
			// Press
			if (OVRInput.GetDown(OVRInput.Touch.PrimaryTouchpad))
			{
				_pointerData.clickTime = Time.unscaledTime;
				_pointerData.rawPointerPress = currentOverGo;
				_pointerData.eligibleForClick = true;
				_pointerData.pressPosition = _pointerData.position;
				_pointerData.pointerPressRaycast = _pointerData.pointerCurrentRaycast;
				_pointerData.pointerPress = ExecuteEvents.ExecuteHierarchy(currentOverGo, _pointerData, ExecuteEvents.pointerDownHandler);
				_pointerData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);

				eventSystem.SetSelectedGameObject(currentOverGo);
				if (_pointerData.pointerPress != null)
				{
					_pointerData.rawPointerPress = currentOverGo;
				}
			}

			// Release
			else if (OVRInput.GetUp(OVRInput.Touch.PrimaryTouchpad))
			{
				ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);
				// A click needs release within 0.33 s, a touch still Stationary and the pressed object
				// under the gaze, so a swipe, a long hold or a look away does not also click.
				if (_pointerData.eligibleForClick && (Time.unscaledTime - _pointerData.clickTime < SHORT_CLICK_TIME) && _currentTouchPhase == TouchPhase.Stationary
					&& ExecuteEvents.GetEventHandler<IPointerClickHandler>(_pointerData.pointerPressRaycast.gameObject) == ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo))
				{
					ExecuteEvents.ExecuteHierarchy(currentOverGo, _pointerData, ExecuteEvents.pointerClickHandler);
				}

				if (_pointerData.dragging)
					ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);

				// Releasing over an object with a fade handler toggles the reticle fade.
				if (_reticle && ExecuteEvents.GetEventHandler<IReticleFadeHandler>(currentOverGo))
				{
					_reticle.SwitchFadeInOut();
				}

				_pointerData.pointerDrag = null;
				_pointerData.dragging = false;
				_pointerData.useDragThreshold = true;
				_pointerData.eligibleForClick = false;
				_pointerData.pointerPress = null;
				_pointerData.rawPointerPress = null;

				_pointerData.clickTime = 0;
				eventSystem.SetSelectedGameObject(null);
			}
    }

    // Process Touchpad state and send events across 
    private void ProcessTouchPad()
    {
      // Perform no action on Scroll
      if (OVRInput.Get(OVRInput.Touch.PrimaryTouchpad) == false)
      {
        // Lifting the finger ends any drag once; later frames with no touch return early while the
        // phase stays Ended.
        if (_currentTouchPhase == TouchPhase.Ended)
          return;
        
        ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);
        ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.cancelHandler);
        _currentTouchPhase = TouchPhase.Ended;
        return;
      }
      
      // 1. Cache first touch, 2. Initialize new touch, 3. update touch status depending on movement
      _touchPadPosition.TouchPosition = OVRInput.Get(OVRInput.Axis2D.PrimaryTouchpad);
      switch (_currentTouchPhase)
      { 
        // Initialize/Cache first touch at Down or Canceled phase
        case TouchPhase.Ended:
        case TouchPhase.Canceled:
          _touchPadPosition.LastTouchPosition = _touchPadPosition.TouchPosition;
          // The first frame of a touch only caches the starting point; movement is judged from the
          // next frame on.
          _currentTouchPhase = TouchPhase.Began;
          break;

        // Process Touch based on Movement from previous touch position
        case TouchPhase.Began:
        case TouchPhase.Stationary:
          _currentTouchPhase = Vector3.Distance(_touchPadPosition.TouchPosition, _touchPadPosition.LastTouchPosition) < _touchTolerance ? TouchPhase.Stationary : TouchPhase.Moved;
          break;

        // Move confirmed, send Scroll event with Scrollable ancestor of raycast gameObject and reset pointer to new position
        case TouchPhase.Moved:
          // Scroll targets the hovered object's scroll-handling ancestor, not the raw raycast hit.
          GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(_pointerData.pointerEnter);

          _pointerData.scrollDelta = ScrollDirection() * Vector3.Distance(_touchPadPosition.TouchPosition, _touchPadPosition.LastTouchPosition) * SCROLL_MULTIPLIER;
          if (_pointerData.scrollDelta != Vector2.zero && scrollHandler)
          {
            ExecuteEvents.Execute(scrollHandler, _pointerData, ExecuteEvents.scrollHandler);
          }

          // Reset cache variable
          _touchPadPosition.LastTouchPosition = _touchPadPosition.TouchPosition;
          _pointerData.scrollDelta = Vector2.zero;
          // The phase stays Moved here, so every frame of a continued touch sends a scroll for its
          // newest stretch until the finger lifts.
          break;
      }
    }

    private bool ShouldStartDrag(PointerEventData pointerEvent)
    {
      if (!pointerEvent.useDragThreshold)
        return true;

      Vector3 origin = pointerEvent.pressEventCamera.transform.position;
      Vector3 originalRayDir = (pointerEvent.pointerPressRaycast.worldPosition - origin).normalized;
      Vector3 currentRayDir = (pointerEvent.pointerCurrentRaycast.worldPosition - origin).normalized;

      return Vector3.Dot(originalRayDir, currentRayDir) < Mathf.Cos(Mathf.Deg2Rad * angleDragThreshold);
    }

    protected void ProcessDrag(PointerEventData pointerEvent)
    {
      if (pointerEvent.pointerDrag != null &&
          !pointerEvent.dragging &&
          ShouldStartDrag(pointerEvent))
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
          ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

          pointerEvent.eligibleForClick = false;
          pointerEvent.pointerPress = null;
          pointerEvent.rawPointerPress = null;
        }

        ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
      }
    }
    #endregion

    #region Internal Utility Methods
    private Vector2 ScrollDirection()
    {
      // Must move atleast certain distance to initiate scroll
      Vector2 currentDisplacement = _touchPadPosition.TouchPosition - _touchPadPosition.LastTouchPosition;
      if (currentDisplacement.magnitude < _touchTolerance)
      {
        return Vector2.zero;
      }

      // The axis is chosen on the normalized direction, so the tolerance below applies to a
      // unit-length component.
      Vector2 direction = currentDisplacement.normalized;

      // Select direction based on greatest displacement
      if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
      {
        if (direction.x < -_touchTolerance)
          return Vector2.right;
        else if (direction.x > _touchTolerance)
          return Vector2.left;
      }
      else
      {
        if (currentDisplacement.y > _touchTolerance)
          return Vector2.down * 10.0f;
        else if (currentDisplacement.y < -_touchTolerance)
          return Vector2.up * 10.0f;
      }

      return Vector2.zero;
    }
    #endregion

    #region Nested Classes
    internal class TouchPadPosition
    {
      public Vector2 TouchPosition;
      public Vector2 LastTouchPosition;
    }
    #endregion
  }
}
