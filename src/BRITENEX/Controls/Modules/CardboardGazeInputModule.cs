/*
 * Turns gaze into clicks for phone-in-headset VR: after the base module's processing, the UI
 * element under the reticle is pressed, and once a gaze interval has passed it gets a pointer-up,
 * click and end-drag. The module reports itself usable on iPhone, on Android when no Oculus device
 * is loaded, and on Windows Mixed Reality. On activation the reticle is set to fill over the same
 * duration, so the fill and the click timer stay in step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;

namespace BRITENEX.Controls.Modules
{
    public class CardboardGazeInputModule : BaseReticleInputModule
    {
        /*
         * Public Methods
         */
        public override bool CanEnableModule()
        {
            RuntimePlatform platform = Application.platform;
            if (platform == RuntimePlatform.IPhonePlayer) {
                return true;
            }

            bool isOculus = XRDevice.isPresent && XRSettings.loadedDeviceName.ToLower().Contains("oculus");
            bool isMixedReality = XRDevice.isPresent && XRSettings.loadedDeviceName.ToLower().Contains("windowsmr");

            // && binds tighter than ||, so this reads (Android && !Oculus) || MixedReality;
            // Android with an Oculus device loaded returns false.
            return platform == RuntimePlatform.Android && !isOculus || isMixedReality;
        }

        public override void UpdateAllRaycasters()
        {
        }

        public override void UpdateAllRaycasters(GameObject rootGameObject)
        {

        }

        public override void ActivateModule()
        {
            base.ActivateModule();
            if(_reticle) {
                _reticle.Type = UI.UIReticle.ReticleType.FILLED;
                _reticle.FillingDuration = _gazeDuration;
            }
        }

        public override void Process()
        {
            base.Process();

            // Whatever the base processing hit this frame; it may be null when nothing is under
            // the gaze.
            GameObject gazeObject = _pointerData.pointerCurrentRaycast.gameObject;

            GameObject upHandler = ExecuteEvents.GetEventHandler<IPointerUpHandler>(gazeObject);
            // Releases the earlier press once the gaze rests on something whose up handler
            // differs, so a press never outlives the gaze.
            if (_pointerData.pointerPress != null && _pointerData.pointerPress != upHandler) {
                ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);
                _pointerData.pointerPress = null;
                _pointerData.rawPointerPress = null;
            }

            GameObject downHandler = ExecuteEvents.GetEventHandler<IPointerDownHandler>(gazeObject);
            // Pressing a new handler marks it eligible for the click that the timer below fires.
            if (downHandler != null && downHandler != _pointerData.pointerPress) {
                _pointerData.pointerPress = downHandler;
                _pointerData.rawPointerPress = gazeObject;
                _pointerData.pointerPressRaycast = _pointerData.pointerCurrentRaycast;
                _pointerData.eligibleForClick = true;
            }

            // A zero clickTime skips the timer. Example: gazeDuration 2, clickTime 10.0,
            // unscaledTime 12.1 gives 2.1 > 2, so the click fires.
            if (System.Math.Abs(_pointerData.clickTime) > 0.0f && Time.unscaledTime - _pointerData.clickTime > _gazeDuration) {
                if (_pointerData.pointerPress != null) {
                    ExecuteEvents.Execute(_pointerData.pointerPress, _pointerData, ExecuteEvents.pointerUpHandler);
                    _pointerData.pointerPress = null;
                    _pointerData.rawPointerPress = null;
                }

                if (_pointerData.eligibleForClick) {
                    // ExecuteHierarchy walks up from the gazed object to the first click handler.
                    ExecuteEvents.ExecuteHierarchy(gazeObject, _pointerData, ExecuteEvents.pointerClickHandler);
                }

                if (_pointerData.pointerDrag != null &&_pointerData.dragging) {
                    ExecuteEvents.Execute(_pointerData.pointerDrag, _pointerData, ExecuteEvents.endDragHandler);
                    _pointerData.pointerDrag = null;
                }

                _pointerData.eligibleForClick = false;
                // Restarting the interval here, with the press cleared above, lets the next frame
                // press again, so a steady gaze clicks once per gazeDuration.
                _pointerData.clickTime = Time.unscaledTime;
            }
        }

        /*
         * Private Properties
         */
        [Header("Click")]
        [Tooltip("Duration of a click")]
        [SerializeField]
        private float _gazeDuration =  2.0f;
    }
}
