/*
 * A Unity Slider used as a media seek bar whose times are in milliseconds, since the seek label
 * formats them with TimeSpan.FromMilliseconds. Each frame, Update lays out the fill and the handle
 * from the normalized value. While the pointer hovers, a separate seek handle follows the pointer,
 * or the screen centre in reticle mode, and records the time under it. A click or the end of a
 * drag publishes that recorded time through OnClicked as a uint, but only while the slider is
 * interactable.
 */
using System;
using BRITENEX.Controls;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.XR;

using UnityEngine.EventSystems;

namespace BRITENEX.UI
{
    public class UIPlayerSlider : Slider, IEndDragHandler, IPointerClickHandler, IReticleFadeHandler, IPointerHoverHandler
    {
        #region Variables

        [SerializeField]
        private RectTransform _fillRect;

        [SerializeField] 
        private RectTransform _handleRect;

        [SerializeField]
        private RectTransform _seekHandleRect;

        /// <summary>
        /// Time in milliseconds under the seek handle; it is set only by
        /// CalculateSeekHandlerPosition and read when a click or drag end is reported.
        /// </summary>
        private float _currentSeekValue;

        [SerializeField] 
        public OnSeekBarClicked OnClicked;

        /// <summary>
        /// True while the pointer is over the slider; seek positions are computed only then.
        /// </summary>
        private bool _isOn;

        public float NormalizedValue
        {
            // Computes value / (maxValue - minValue): with min 0, max 120000 and value 30000 this
            // gives 0.25. A zero range yields Infinity or NaN.
            get { return value / (maxValue - minValue); }
        }

        public RectTransform FillArea
        {
            get
            {
                return _fillRect;
            }
            set
            {
                _fillRect = value;
            }
        }

        public RectTransform HandleRect
        {
            get
            {
                return _handleRect;
            }
            set
            {
                _handleRect = value;
            }
        }

        public RectTransform SeekHandleRect
        {
            get
            {
                return _seekHandleRect;
            }
            set
            {
                _seekHandleRect = value;
            }
        }

        #endregion

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit (eventData);
            if (_seekHandleRect != null) {
                _seekHandleRect.gameObject.SetActive(false);
            }

            _isOn = false;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter (eventData);
            // The seek handle appears only when the slider is interactable, while OnPointerExit
            // hides it in every case, so a non-interactable slider never shows it.
            if (_seekHandleRect != null && interactable) {
                _seekHandleRect.gameObject.SetActive(true);
            }

            _isOn = true;
        }

        public void OnPointerHover (PointerEventData eventData)
        {
            CalculateSeekHandlerPosition(eventData);
        }

        public override void OnDrag (PointerEventData eventData)
        {
            base.OnDrag (eventData);
            CalculateSeekHandlerPosition (eventData);
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            // Treats the drag end as a pointer release, so the base slider's pressed state ends
            // here.
            this.OnPointerUp(eventData);

            if (interactable) {
                // The value is truncated to whole milliseconds.
                OnClicked?.Invoke((uint) _currentSeekValue);
            }
        }

        public void SetInteractable (bool isInteractable) {
            interactable = isInteractable;
        }
        
        #region Methods

        protected override void Awake()
        {
            base.Awake();
            // Both handles are dereferenced without a check, so they must be assigned before
            // Awake; the seek handle starts hidden until the pointer enters.
            _seekHandleRect.gameObject.SetActive(false);
            _handleRect.gameObject.SetActive(true);

            _isOn = false;

            value = 0;
        }

        public void Update()
        {
            var parentRect = GetComponent<RectTransform>();
            
            if (_fillRect != null)
            {
                _fillRect.anchoredPosition = Vector2.zero;

                _fillRect.anchorMin = new Vector2(0f, 0f);
                _fillRect.anchorMax = new Vector2(0f, 1f);
                
                _fillRect.pivot = new Vector2(0f, 0.5f);
                // The fill is pinned to the left edge with width parentWidth × NormalizedValue: a
                // 600-wide parent at 0.25 gives 150.
                _fillRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, parentRect.rect.width * NormalizedValue);
                _fillRect.localPosition = Vector3.zero;
            }

