/*
 * Gives a UI element a hover effect. On pointer enter it eases the element toward the viewer along
 * z and scales it up; on exit it eases back to the values saved in Awake. Each hover change
 * cancels the running tween and starts a new one from the current pose, and disabling snaps back
 * to the saved pose.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
    public sealed class UIFeedback : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool IsHovered
        {
            get
            {
                return _isHovered;
            }
            set
            {
                // StopAllCoroutines keeps one tween at a time; the new tween starts from wherever
                // the cancelled one stopped.
                if (_isHovered == value) return;
                _isHovered = value; 
                StopAllCoroutines();
                StartCoroutine(LerpHover());
            }
        }
        
        [Header("Curves Tween")]

        [SerializeField]
        private AnimationCurve _curveEaseInOut;        

        [SerializeField]
        private float _easingSpeed = 1f;

        [Header("Position")]
        [SerializeField]
        private float _distanceEaseInOut;

        [Header("Scale")]
        [SerializeField]
        private float _multiplierEaseInOut = 1.1f;


        private float _savedPositionZ;
        private Vector3 _savedScale;
        private RectTransform _rectTransform;
        private bool _isHovered;

        protected override void Awake()
        {
            base.Awake();
            _rectTransform = GetComponent<RectTransform>();
            _savedPositionZ = _rectTransform.anchoredPosition3D.z;
            _savedScale = transform.localScale;
        }

        /// <summary>
        /// _isHovered is reset directly, bypassing the setter, so no tween starts while the object
        /// is being disabled.
        /// </summary>
        private void OnDisable()
        {
            base.OnDisable();
            _isHovered = false;
            var pos = _rectTransform.anchoredPosition3D;
            pos.z = _savedPositionZ;
            _rectTransform.anchoredPosition3D = pos;
            transform.localScale = _savedScale;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsHovered = false;
        }
        
        /// <summary>
        /// The hovered scale multiplies the scale at the moment the tween starts. Time advances by
        /// fixedDeltaTime × _easingSpeed per frame, so 0.02 at speed 1 takes 50 frames. The final
        /// assignments snap exactly to the end because the last step can pass 1.
        /// </summary>
        private IEnumerator LerpHover()
        {
            var currentTime = 0f;
            var rectTransform = GetComponent<RectTransform>();
            var startPositionZ = rectTransform.anchoredPosition3D.z;
            var endPositionZ = _isHovered ? _savedPositionZ - _distanceEaseInOut : _savedPositionZ;
            var startScale = transform.localScale;
            var endScale = _isHovered ? startScale * _multiplierEaseInOut : _savedScale;
            
            while (currentTime < 1)
            {
                yield return null;
                currentTime += Time.fixedDeltaTime * _easingSpeed;
                float curveAmount = _curveEaseInOut.Evaluate(currentTime);
                transform.localScale = Vector3.Lerp(startScale, endScale, curveAmount);
                var pos = rectTransform.anchoredPosition3D;
                pos.z = Mathf.Lerp(startPositionZ, endPositionZ, curveAmount);
                rectTransform.anchoredPosition3D = pos;
            }
            transform.localScale = endScale;
            var position = rectTransform.anchoredPosition3D;
            position.z = endPositionZ;
            rectTransform.anchoredPosition3D = position;
        }
    }
}
