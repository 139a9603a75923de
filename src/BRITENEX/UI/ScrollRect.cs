/*
 * Scrolls a content RectTransform along one axis inside this object's own RectTransform, which
 * serves as the viewport, driven by touchpad pan gestures and mouse-wheel events. InitVariables
 * reads the layout to get the start and end rest positions, the overshoot bounds, card sizes and
 * child selectables, and it disables scrolling when the content is smaller than the viewport.
 * While a pan lasts, OnPanTouchPad moves the content by a smoothed, capped step and clamps it to
 * the bounds. On release, OnEndPanTouchPad either springs back to the nearest rest position or
 * glides with the last velocity decaying to zero. An optional scrollbar is kept in step both ways,
 * and events report scroll begin, progress and end, plus how many card slots lie hidden past an
 * edge when endless scrolling is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BRITENEX.Controls;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR;

namespace BRITENEX.UI {
    /// <summary>
    /// Moves _scrollArea only on the axis chosen by _scrollType, and InitVariables must run before
    /// any motion, because all rest positions and bounds come from it.
    /// </summary>
    public class ScrollRect : MonoBehaviour, ITouchPadHandler, IScrollHandler {

        #region variables

        /// <summary>
        /// Awake falls back to this object's own RectTransform when this is unset, and then the
        /// content and the viewport are the same rect.
        /// </summary>
        [SerializeField]
        RectTransform _scrollArea;
        [SerializeField]
        int _deltaBound;
        /// <summary>
        /// When true, every pan step also calls EndlessScroll, which may raise the static
        /// OnBoudaryReached event.
        /// </summary>
        [SerializeField]
        bool _endlessScrollEnabled;
        [SerializeField]
        ScrollType _scrollType;
        /// <summary>
        /// The getter is true only for Vertical, and setting false selects Horizontal.
        /// </summary>
        [ObsoleteAttribute("IsVerticalSroll is deprecated, please use Type instead")]
        public bool IsVerticalScroll {
            get {
                return _scrollType == ScrollType.Vertical;
            }
            set {
                _scrollType = value ? ScrollType.Vertical : ScrollType.Horizontal;
            }
        }
        [SerializeField]
        Scrollbar _scrollBar;

        /// <summary>
        /// This is the cap on how far one pan step moves the content, in local units. Awake
        /// replaces the default of 1 with 2 on the Windows player and editor and with 7 elsewhere.
        /// </summary>
        float _maxVelocity = 1;

        /// <summary>
        /// This is the synthetic speed given to wheel events. OnPanTouchPad scales it to 0.05 *
        /// 1000 = 50, and with a previous velocity of 0 the blend gives 40, which the cap cuts to 2
        /// or 7, so each wheel tick moves by _maxVelocity.
        /// </summary>
        const float _scrollVelocity = 1000;

        /// <summary>
        /// These rest positions are captured by InitVariables. Scrolling runs between start and
        /// end, and the off axis is held at its start value.
        /// </summary>
        float _startLocalPosX;
        float _endLocalPosX;
        float _startLocalPosY;
        float _endLocalPosY;
        float _localPosZ;

        /// <summary>
        /// These are the overshoot limits. For vertical scrolling, _boundTop is the smaller y,
        /// beyond the start, and _boundBottom is the larger y, beyond the end.
        /// </summary>
        float _boundLeft;
        float _boundRight;
        float _boundTop;
        float _boundBottom;

        /// <summary>
        /// This is the smoothed displacement per pan step. It also serves as the starting speed of
        /// the EaseOutSine glide after release.
        /// </summary>
        float _lastFrameVelocity;
        /// <summary>
        /// This is set by each pan. It picks the glide direction and which side EndlessScroll
        /// measures.
        /// </summary>
        Direction _lastDirection;

        /// <summary>
        /// These are read from the first LayoutElement and HorizontalLayoutGroup found in the
        /// children and are zero when none exists. When both are zero, EndlessScroll does nothing.
        /// </summary>
        float _cardWidth;
        float _spacingWidth;

        /// <summary>
        /// This is true while a glide or spring coroutine runs. A pan stops all coroutines when it
        /// sees it set.
        /// </summary>
        bool _isLerping;
        /// <summary>
        /// This is set only by InitVariables when the content is at least as large as the viewport,
        /// and it is cleared by Disable.
        /// </summary>
        bool _isInit;
        bool _isEnabled;

        /// <summary>
        /// InitVariables refills this list. Pans make its members non-interactable on some
        /// platforms, and the begin, end and coroutine completion paths make them interactable
        /// again.
        /// </summary>
        List<Selectable> _selectables = new List<Selectable>();

        #region delegates
        public delegate void ScrollBegunHandler (ScrollRect scrollRect);
        /// <summary>
        /// This is raised from OnBeginTouchPad and once for each non-zero wheel event.
        /// </summary>
        public event ScrollProgressHandler ScrollBegun;

        public delegate void ScrollEndedHandler (ScrollRect scrollRect);
        public event ScrollEndedHandler ScrollEnded;

        public delegate void ScrollProgressHandler (ScrollRect scrollRect);
        public event ScrollProgressHandler ScrollProgress;

        public delegate void ScrollBoundary (int invisibleItems, int directionToMove);
        /// <summary>
        /// This event is static, so it is shared by every ScrollRect instance. Its first argument
        /// is the count of whole card slots hidden, and its second is 0 for the start side or 1 for
        /// the end side.
        /// </summary>
        public static event ScrollBoundary OnBoudaryReached;
        #endregion
        #endregion

        #region properties
        public Vector3 Offset { get { return _scrollArea.localPosition; } }
        public ScrollType Type { get { return _scrollType; } set { _scrollType = value; } }
        /// <summary>
        /// Packs left, top, right and bottom into x, y, z and w. The values are only meaningful
        /// after InitVariables.
        /// </summary>
        public Vector4 BoundaryRect { get { return new Vector4(_boundLeft, _boundTop, _boundRight, _boundBottom); } }
        public RectTransform ContentRect { get { return _scrollArea; } }
        public RectTransform ViewportRect { get { return this.transform as RectTransform; } }
        /// <summary>
        /// When positive, these replace the computed end positions at the next InitVariables. X is
        /// negated, and Y is used as given.
        /// </summary>
        public float ScrollLimitX { get; set; }
        public float ScrollLimitY { get; set; }

        #endregion

        #region methods
        #region unity methods
        void Awake () {
            _scrollArea = _scrollArea == null ? GetComponent<RectTransform>() : _scrollArea;
            // The step cap is lower on the Windows player and editor than on other platforms.
            _maxVelocity = Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor ? 2f : 7f;
        }
        #endregion

        #region public API
        /// <summary>
        /// Activates the interactions of the child selectables
        /// </summary>
        public void Enable () {
            // This is the same platform test as in Disable and OnPanTouchPad: the selectables that
            // they switch off on these platforms are switched back on here.
            if (Application.platform != RuntimePlatform.WindowsPlayer && (Application.platform != RuntimePlatform.WindowsEditor || !XRSettings.enabled) && Application.platform != RuntimePlatform.WSAPlayerX64) {
                foreach (var selectable in _selectables) {
                    selectable.interactable = true;
                    selectable.enabled = true;
                }
            }
        }
        /// <summary>
        /// Must be called again whenever the content or viewport size changes, because every cached
        /// position and bound depends on the layout at the time of the call.
        /// </summary>
        public void InitVariables () {
            var overlay = this.transform as RectTransform;
            _startLocalPosX = _scrollArea.localPosition.x;
            // Horizontal content moves toward negative x to reveal later items. With a width of
            // 1200, a start of 0 and a viewport of 400, the end is -800. A positive ScrollLimitX
            // replaces this with -ScrollLimitX.
            _endLocalPosX = ScrollLimitX > 0 ? -ScrollLimitX : ((_scrollArea.rect.width - _startLocalPosX) * -1) + overlay.rect.size.x;
            _startLocalPosY = _scrollArea.localPosition.y;
            // Vertical content moves toward positive y to reveal lower items. With a height of
            // 1200, a start of 0 and a viewport of 400, the end is 1200 + 0 - 400 = 800.
            _endLocalPosY = ScrollLimitY > 0 ? (ScrollLimitY) : (_scrollArea.rect.height + _startLocalPosY) - overlay.rect.size.y;
            _localPosZ = _scrollArea.localPosition.z; 
            LayoutElement _layoutElement = GetComponentInChildren<LayoutElement>();
            _cardWidth = _layoutElement != null ? _layoutElement.preferredWidth : 0;
            HorizontalLayoutGroup _layoutGroup = GetComponentInChildren<HorizontalLayoutGroup>();
            _spacingWidth = _layoutGroup != null ? _layoutGroup.spacing : 0;
         
            // The bounds allow an overshoot of _deltaBound beyond each rest position. With start
            // 0, end -800 and delta 50, x may range from 50 down to -850 before it is clamped.
            _boundLeft = _startLocalPosX + _deltaBound;
            _boundRight = _endLocalPosX - _deltaBound;
            _boundTop = _startLocalPosY - _deltaBound;
            _boundBottom = _endLocalPosY + _deltaBound;

            // The list is cleared before it is refilled, so repeated calls do not collect the same
            // selectable twice.
            if (_selectables.Count > 0) {
                _selectables.Clear();
            }
            _selectables.AddRange(gameObject.GetComponentsInChildren<Selectable>());

            var viewportSize = overlay.rect.size;
            var contentSize = _scrollArea.rect.size;

            // A viewport larger than the content on the scrolled axis disables scrolling. Equal
            // sizes still enable it, with the end equal to the start.
            if (_scrollType == ScrollType.Horizontal) {
                if (viewportSize.x > contentSize.x) {
                    Disable();
                } else {
                    _isEnabled = true;
                    _isInit = true;
                }

                if (_scrollBar != null) {
                    // The bar size is the visible fraction of the content. A 400 viewport over
                    // 1200 of content gives about 0.33, and content of zero size gives 0 instead
                    // of dividing by zero.
                    _scrollBar.size = contentSize.x == 0 ? 0 : (viewportSize.x / contentSize.x);
                    _scrollBar.value = 0;
                }
            }
            else {
                if (viewportSize.y > contentSize.y) {
                    Disable();
                } else {
                    _isEnabled = true;
                    _isInit = true;
                }

                if (_scrollBar != null) {
                    _scrollBar.size = contentSize.y == 0 ? 0 : (viewportSize.y / contentSize.y);
                    _scrollBar.value = 0;
                }
            }

            UpdateScrollBarVisibility();
        }

        /// <summary>
        /// Sets _isEnabled before InitVariables, which can still call Disable. The scrollbar
        /// listener for the current axis is then attached.
        /// </summary>
        public void EnableScroll () {
            _isEnabled = true;
            InitVariables();
            if (_scrollType == ScrollType.Horizontal) {
                if (_scrollBar)
                    _scrollBar.onValueChanged.AddListener(HorizontalScrollBar_ValueChanged);
            }
            else {
                if (_scrollBar)
                    _scrollBar.onValueChanged.AddListener(VerticalScrollBar_ValueChanged);
            }
        }

        /// <summary>
        /// Removes the listener chosen by the current Type, so Type should not change between
        /// EnableScroll and Disable, or the listener added for the other axis stays attached.
        /// </summary>
        public void Disable () {
            _isInit = false;
            _isEnabled = false;
            if (Application.platform != RuntimePlatform.WindowsPlayer && (Application.platform != RuntimePlatform.WindowsEditor || !XRSettings.enabled) && Application.platform != RuntimePlatform.WSAPlayerX64) {
                foreach (var selectable in _selectables) {
                    selectable.interactable = false;
                    selectable.enabled = false;
                }
            }

            if (_scrollType == ScrollType.Horizontal) {
                if (_scrollBar)
                    _scrollBar.onValueChanged.RemoveListener(HorizontalScrollBar_ValueChanged);
            }
            else {
                if (_scrollBar)
                    _scrollBar.onValueChanged.RemoveListener(VerticalScrollBar_ValueChanged);
            }
        }

        private void UpdateScrollBarPositions () {
            if (_scrollType == ScrollType.Horizontal) {
                if (_scrollBar != null) {
                    // This maps the position onto 0 at the start and 1 at the end. With start 0
                    // and end -800, x = -400 gives 0.5. The value goes outside 0..1 while the
                    // content is overshooting.
                    _scrollBar.value = (_scrollArea.localPosition.x - _startLocalPosX) / (_endLocalPosX - _startLocalPosX);
                }
            }
            else {
                if (_scrollBar != null) {
                    // The vertical mapping uses the same formula as the horizontal one. With start
                    // 0 and end 800, y = 200 gives 0.25.
                    _scrollBar.value = (_scrollArea.localPosition.y - _startLocalPosY) / (_endLocalPosY - _startLocalPosY);
                }
            }
        }

        /// <summary>
        /// The bar is shown only while its size is below 1, that is, while the content is larger
        /// than the viewport. Both axes apply the same rule.
        /// </summary>
        private void UpdateScrollBarVisibility () {
            if (_scrollType == ScrollType.Horizontal) {
                if (_scrollBar != null) {
                    _scrollBar.gameObject.SetActive(_scrollBar.size < 1f);
                }
            }
            else {
                if (_scrollBar != null) {
                    _scrollBar.gameObject.SetActive(_scrollBar.size < 1f);
                }
            }
        }

        private void HorizontalScrollBar_ValueChanged (float value) {
            var localPosition = _scrollArea.localPosition;
            // This is the inverse of UpdateScrollBarPositions. A bar value of 0.25 with start 0
            // and end -800 puts x at -200.
            localPosition.x = _startLocalPosX + (_endLocalPosX - _startLocalPosX) * value;
            _scrollArea.localPosition = localPosition;
            UpdateScrollBarVisibility();
            NotifyScrollProgress();
        }

        private void VerticalScrollBar_ValueChanged (float value) {
            var localPosition = _scrollArea.localPosition;
            // A bar value of 0.5 with start 0 and end 800 puts y at 400.
            localPosition.y = _startLocalPosY + (_endLocalPosY - _startLocalPosY) * value;
            _scrollArea.localPosition = localPosition;
            UpdateScrollBarVisibility();
            NotifyScrollProgress();
        }

        /// <summary>
        /// endPosition is an absolute local coordinate on the axis chosen by direction, and the
        /// other axis is reset to its start. The one-second ease is not clamped to the bounds and
        /// replaces any running glide or spring.
        /// </summary>
        public void ScrollTo (float endPosition, Direction direction) {
            StopAllCoroutines();
            if (direction == Direction.Left || direction == Direction.Right) {
                StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(endPosition, _startLocalPosY, _localPosZ), 1));
            }
            else {
                StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(_startLocalPosX, endPosition, _localPosZ), 1));
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Glides after release for duration seconds. The per-frame step falls from
        /// _lastFrameVelocity to 0 along a sine curve, so with a velocity of 7 the step is 7 at t =
        /// 0, 3.5 when sin reaches 0.5 at t = 1/3, and 0 at t = 1.
        /// </summary>
        IEnumerator EaseOutSine (float duration, Direction direction) {
            var lerp = 0f;
            var currentTime = 0f;
            var horizontalDirection = 0f;
            var verticalDirection = 0f;

            _isLerping = true;

            if (_scrollType == ScrollType.Horizontal && (direction == Direction.Left || direction == Direction.Right)) {
                // Left gives +1 times Vector3.left, which moves the content toward negative x, the
                // same way a Left pan moves it.
                horizontalDirection = direction == Direction.Left ? 1 : -1;
            }

            if (_scrollType == ScrollType.Vertical && (direction == Direction.Up || direction == Direction.Down)) {
                // Up gives -1 times Vector3.up, which moves toward smaller y, matching a pan Up
                // that subtracts Vector3.up.
                verticalDirection = direction == Direction.Up ? -1 : 1;
            }

            while (currentTime <= duration) {
                var sineLerp = Mathf.Lerp(_lastFrameVelocity, 0, Mathf.Sin(lerp * Mathf.PI * 0.5f));

                if (_scrollType == ScrollType.Horizontal && (direction == Direction.Left || direction == Direction.Right)) {
                    var endPos = _scrollArea.localPosition + sineLerp * Vector3.left * horizontalDirection;

                    // Crossing an overshoot bound pins the content at the bound, pushes
                    // currentTime past the duration so the glide stops, and starts a 0.3 second
                    // spring back to the nearest rest position.
                    if (endPos.x > _boundLeft) {
                        endPos = new Vector3(_boundLeft, _startLocalPosY, _localPosZ);
                        horizontalDirection *= -1;

                        currentTime += duration;
                        _scrollArea.localPosition = endPos;
                        StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(_startLocalPosX, _startLocalPosY, _localPosZ), 0.3f));
                    }
                    else if (endPos.x < _boundRight) {
                        endPos = new Vector3(_boundRight, _startLocalPosY, _localPosZ);
                        horizontalDirection *= -1;

                        currentTime += duration;
                        _scrollArea.localPosition = endPos;
                        StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(_endLocalPosX, _startLocalPosY, _localPosZ), 0.3f));
                    }

                    else {
                        _scrollArea.localPosition = endPos;

                        // The time advance uses Time.deltaTime, but the step size does not, so the
                        // glide distance depends on the frame count within the duration.
                        currentTime += Time.deltaTime;
                        lerp = currentTime / duration;
                    }
                }

                if (_scrollType == ScrollType.Vertical && (direction == Direction.Up || direction == Direction.Down)) {
                    var endPos = _scrollArea.localPosition + sineLerp * Vector3.up * verticalDirection;

                    // For vertical scrolling, _boundTop is the smaller y, so y below it means the
                    // content has overshot past the start.
                    if (endPos.y < _boundTop) {
                        endPos = new Vector3(_startLocalPosX, _boundTop, _localPosZ);
                        horizontalDirection *= -1;
                        currentTime += duration;
                        _scrollArea.localPosition = endPos;
                        StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(_startLocalPosX, _startLocalPosY, _localPosZ), 0.3f));
                    } else if (endPos.y > _boundBottom) {
                        endPos = new Vector3(_startLocalPosX, _boundBottom, _localPosZ);
                        horizontalDirection *= -1;
                        currentTime += duration;
                        _scrollArea.localPosition = endPos;
                        StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(_startLocalPosX, _endLocalPosY, _localPosZ), 0.3f));
                    } else {
                        _scrollArea.localPosition = endPos;
                        currentTime += Time.deltaTime;
                        lerp = currentTime / duration;
                    }
                }

                NotifyScrollProgress();
                UpdateScrollBarPositions();

                yield return null;
            }

            _isLerping = false;

            // Raised once the glide loop ends, after the selectables are made interactable again.
            _selectables.ForEach(x => x.interactable = true);

            if (ScrollEnded != null) ScrollEnded(this);
        }

        /// <summary>
        /// Moves from startPos to endPos with a cosine ease whose weight is (1 - cos(pi * t)) / 2,
        /// giving 0 at t = 0, 0.5 at t = 0.5 and 1 at t = 1. startPos is fixed when the coroutine
        /// starts.
        /// </summary>
        IEnumerator EaseInOutSine (Vector3 startPos, Vector3 endPos, float duration) {
            var lerp = 0f;
            var currentTime = 0f;

            _isLerping = true;

            while (currentTime <= duration) {
                _scrollArea.localPosition = Vector3.Lerp(startPos, endPos, (1 - Mathf.Cos(lerp * 180 * Mathf.Deg2Rad)) / 2);                

                currentTime += Time.deltaTime;
                lerp = currentTime / duration;

                NotifyScrollProgress();
                UpdateScrollBarPositions();

                yield return null;
            }

            _isLerping = false;

            _selectables.ForEach(x => x.interactable = true);

            if (ScrollEnded != null) ScrollEnded(this);
        }

        /// <summary>
        /// Clamps only the scrolled axis to the overshoot bounds. The other coordinates are read
        /// before any clamp and written back unchanged.
        /// </summary>
        void StopToBound () {
            var x = _scrollArea.localPosition.x;
            var y = _scrollArea.localPosition.y;
            var z = _scrollArea.localPosition.z;

            // When the bounds of the scrolled axis have equal magnitude, the layout is read again
            // before clamping.
            if (_scrollType == ScrollType.Horizontal ? Mathf.Abs(_boundLeft) == Mathf.Abs(_boundRight) : Mathf.Abs(_boundTop) == Mathf.Abs(_boundBottom)) {
                InitVariables();
            }

            if (_scrollType == ScrollType.Horizontal) {
                if (_scrollArea.localPosition.x > _boundLeft) {
                    _scrollArea.localPosition = new Vector3(_boundLeft, y, z);
                }

                if (_scrollArea.localPosition.x < _boundRight) {
                    _scrollArea.localPosition = new Vector3(_boundRight, y, z);
                }
            } else {
                if (_scrollArea.localPosition.y < _boundTop) {
                    _scrollArea.localPosition = new Vector3(x, _boundTop, z);
                }

                if (_scrollArea.localPosition.y > _boundBottom) {
                    _scrollArea.localPosition = new Vector3(x, _boundBottom, z);
                }                
            }

            NotifyScrollProgress();
        }

        /// <summary>
        /// Counts how many whole card slots fit in the width hidden on the side last scrolled
        /// toward. With a card of 300, spacing of 20 and 700 hidden, i = 1 gives 300 and i = 2
        /// gives 620, both under 700, while i = 3 gives 940, so the count is 2.
        /// </summary>
        void EndlessScroll () {
            int itemsToCreate = 0;

            if (_lastDirection == Direction.Left) {
                // This is the hidden width on the start side, measured as how far x has moved past
                // the start in magnitude.
                var invisibleWidthLeft = Mathf.Abs(_scrollArea.localPosition.x) - Mathf.Abs(_startLocalPosX);

                // The positive sum keeps the loop from running forever when card and spacing are
                // both zero. The width test makes the reported count at least 1.
                if (_cardWidth + _spacingWidth > 0 && invisibleWidthLeft > _cardWidth) {
                    for (int i = 1; _cardWidth * i + _spacingWidth * (i - 1) < invisibleWidthLeft; i++) {
                        if (_cardWidth * i + _spacingWidth * (i - 1) < invisibleWidthLeft) {
                            itemsToCreate = i;
                        }
                    }

                    if (OnBoudaryReached != null) {
                        OnBoudaryReached(itemsToCreate, 0);
                    }
                }
            } else if (_lastDirection == Direction.Right) {
                // This is the width still hidden toward the end position.
                var invisibleWidthRight = Mathf.Abs(_endLocalPosX) - Mathf.Abs(_scrollArea.localPosition.x);

                if (_cardWidth + _spacingWidth > 0 && invisibleWidthRight > _cardWidth) {
                    for (int i = 1; _cardWidth * i + _spacingWidth * (i - 1) < invisibleWidthRight; i++) {
                        if (_cardWidth * i + _spacingWidth * (i - 1) < invisibleWidthRight) {
                            itemsToCreate = i;
                        }
                    }

                    if (OnBoudaryReached != null) {
                        OnBoudaryReached(itemsToCreate, 1);
                    }
                }
            }
        }

        void NotifyScrollProgress () {
            if (ScrollProgress != null) ScrollProgress(this);
        }

        #region ITouchPadHandler
        /// <summary>
        /// Stops any glide or spring so the finger takes over at once, and makes the selectables
        /// interactable until the pan actually moves.
        /// </summary>
        public void OnBeginTouchPad (TouchPadArgs args) {
            StopAllCoroutines();
            
            _selectables.ForEach(x => x.interactable = true);

            _isLerping = false;

            if (ScrollBegun != null) ScrollBegun(this);
        }

        /// <summary>
        /// The selectables are made interactable even when scrolling is disabled. After that, only
        /// an initialised, enabled scroller animates.
        /// </summary>
        public void OnEndPanTouchPad (TouchPadArgs args) {
            _selectables.ForEach(x => x.interactable = true);

            if (!_isEnabled || !_isInit) {
                return;
            }

            if (_scrollType == ScrollType.Horizontal) {
                // Past the start, the content springs back to the start over 0.3 seconds, and past
                // the end it springs back to the end. Inside the range, it glides for one second
                // with the velocity and direction left by the last pan.
                if (_scrollArea.localPosition.x > _startLocalPosX) {                   
                    StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(_startLocalPosX, _startLocalPosY, _localPosZ), 0.3f));

                } else if (_scrollArea.localPosition.x < _endLocalPosX) {
                    StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(_endLocalPosX, _startLocalPosY, _localPosZ), 0.3f));
                }
                else {
                    StartCoroutine(EaseOutSine(1, _lastDirection));
                }
            }
            else {
                if (_scrollArea.localPosition.y < _startLocalPosY) {
                    StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(_startLocalPosX, _startLocalPosY, _localPosZ), 0.3f));
                } else if (_scrollArea.localPosition.y > _endLocalPosY) {
                    StartCoroutine(EaseInOutSine(_scrollArea.localPosition, new Vector3(_startLocalPosX, _endLocalPosY, _localPosZ), 0.3f));
                }
                else {
                    StartCoroutine(EaseOutSine(1, _lastDirection));
                }
            }
            
        }

        /// <summary>
        /// Each call moves the content by one smoothed step. The step does not depend on frame
        /// time, so the speed follows the rate at which pan events arrive.
        /// </summary>
        public void OnPanTouchPad (TouchPadArgs args) {
            if (!_isEnabled) {
                return;
            }

            if (_isInit) {
                // This is the same platform test as in Enable. It blocks clicks on children while
                // dragging.
                if (Application.platform != RuntimePlatform.WindowsPlayer && (Application.platform != RuntimePlatform.WindowsEditor || !XRSettings.enabled) && Application.platform != RuntimePlatform.WSAPlayerX64) {
                    _selectables.ForEach(x => x.interactable = false);
                }

                var localArgs = args;
                // The input speed is scaled by 0.05 and blended 80/20 with the previous step, then
                // capped. A magnitude of 100 with a previous step of 2 gives 0.8 * 5 + 0.2 * 2 =
                // 4.4, which is cut to 2 on Windows.
                var tempVelocity = 0.05f * localArgs.velocity.magnitude;
                _lastFrameVelocity = 0.8f * tempVelocity + 0.2f * _lastFrameVelocity;
                _lastFrameVelocity = _lastFrameVelocity > _maxVelocity ? _maxVelocity : _lastFrameVelocity;

                if (_scrollType == ScrollType.Horizontal) {
                    // Stops a running glide or spring so it does not keep moving the content
                    // against the finger.
                    if (_isLerping) {
                        StopAllCoroutines();
                    }

                    // A Left pan moves the content toward negative x, which is toward the end
                    // position.
                    if (localArgs.direction == MoveDirection.Left) {
                        _scrollArea.localPosition += _lastFrameVelocity * Vector3.left;

                        _lastDirection = Direction.Left;
                    }

                    if (localArgs.direction == MoveDirection.Right) {
                        _scrollArea.localPosition -= _lastFrameVelocity * Vector3.left;

                        _lastDirection = Direction.Right;
                    }

                    StopToBound();
                }
                else {
                    if (_isLerping) {
                        StopAllCoroutines();
                    }

                    if (localArgs.direction == MoveDirection.Up) {
                        // Subtracting y moves the content toward its start, which has the smaller
                        // y.
                        _scrollArea.localPosition -= _lastFrameVelocity * Vector3.up;

                        _lastDirection = Direction.Up;
                    }

                    if (localArgs.direction == MoveDirection.Down) {
                        _scrollArea.localPosition += _lastFrameVelocity * Vector3.up;

                        _lastDirection = Direction.Down;
                    }

                    StopToBound();
                }

                NotifyScrollProgress();
                UpdateScrollBarPositions();

                // Runs after the clamp, so the hidden widths are measured at the clamped position.
                if (_endlessScrollEnabled) {
                    EndlessScroll();
                }
            } else {
                // In this state a pan only reads the layout again, and the content does not move.
                InitVariables();
            }
        }

        /// <summary>
        /// Ending a touch is handled like ending a pan, so a release also springs or glides.
        /// </summary>
        public void OnEndTouchPad (TouchPadArgs args) { OnEndPanTouchPad(args); }
        public void OnTapTouch (TouchPadArgs args) { /*not used*/ }
        public void OnLongTapTouchPad (TouchPadArgs args) { /*not used*/ }

        /// <summary>
        /// Turns a wheel event into one synthetic pan step followed at once by an end of pan. Each
        /// tick therefore moves one capped step and then starts a spring or glide, which the next
        /// tick stops again.
        /// </summary>
        public void OnScroll (PointerEventData eventData) {
            TouchPadArgs localArgs = new TouchPadArgs(TouchPadGestureType.PAN, Input.mousePosition);

            // A wheel event with no movement is ignored before any event is raised.
            if (Math.Abs(eventData.scrollDelta.magnitude) < 0.0001f) {
                return;
            }

            if (_scrollType == ScrollType.Horizontal) {
                localArgs.velocity = new Vector3(_scrollVelocity, 0, 0);

                // In horizontal mode only the x component of the wheel delta chooses a direction,
                // and a positive x becomes a Left pan toward the end.
                if (eventData.scrollDelta.x > 0) localArgs.direction = MoveDirection.Left;
                else if (eventData.scrollDelta.x < 0) localArgs.direction = MoveDirection.Right;                    

            }
            else {
                localArgs.velocity = new Vector3(0, _scrollVelocity, 0);

                // Wheel up is treated as an Up pan, which moves the content toward its start.
                if (eventData.scrollDelta.y > 0) localArgs.direction = MoveDirection.Up;
                else if (eventData.scrollDelta.y < 0) localArgs.direction = MoveDirection.Down;
            }

            if (ScrollBegun != null) {
                // OnBeginTouchPad is not called on this path, so ScrollBegun is raised here.
                ScrollBegun(this);
            }

            OnPanTouchPad(localArgs);
            OnEndPanTouchPad(localArgs);
        }
        #endregion
        #endregion

        #region Enums
        /// <summary>
        /// These directions drive ScrollTo, the glide and EndlessScroll. ScrollTo reads only
        /// whether a direction is horizontal or vertical.
        /// </summary>
        public enum Direction {
            Left,
            Right,
            Up,
            Down
        }

        public enum ScrollType {
            Horizontal,
            Vertical
        }
        #endregion  
        #endregion

    }
}
