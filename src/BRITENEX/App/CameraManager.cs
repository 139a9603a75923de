using BRITENEX.Controls;
using BRITENEX.UI;
using BRITENEX.Utils;
using UnityEngine;

namespace BRITENEX.App
{
    /// <summary>
    /// The camera rig of the loaded platform scene: pivot and head, the fader, the reticle, and
    /// the eye cameras. In Stereo the main camera draws the left eye and the secondary camera the
    /// right; in OneEye, or with the secondary camera off, the main camera draws both.
    /// </summary>
    public class CameraManager : Singleton<CameraManager>
    {
        [SerializeField]
        private Transform _pivotTransform;

        [SerializeField]
        private Transform _headTransform;

        [SerializeField]
        private Camera _mainCamera;

        [SerializeField]
        private Camera _secondaryCamera;

        [SerializeField]
        private CameraFader _cameraFader;

        [SerializeField]
        private UIReticle _reticle;

        private RenderState _state = RenderState.OneEye;
        private bool _secondaryCameraEnabled = true;

        public Transform PivotTransform { get { return _pivotTransform; } }

        public Transform HeadTransform { get { return _headTransform; } }

        public CameraFader CameraFader { get { return _cameraFader; } }

        public UIReticle Reticle { get { return _reticle; } }

        public RenderState State
        {
            get { return _state; }
            set
            {
                _state = value;
                UpdateCameras();
            }
        }

        public bool SecondaryCameraEnabled
        {
            get { return _secondaryCameraEnabled; }
            set
            {
                _secondaryCameraEnabled = value;
                UpdateCameras();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            UpdateCameras();
        }

        /// <summary>
        /// Puts every camera of the rig back on the pivot, for sceneries viewed without position
        /// tracking.
        /// </summary>
        public void ResetCamerasPositions()
        {
            if (_headTransform != null)
                _headTransform.localPosition = Vector3.zero;

            foreach (Camera rigCamera in GetComponentsInChildren<Camera>(true))
                rigCamera.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Leaves the app, back to the headset's home screen.
        /// </summary>
        public void GVRQuitActivity()
        {
            Application.Quit();
        }

        private void UpdateCameras()
        {
            bool perEye = _state == RenderState.Stereo && _secondaryCameraEnabled;

            if (_mainCamera != null)
                _mainCamera.stereoTargetEye = perEye ? StereoTargetEyeMask.Left : StereoTargetEyeMask.Both;

            if (_secondaryCamera != null)
                _secondaryCamera.enabled = perEye;
        }
    }
}
