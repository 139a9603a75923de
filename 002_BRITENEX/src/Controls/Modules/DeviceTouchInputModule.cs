using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;

namespace BRITENEX.Controls.Modules
{
    /// <summary>
    /// Touch-screen mode with VR off: the finger points, and touching then lifting clicks.
    /// </summary>
    public class DeviceTouchInputModule : BaseVRInputModule
    {
        private readonly List<RaycastResult> _raycastResults = new List<RaycastResult>();

        public override bool CanEnableModule()
        {
            return !XRSettings.enabled;
        }

        public override void UpdateAllRaycasters()
        {
        }

        public override void UpdateAllRaycasters(GameObject rootGameObject)
        {
        }

        public override void Process()
        {
            base.Process();

            Vector2 position = Input.mousePosition;
            _pointerData.delta = position - _pointerData.position;
            _pointerData.position = position;
            eventSystem.RaycastAll(_pointerData, _raycastResults);
            _pointerData.pointerCurrentRaycast = FindFirstRaycast(_raycastResults);
            HandlePointerExitAndEnter(_pointerData, _pointerData.pointerCurrentRaycast.gameObject);

            ProcessPress(Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            if (Input.GetMouseButton(0))
                ProcessDrag(_pointerData);
        }
    }
}
