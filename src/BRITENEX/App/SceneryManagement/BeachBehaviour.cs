/*
 * Sets up the beach scenery. Start makes every UI control except the scenery button
 * non-interactable, turns off positional head tracking, resets the cameras, picks single or
 * per-eye materials for the scenery meshes and hides the camera fader. OnDestroy turns positional
 * tracking back on, so the two must stay paired.
 */
namespace BRITENEX.App.SceneryManagement
{
    using BRITENEX.App.Managers;
    using BRITENEX.App.UI;
    using BRITENEX.Controls;
    using UnityEngine;
    using UnityEngine.XR;

    public class BeachBehaviour : SimpleSceneryBehaviour
    {
        [SerializeField]
        private GameObject _leftEyeScenery;

        [SerializeField]
        private GameObject _rightEyeScenery;

        [SerializeField]
        private Material _leftMaterial;

        [SerializeField]
        private Material _rightMaterial;

        [SerializeField]
        private Material _singleMaterial;

        protected new void Start()
        {
            base.Start();

            UISceneManager.Instance.UIControl.UserPanel.interactable = false;
            UISceneManager.Instance.UIControl.InviteButton.interactable = false;
            UISceneManager.Instance.UIControl.SceneryButton.interactable = true;
            UISceneManager.Instance.UIControl.SeatButton.interactable = false;

            // Positional tracking is turned off both in Unity's XR input and, on Oculus platforms,
            // in OVRManager; OnDestroy turns both back on.
            InputTracking.disablePositionalTracking = true;

            if (AppManager.VrPlatform == VRPlatform.GEAR_VR || AppManager.VrPlatform == VRPlatform.OCULUS_RIFT)
            {
                FindObjectOfType<OVRManager>().usePositionTracking = false;
            }

            CameraManager.Instance.ResetCamerasPositions();
            // Runs after the camera reset, once the cameras are back at their reset positions.
            SetupStereoScenery();

            CameraManager.Instance.CameraFader.IsVisible = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            InputTracking.disablePositionalTracking = false;

            if (AppManager.VrPlatform == VRPlatform.GEAR_VR || AppManager.VrPlatform == VRPlatform.OCULUS_RIFT)
            {
                FindObjectOfType<OVRManager>().usePositionTracking = true;
            }
        }

        private void SetupStereoScenery()
        {
            // When the eye texture is used for both eyes, the right-eye object is destroyed at
            // once and the left one gets the single material. Otherwise each eye object gets its
            // own material.
            if (XRSettings.eyeTextureDesc.vrUsage == VRTextureUsage.TwoEyes)
            {
                DestroyImmediate(_rightEyeScenery);
                _leftEyeScenery.GetComponentInChildren<MeshRenderer>().sharedMaterial = _singleMaterial;
            }
            else
            {
                _rightEyeScenery.GetComponentInChildren<MeshRenderer>().sharedMaterial = _rightMaterial;
                _leftEyeScenery.GetComponentInChildren<MeshRenderer>().sharedMaterial = _leftMaterial;
            }
        }
    }
}
