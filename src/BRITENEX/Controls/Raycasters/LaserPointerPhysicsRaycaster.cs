using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

namespace BRITENEX.Controls.Raycasters {
  /// <summary>
  /// Casts physics rays from this object's own transform, such as a controller, instead of from the
  /// camera or screen position.
  /// </summary>
  public class LaserPointerPhysicsRaycaster : BaseRaycaster {
    protected LaserPointerPhysicsRaycaster() { }

    protected const int kNoEventMaskSet = -1;

    [SerializeField]
    protected float _maxDistance = 1000;

    [SerializeField]
    protected LayerMask m_EventMask = kNoEventMaskSet;

    /// <summary>
    /// Intersects the event mask with the main camera's culling mask, so only layers the camera
    /// renders are hit. With no main camera every layer is used (-1).
    /// </summary>
    public int finalEventMask {
      get {
        return (eventCamera != null)
                ? eventCamera.cullingMask & m_EventMask
                : kNoEventMaskSet;
      }
    }

    /// <summary>
    /// Layer mask used to filter events. Always combined with the camera's culling mask if a camera is used.
    /// </summary>
    public LayerMask eventMask {
      get {
        return m_EventMask;
      }
      set {
        m_EventMask = value;
      }
    }

    public override Camera eventCamera {
      get { return Camera.main; }
    }

    /// <summary>
    /// Perform a raycast using the worldSpaceRay in eventData.
    /// </summary>
    /// <param name="eventData"></param>
    /// <param name="resultAppendList"></param>
    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
      // Cast a forward ray from controller to see if we need to change the color of the controller 
      var ray = new Ray(transform.position, transform.forward);

      // RaycastAll returns hits in no set order, which is why they are sorted below.
      var hits = Physics.RaycastAll(ray, _maxDistance, finalEventMask);

      if (hits.Length == 0) {
        return;
      }

      if (hits.Length > 1) {
        // Sorts nearest first so that FindFirstRaycast and the result indices follow distance.
        Array.Sort(hits, (r1, r2) => r1.distance.CompareTo(r2.distance));
      }

      foreach (var hit in hits) {
        var result = new RaycastResult {
          gameObject = hit.collider.gameObject,
          module = this,
          distance = hit.distance,
          worldPosition = hit.point,
          worldNormal = hit.normal,
          screenPosition = eventData.position,
          index = resultAppendList.Count,
          sortingLayer = 0,
          sortingOrder = 0
        };
        resultAppendList.Add(result);
      }
    }
  }
}
