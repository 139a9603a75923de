/*
 * Lets a laser from the current input module's controller drive a world-space canvas. Start fills
 * in a missing world camera and fits a mesh collider to the canvas rectangle. Raycast casts a
 * physics ray against the canvas's layer, turns the hit into a screen point of the canvas camera,
 * writes that into the event's position and delta, and then runs the normal graphic raycast.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.Controls.Raycasters
{
    public class LaserPointerUIRaycaster : GraphicRaycaster
    {
        /*
         * Private Properties
         */
        private Canvas _canvas;
        private int _layerMask;
        /// <summary>
        /// Set from the canvas world position (x and y only) at Start, so the first delta is
        /// measured from there.
        /// </summary>
        private Vector2 _lastCanvasPosition = Vector2.zero;
        private bool _debugRaycast = false;

        protected override void Start()
        {
            _canvas = gameObject.GetComponent<Canvas>();
            _lastCanvasPosition = _canvas.transform.position;
            // Only colliders on the canvas's own layer can stop the laser.
            _layerMask = 1 << gameObject.layer;
            // Either use Canvas worldCamera or VR Main
            if (_canvas.worldCamera == null && Camera.main != null)
            {
                _canvas.worldCamera = Camera.main;
            }

            // Add required components
            if (GetComponent<MeshFilter>() == null)
            {
                gameObject.AddComponent<MeshFilter>();
            }
            // Fetched again so a filter added just above is used.
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            MeshCollider meshCollider = GetComponent<MeshCollider>();
            if (meshCollider == null)
            {
                meshCollider = gameObject.AddComponent<MeshCollider>();
            }

            Mesh mesh = CreateColliderMesh();
            meshFilter.mesh = mesh;
            meshCollider.sharedMesh = mesh;
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            BaseLaserPointerInputModule module = VRInputManager.CurrentInputModule as BaseLaserPointerInputModule;

            if (module == null || module.Controller == null)
            {
                // Returning early leaves the result list unchanged, so the canvas reports no hits.
                return;
            }

            // see if there is a UI element that is currently under the laser
            Ray ray = new Ray(module.Controller.transform.position, module.Controller.transform.forward);
            if (_debugRaycast)
            {
                Debug.DrawLine(ray.origin, ray.GetPoint(1000), Color.red);
            }
            RaycastHit hit = new RaycastHit();
            if (!Physics.Raycast(ray, out hit, float.PositiveInfinity, _layerMask))
            {
                return;
            }

            // override the UI EventData so that things take place on the point hit by the laser
            Vector2 position = eventData.position;
            // Another collider on the same layer blocked the laser; position becomes zero but the
            // base raycast still runs.
            if (hit.collider.gameObject != gameObject)
            {
                position = Vector2.zero;
            }
            else
            {
                Vector3 local = _canvas.transform.worldToLocalMatrix.MultiplyPoint3x4(hit.point);
                // Projects the hit through the canvas camera into pixel coordinates, the space the
                // base raycaster tests graphics in; this needs a world camera.
                position = _canvas.worldCamera.WorldToScreenPoint(_canvas.transform.localToWorldMatrix.MultiplyPoint3x4(local));
            }

            eventData.position = position;
            // Delta is measured from the last position this raycaster wrote.
            eventData.delta = position - _lastCanvasPosition;
            _lastCanvasPosition = position;

            base.Raycast(eventData, resultAppendList);
        }

        private Mesh CreateColliderMesh()
        {
            Mesh mesh = new Mesh();

            var vertices = new Vector3[4];
            ((RectTransform)_canvas.transform).GetWorldCorners(vertices);

            // Assigning first means each mesh.vertices read below returns the untouched world
            // corners, even as the local array changes.
            mesh.vertices = vertices;

            // Fix rotated or shifted planes
            vertices[0] = _canvas.transform.worldToLocalMatrix.MultiplyPoint3x4(mesh.vertices[1]);
            vertices[1] = _canvas.transform.worldToLocalMatrix.MultiplyPoint3x4(mesh.vertices[0]);
            vertices[2] = _canvas.transform.worldToLocalMatrix.MultiplyPoint3x4(mesh.vertices[2]);
            vertices[3] = _canvas.transform.worldToLocalMatrix.MultiplyPoint3x4(mesh.vertices[3]);

            mesh.vertices = vertices;
            // With the reordered corners these are top-right, bottom-left, top-left and top-right,
            // bottom-right, bottom-left, two triangles covering the rectangle.
            var triangles = new List<int>() { 2, 1, 0, 2, 3, 1 };
            mesh.triangles = triangles.ToArray();

            return mesh;
        }
    }
}
