/*
 * Prepares the theater scenery. Once the base has started, it enables all four UI controls. It
 * then sets the seat LOD thresholds and the seat material by platform: the Windows player gets the
 * desktop material and values, and every other platform gets the mobile ones. OnDestroy resets the
 * camera pivot and the UI reference position and rotation to the origin, which undoes seat
 * placement such as the one SetFallbackSeat performs.
 */
using BRITENEX.Utils;
using BRITENEX.App.SeatManagement;
using UnityEngine;

namespace BRITENEX.App.SceneryManagement
{
    /// <summary>
    /// Manages Theater Scenes.
    /// </summary>
    public class TheaterSceneryBehaviour : SimpleSceneryBehaviour
    {
        #region Fields

        [SerializeField]
        private SeatPositionMode _seatModePosition;

        [SerializeField]
        private SeatLODManager _seatLODManager;

        [SerializeField]
        private Material _mobileMaterial;

        [SerializeField]
        private Material _desktopMaterial;

        #endregion

        private new void Start()
        {
            base.Start();

            // Dis/Enable some UI components
            BRITENEX.App.UI.UISceneManager.Instance.UIControl.UserPanel.interactable = true;
            BRITENEX.App.UI.UISceneManager.Instance.UIControl.InviteButton.interactable = true;
            BRITENEX.App.UI.UISceneManager.Instance.UIControl.SceneryButton.interactable = true;
            BRITENEX.App.UI.UISceneManager.Instance.UIControl.SeatButton.interactable = true;

            // Seats
            MeshRenderer[] seats = _seatModePosition.GetComponentsInChildren<MeshRenderer>();

            // Only the Windows player counts as desktop here; the Windows editor is a separate
            // platform value, so it takes the mobile branch.
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                _seatLODManager.lod0 = 0.99f;
                _seatLODManager.lod0_back = 0.95f;
                _seatLODManager.lod1 = 0.10f;
                _seatLODManager.lod1_back = 0.08f;
                _seatLODManager.lod2 = 0.02f;

                // Only renderers on active objects were collected, because GetComponentsInChildren
                // without arguments skips inactive children.
                foreach (MeshRenderer seat in seats)
                {
                    seat.material = _desktopMaterial;
                }
            }
            else
            {
                // These values equal the defaults declared in SeatLODManager, so this branch
                // restores them if they were changed in the inspector.
                _seatLODManager.lod0 = 0.8f;
                _seatLODManager.lod0_back = 0.96f;
                _seatLODManager.lod1 = 0.51f;
                _seatLODManager.lod1_back = 0.49f;
                _seatLODManager.lod2 = 0.23f;

                foreach (MeshRenderer seat in seats)
                {
                    seat.material = _mobileMaterial;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The null checks let this teardown run even when the managers no longer exist.
            if (CameraManager.Instance != null)
            {
                CameraManager.Instance.PivotTransform.position = Vector3.zero;
                CameraManager.Instance.PivotTransform.rotation = Quaternion.identity;
            }

            if (BRITENEX.App.UI.UISceneManager.Instance != null)
            {
                BRITENEX.App.UI.UISceneManager.Instance.SetReferencePosition(Vector3.zero);
                BRITENEX.App.UI.UISceneManager.Instance.transform.rotation = Quaternion.identity;
            }
        }
    }
}