            if (_handleRect != null)
            {
                _handleRect.anchoredPosition = Vector2.zero;
                
                
                var parentRec = GetComponent<RectTransform>();
                // The handle is inset from the left by that same fraction of the parent's width
                // and keeps its own width.
                _handleRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left,
                    parentRec.rect.width * NormalizedValue, _handleRect.rect.width);
                
                
                _handleRect.anchorMin = new Vector2(0f, 1f);
                _handleRect.anchorMax = new Vector2(0f, 0f);
                
                _handleRect.pivot = new Vector2(0.5f, 0.5f);
            }

            // A reticle sends no pointer events here, so in reticle mode the seek handle is
            // refreshed every frame from the screen centre.
            if (VRInputManager.CurrentInputModule != null &&  VRInputManager.CurrentInputModule is BaseReticleInputModule) {
                CalculateSeekHandlerPosition(null);
                
            }
        }

        public void OnDurationChanged(uint duration)
        {
            // maxValue holds the media duration, in the same millisecond unit the seek value uses.
            maxValue = duration;
        }
        
        /// <summary>
        /// Called from event system when the object is pressed with a mouse or a controller.
        /// </summary>
        /// <param name="eventData">event</param>
        public void OnPointerClick(PointerEventData eventData)
        {
            CalculateSeekHandlerPosition(eventData);

            if (interactable) {
                OnClicked?.Invoke((uint) _currentSeekValue);
            }
        }

        /// <summary>
        /// Calculate handler's new position.
        /// This method is called both on PointerClick and Drag events.
        /// </summary>
        /// <param name="eventData"></param>
        private void CalculateSeekHandlerPosition(PointerEventData eventData) {
            // For now, return directly if interactable go false.
            if (_seekHandleRect == null || !_seekHandleRect.gameObject.activeSelf || !interactable || !_isOn) {
                return;
            }
            
            Vector2 localPoint = Vector2.zero;
            bool success;
            if (eventData != null) {
                // The screen point comes from the event position when one is given. Otherwise, in
                // reticle mode it is the centre of the eye texture under XR, or of the screen
                // without XR; in any other mode it is the mouse position.
                success = RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    _seekHandleRect.transform.parent.GetComponent<RectTransform> (),
                    eventData.position, Camera.main, out localPoint);
            } else if (VRInputManager.CurrentInputModule is BaseReticleInputModule) {
                if (XRSettings.enabled) {
                    success = RectTransformUtility.ScreenPointToLocalPointInRectangle (
                        _seekHandleRect.transform.parent.GetComponent<RectTransform> (),
                        new Vector2 (XRSettings.eyeTextureWidth / 2, XRSettings.eyeTextureHeight / 2),
                        Camera.main, out localPoint);
                } else {
                    success = RectTransformUtility.ScreenPointToLocalPointInRectangle (
                        _seekHandleRect.transform.parent.GetComponent<RectTransform> (),
                        new Vector2 (Screen.width / 2, Screen.height / 2),
                        Camera.main, out localPoint);
                }
            } else {
                success = RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    _seekHandleRect.transform.parent.GetComponent<RectTransform> (),
                    Input.mousePosition, Camera.main, out localPoint);
            }

            // Update _seekHandleRect.position on OnPointerClick and OnDrag events on player controls
            if (success) {
                _seekHandleRect.transform.localPosition = new Vector3(localPoint.x, _seekHandleRect.transform.localPosition.y, _seekHandleRect.transform.localPosition.z);

                // localPoint.x is relative to the parent's pivot. With that pivot at the left
                // edge, x 150 in a 600-wide parent with maxValue 120000 gives 30000 ms.
                _currentSeekValue = localPoint.x / _seekHandleRect.transform.parent.GetComponent<RectTransform>().rect.width * maxValue;

                // The optional Text under the seek handle shows that time, formatted from a
                // TimeSpan.
                if (_seekHandleRect.GetComponentInChildren<Text>() != null) {
                    _seekHandleRect.GetComponentInChildren<Text>().text = BRITENEX.Utils.Tools.TimeSpanToString(TimeSpan.FromMilliseconds (_currentSeekValue));
                }
            }
        }

        #endregion

        /// <summary>
        /// Serializable so this event, which carries a uint, can be wired in the inspector.
        /// </summary>
        [Serializable]
        public class OnSeekBarClicked : UnityEvent<uint> {}
    }
}
