using BRITENEX.Controls;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace BRITENEX.Controls
{
    /// <summary>
    /// Shared base for the VR input modules: one pointer with ID 0, reset every frame, and hooks
    /// for raycaster swapping and platform detection.
    /// </summary>
    public abstract class BaseVRInputModule : PointerInputModule
    {
        protected PointerEventData _pointerData;

        public abstract bool CanEnableModule();

        public abstract void UpdateAllRaycasters();

        public abstract void UpdateAllRaycasters(GameObject rootGameObject);

        public override void Process()
        {
            // Creates the pointer data on first use, so later reads in the same frame share the
            // same instance.
            GetPointerData(0, out _pointerData, true);

            if (_pointerData == null)
            {
                return;
            }

            _pointerData.Reset();
        }

        /// <summary>
        /// Returns false when nothing is hovered or the filter is empty. An unknown layer name
        /// gives -1, which no layer matches. Throws if Process has never run.
        /// </summary>
        public bool IsPointerOverGameObject(string layerNameFilter)
        {
            if (_pointerData.pointerEnter == null
                || string.IsNullOrEmpty(layerNameFilter))
            {
                return false;
            }

            if (_pointerData.pointerEnter.layer == LayerMask.NameToLayer(layerNameFilter))
            {
                return true;
            }

            return false;
        }
    }
}
