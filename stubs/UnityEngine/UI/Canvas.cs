// Stand-in for the Unity engine: Canvas, CanvasGroup, RectTransformUtility and GraphicRaycaster.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float _alpha = 1f;
        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        // Where the camera's ray through the screen point meets the rectangle's plane, in the rectangle's own
        // coordinates. With no camera the screen point is taken as a world point in front of the plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            float along;
            if (!new Plane(rect.rotation * Vector3.back, rect.position).Raycast(ray, out along)) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(along));
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    // Graphic raycasts hit nothing: the stand-in lays out no graphics.
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }

        public override Camera eventCamera
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                return canvas != null && canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            }
        }
    }
}
