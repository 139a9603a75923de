using BRITENEX.Controls.Raycasters;
using BRITENEX.UI;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.Controls {
  /// <summary>
  /// Gaze modules cast from the screen centre and reverse the laser swap, so the stock
  /// GraphicRaycaster is put back on canvases.
  /// </summary>
  public abstract class BaseReticleInputModule : BaseVRInputModule {
    [Header("Dragging")]
    [Tooltip("Minimum pointer movement in degrees to start dragging")]
    [SerializeField]
    bool _useDragThreshold = true;

    /// <summary>
    /// Drag starts once the gaze moves more than this many degrees from the press point.
    /// </summary>
    float _angleDragThreshold = 1f;
    protected UIReticle _reticle;
    protected Camera _camera;

    public override void UpdateAllRaycasters(GameObject rootGameObject) {
      // Replace all GraphicRaycasters on this GameObject w/ our custom class
      GraphicRaycaster[] raycasters = rootGameObject.GetComponents<GraphicRaycaster>();
      ReplaceAllGraphicRaycasters(raycasters);

      // Replace all GraphicRaycasters on all children too
      raycasters = rootGameObject.GetComponentsInChildren<GraphicRaycaster>(true);
      ReplaceAllGraphicRaycasters(raycasters);
    }

    public override void UpdateAllRaycasters() {
      // Replace all GraphicRaycasters in the scene w/ our custom class
      GraphicRaycaster[] raycasters = GameObject.FindObjectsOfType<GraphicRaycaster>();
      ReplaceAllGraphicRaycasters(raycasters);
    }

    /// <summary>
    /// Only LaserPointerUIRaycaster components are turned back into GraphicRaycaster, which undoes
    /// the laser module's swap.
    /// </summary>
    private void ReplaceAllGraphicRaycasters(GraphicRaycaster[] raycasters) {
      // Loop through all raycasters
      foreach (var raycaster in raycasters) {
        // Only replace our custom raycasters
        if (raycaster.GetType() == typeof(LaserPointerUIRaycaster)) {
          // Grab a reference to the game object
          var go = raycaster.gameObject;

          // Destroy the GraphicRaycaster component
          DestroyImmediate(raycaster);

          // Add in our custom raycaster
          go.AddComponent<GraphicRaycaster>();
        }
      }
    }

    /// <summary>
    /// Finds the reticle and camera once and ensures the camera has an enabled PhysicsRaycaster, so
    /// 3D objects receive gaze events.
    /// </summary>
    public override void ActivateModule() {
      base.ActivateModule();

      // Grab our reticle & camera references
      if (_reticle == null) {
        _reticle = Tools.FindInstanceOf<UIReticle>("Reticle");
      }

      if (_camera == null) {
        _camera = Tools.FindInstanceOf<Camera>("MainCamera");
      }

      // Without a camera there is nothing to add the physics raycaster to; Process retries the
      // lookup each frame.
      if (_camera == null) {
        return;
      }

      var raycaster = _camera.GetComponent<PhysicsRaycaster>();
      if (raycaster == null) {
        raycaster = _camera.gameObject.AddComponent<PhysicsRaycaster>();
      }

      // Make sure it's enabled
      if (!raycaster.enabled) {
        raycaster.enabled = true;
      }
    }

    /// <summary>
    /// base.Process fetches and resets _pointerData and returns early when it is null, but this
    /// method goes on to use it regardless.
    /// </summary>
    public override void Process() {
      // Run ray from middle of the screen at maximum ray length
      base.Process();

      // Repeats the ActivateModule setup lazily when no camera was found on activation.
      if (_camera == null) {
        _camera = Tools.FindInstanceOf<Camera>("MainCamera");

        if (_camera == null) {
          return;
        }

        var raycaster = _camera.GetComponent<PhysicsRaycaster>();
        if (raycaster == null) {
          raycaster = _camera.gameObject.AddComponent<PhysicsRaycaster>();
        }

        // Make sure it's enabled
        if (!raycaster.enabled) {
          raycaster.enabled = true;
        }
      }

      _pointerData.useDragThreshold = _useDragThreshold;

      var raycastList = new System.Collections.Generic.List<RaycastResult>();

      // With XR on, the eye texture centre is used instead of the screen centre. For example, a
      // 1440×1600 eye texture gives (720, 800). Integer division drops the half pixel.
      if (UnityEngine.XR.XRSettings.enabled)
      {
          _pointerData.position = new Vector2(UnityEngine.XR.XRSettings.eyeTextureWidth / 2, UnityEngine.XR.XRSettings.eyeTextureHeight / 2);
      }
      else
        _pointerData.position = new Vector2(Screen.width / 2, Screen.height / 2);

      EventSystem.current.RaycastAll(_pointerData, raycastList);

      var raycastResult = BaseInputModule.FindFirstRaycast(raycastList);

      // A zero world position is taken as "not filled in", and the hit point is rebuilt along the
      // camera's forward ray. A real hit at the world origin would be rebuilt too.
      if (raycastResult.worldPosition == Vector3.zero) {
        raycastResult.worldPosition = GetIntersectionPosition(raycastResult);
      }

      if (!_reticle) {
        _reticle = FindObjectOfType<UIReticle>();
      }

      // This must be set before ProcessGazeEvent, which reads pointerCurrentRaycast.
      _pointerData.pointerCurrentRaycast = raycastResult;

      // Handle GameObject hover events
      ProcessGazeEvent(_pointerData);

      // Move reticle
      if (_reticle) {
        // The reticle receives the move event so it can follow the current hit point.
        ExecuteEvents.Execute<IVRPointerMoveHandler>(_reticle.gameObject, _pointerData, (x, y) => { x.OnMove(_pointerData); });
      }

      // Handle drag actions
      ProcessDrag(_pointerData);
    }

    /// <summary>
    /// Trigger hover events when a GameObject is looked at
    /// </summary>
    /// <param name="pointerData">Pointer data.</param>
    public void ProcessGazeEvent(PointerEventData pointerData) {
      // Store potentially new GameObject being looked at
      var go = pointerData.pointerCurrentRaycast.gameObject;

      // This is a new GameObject in view
      if (go == null || pointerData.pointerEnter == null) {
        // Call OnPointerExit on anything we've previously hovered
        for (int i = 0; i < pointerData.hovered.Count; i++) {
          ExecuteEvents.Execute(pointerData.hovered[i], pointerData, ExecuteEvents.pointerExitHandler);
        }

        // Clear out and un-highlight all previously hovered GameObects
        pointerData.hovered.Clear();

        // Fade in
        if (_reticle && pointerData.pointerEnter == null) {
          _reticle.FadeIn();
        }

        // Nothing is hit, so pointerEnter is cleared and the enter/exit walk below is skipped.
        if (go == null) {
          // No GameObects are being looked at save time & return
          pointerData.pointerEnter = go;

          return;
        }
      }

      // Early out if same GameObject as last frame
      if (pointerData.pointerEnter == go && go) {
        return;
      }

      // Find the common root GameObject in chain
      var ancestor = BaseInputModule.FindCommonRoot(pointerData.pointerEnter, go);

      // Trigger OnPointerExit
      if (pointerData.pointerEnter != null) {
        // Traverse up from the old pointerEnter
        for (var t = pointerData.pointerEnter.transform; t != null; t = t.parent) {
          // Break if we get to the common root
          if (ancestor != null && ancestor.transform == t) {
            break;
          }

          ExecuteEvents.Execute(t.gameObject, pointerData, ExecuteEvents.pointerExitHandler);
          pointerData.hovered.Remove(t.gameObject);
        }

        // The reticle fades back in only if the object being left had a fade handler that had
        // faded it out.
        if (_reticle && ExecuteEvents.GetEventHandler<IReticleFadeHandler>(pointerData.pointerEnter)) {
          _reticle.FadeIn();
        }
      }

      // Now we can reset pointerEnter
      pointerData.pointerEnter = go;

      // Trigger OnPointerEnter
      if (go != null) {
        // Traverse from new GameObject to common root
        for (var t = go.transform; t != null && t.gameObject != ancestor; t = t.parent) {
          ExecuteEvents.Execute(t.gameObject, pointerData, ExecuteEvents.pointerEnterHandler);
          pointerData.hovered.Add(t.gameObject);
        }

        // Fade out if we have an event handler
        if (_reticle && ExecuteEvents.GetEventHandler<IReticleFadeHandler>(go)) {
          _reticle.FadeOut();
        }
      }

      // Begin dragging if the reticle supports it
      if (_reticle && _reticle.Type == UIReticle.ReticleType.FILLED) {
        pointerData.pointerDrag = ExecuteEvents.ExecuteHierarchy(go, pointerData, ExecuteEvents.initializePotentialDrag);
        pointerData.clickTime = Time.unscaledTime;
      }
    }

    /// <summary>
    /// Compares the angle between the press and current directions seen from the camera. With the
    /// 1° default the threshold is cos(1°) ≈ 0.99985, and a smaller dot product means the gaze
    /// moved farther.
    /// </summary>
    private bool ShouldStartDrag(PointerEventData pointerEvent) {
      // Without a press camera the angle cannot be measured, so no drag starts.
      if (pointerEvent == null || pointerEvent.pressEventCamera == null) {
        return false;
      }

      if (!pointerEvent.useDragThreshold) {
        return true;
      }

      Vector3 cameraPos = pointerEvent.pressEventCamera.transform.position;

      Vector3 pressDir = (pointerEvent.pointerPressRaycast.worldPosition - cameraPos).normalized;

      Vector3 currentDir = (pointerEvent.pointerCurrentRaycast.worldPosition - cameraPos).normalized;

      return Vector3.Dot(pressDir, currentDir) < Mathf.Cos(Mathf.Deg2Rad * _angleDragThreshold);
    }

    protected void ProcessDrag(PointerEventData pointerEvent) {
      if (pointerEvent.pointerDrag != null && !pointerEvent.dragging && ShouldStartDrag(pointerEvent)) {
        ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
        pointerEvent.dragging = true;
      }

      // Drag notification
      if (pointerEvent.dragging && pointerEvent.pointerDrag != null) {
        // Before doing drag we should cancel any pointer down state
        // And clear selection!
        if (pointerEvent.pointerPress != pointerEvent.pointerDrag) {
          ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

          pointerEvent.eligibleForClick = false;
          pointerEvent.pointerPress = null;
          pointerEvent.rawPointerPress = null;
        }

        ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
      }
    }

    /// <summary>
    /// Estimates the hit point along the camera's forward ray at the ray distance; with no camera
    /// this returns zero.
    /// </summary>
    private Vector3 GetIntersectionPosition(RaycastResult raycastResult) {
      // Check for camera
      if (!_camera) {
        return Vector3.zero;
      }

      return _camera.transform.position + _camera.transform.forward * raycastResult.distance;
    }
  }
}
