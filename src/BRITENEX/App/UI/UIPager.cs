/*
 * Turns a list's scroll position into page numbers and uses them to drive a pager: previous and
 * next buttons, a "current / total" label, and a scrollbar whose handle eases to the page
 * position. Every frame, Update first works out the current page from the content offset and the
 * viewport size. It then refreshes the label, the buttons and the scrollbar, so the pager follows
 * scrolling done by any means, dragging included. The buttons only ask the list's scroll rect to
 * move one viewport further. The page itself is read back from the content position on later
 * frames.
 */
using System.Collections;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;
using BRITENEX.UI;

namespace BRITENEX.App.UI
{
    public class UIPager : MonoBehaviour
    {
        /// <summary>
        /// Page number first, total after it in grey; the 0-based page 1 of 4 pages shows as "2 /
        /// 4" with the "/ 4" part greyed.
        /// </summary>
        private static string PAGE_NUMBER_FORMAT = @"{0} <color=""#666666"">/ {1}</color>";
        public enum Direction
        {
            Horizontal,
            Vertical
        }

        [SerializeField]
        private Text _pageNumberLabel;

        [SerializeField]
        private Button _previousButton;

        [SerializeField]
        private Button _nextButton;

        [SerializeField]
        private Scrollbar _scrollBar;

        [SerializeField]
        private Direction _direction;

        /// <summary>
        /// Starts at 1, not 0, so the first frame that finds page 0 differs from it and
        /// AnimateScrollBar starts an ease toward that page's position.
        /// </summary>
        private int _lastPage = 1;
        /// <summary>
        /// 0-based, and recomputed every frame by UpdatePager from the content offset.
        /// </summary>
        private int _currentPage;

        [SerializeField]
        private UIList _uiList;
        public UIList UIList { get { return _uiList; } set { _uiList = value; } }

        // Use this for initialization
        void Start()
        {
            if (_scrollBar != null)
            {
                _scrollBar.size = 0f;
                _scrollBar.value = 0f;
            }
        }

        /// <summary>
        /// Listeners are added on enable and removed on disable in matching pairs, so re-enabling
        /// the object does not register a second handler for each button.
        /// </summary>
        void OnEnable()
        {
            _previousButton.onClick.AddListener(OnPreviousButtonClicked);
            _nextButton.onClick.AddListener(OnNextButtonClicked);
        }

        void OnDisable()
        {
            _previousButton.onClick.RemoveListener(OnPreviousButtonClicked);
            _nextButton.onClick.RemoveListener(OnNextButtonClicked);
        }

        /// <summary>
        /// Order matters: UpdatePager sets _currentPage before UpdatePagerInfos reads it for the
        /// label, the buttons and the scrollbar.
        /// </summary>
        void Update()
        {
            UpdatePager();
            UpdatePagerInfos();
        }

        void OnPreviousButtonClicked()
        {
            // Already on the first page, so there is nothing before it.
            if (_currentPage == 0)
            { return; }

            if (_direction == Direction.Horizontal)
            {
                // Content moves left as pages advance, so page n sits at offset -width * n; from
                // page 2 with an 800-wide viewport the target is -800.
                double x = -this.UIList.ScrollRect.ViewportRect.rect.width * (_currentPage - 1);
                this.UIList.ScrollRect.ScrollTo((float)x, BRITENEX.UI.ScrollRect.Direction.Right);
            }
            else
            {
                double y = this.UIList.ScrollRect.ViewportRect.rect.height * (_currentPage - 1);
                this.UIList.ScrollRect.ScrollTo((float)y, BRITENEX.UI.ScrollRect.Direction.Down);
            }
        }

        void OnNextButtonClicked()
        {
            if (_currentPage == this.UIList.PageCount)
            { return; }

            if (_direction == Direction.Horizontal)
            {
                double x = -this.UIList.ScrollRect.ViewportRect.rect.width * (_currentPage + 1);
                // Mathf.Max keeps the target from going below BoundaryRect.z; with width 800 on
                // page 2 the raw target is -2400, and it becomes the z bound if that bound is
                // larger.
                x = Mathf.Max((float)x, this.UIList.ScrollRect.BoundaryRect.z);

                this.UIList.ScrollRect.ScrollTo((float)x, BRITENEX.UI.ScrollRect.Direction.Left);
            }
            else
            {
                double y = this.UIList.ScrollRect.ViewportRect.rect.height * (_currentPage + 1);
                // Mirrors the horizontal case with positive offsets, and the target is capped at
                // BoundaryRect.w by Mathf.Min.
                y = Mathf.Min((float)y, this.UIList.ScrollRect.BoundaryRect.w);

                this.UIList.ScrollRect.ScrollTo((float)y, BRITENEX.UI.ScrollRect.Direction.Up);
            }
        }

        private void UpdatePager()
        {
            if (_direction == Direction.Horizontal)
            {
                // The page under the viewport's centre is taken: with width 800 and content x
                // -1100, (1100 + 400) / 800 = 1.875 floors to page 1, and page 2 is reported from
                // x -1200 on, halfway between the two page offsets.
                double contentX = System.Math.Round(this.UIList.ScrollRect.ContentRect.localPosition.x);
                float pagerX = -(float)contentX + this.UIList.ScrollRect.ViewportRect.rect.width / 2;
                float fractionalPage = pagerX / this.UIList.ScrollRect.ViewportRect.rect.width;
                _currentPage = (int)System.Math.Floor(fractionalPage);
            }
            else
            {
                // With height 600 and content y 900, (900 + 300) / 600 = 2 gives page 2; the
                // offset is rounded to whole units first, as in the horizontal case.
                double contentY = System.Math.Round(this.UIList.ScrollRect.ContentRect.localPosition.y);
                // Vertical offsets grow positive, so the offset is taken as it is.
                double pagerY = (float)contentY + this.UIList.ScrollRect.ViewportRect.rect.height / 2;
                double fractionalPage = pagerY / this.UIList.ScrollRect.ViewportRect.rect.height;
                _currentPage = (int)System.Math.Floor(fractionalPage);
            }
        }

        private void UpdatePagerInfos()
        {
            // The label shows the page 1-based, and it is written even when it is hidden below.
            _pageNumberLabel.text = string.Format(PAGE_NUMBER_FORMAT, _currentPage + 1, this.UIList.PageCount);

            if (this.UIList.PageCount > 1)
            {
                _pageNumberLabel.gameObject.SetActive(true);
                _scrollBar.gameObject.SetActive(true);

                // The handle covers one page's share of the track: 4 pages gives 0.25.
                _scrollBar.size = 1f / this.UIList.PageCount;
                // Previous is shown from the second page on and next up to the last-but-one page,
                // so neither button can step outside 0..PageCount-1.
                _previousButton.gameObject.SetActive(_currentPage > 0);
                _nextButton.gameObject.SetActive(_currentPage < this.UIList.PageCount - 1);

                AnimateScrollBar();
            }
            else
            {
                // With one page or none, the whole pager is hidden.
                _scrollBar.gameObject.SetActive(false);
                _pageNumberLabel.gameObject.SetActive(false);
                _previousButton.gameObject.SetActive(false);
                _nextButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Puts the page back to the first and snaps the scrollbar to its start without an ease;
        /// the next Update recomputes the page from the content position.
        /// </summary>
        public void ResetPageCount()
        {
            _currentPage = 0;
            if (_scrollBar != null)
            { _scrollBar.value = 0f; }
        }

        private void AnimateScrollBar()
        {
            if (this.UIList.PageCount <= 1)
            { return; }

            // Maps the page onto the scrollbar's 0..1 range: page 1 of 3 gives 1 / 2 = 0.5. The
            // PageCount <= 1 check above keeps the divisor from being zero.
            float fPage = (float)_currentPage / (this.UIList.PageCount - 1);
            // An ease starts only when the page changes, not on every frame.
            if (_lastPage == _currentPage)
            { return; }
            _lastPage = _currentPage;

            // Stopping the running ease first keeps two coroutines from writing the scrollbar
            // value at once; the new ease starts from wherever the old one left the value.
            StopAllCoroutines();
            StartCoroutine(EaseInOutSine(fPage));
        }
        

        /// <summary>
        /// Moves the scrollbar value from its current value toward endValue over about duration
        /// seconds with a sine ease-in-out. The weight (1 - cos(t * pi)) / 2 is 0 at t = 0, 0.5 at
        /// t = 0.5 and 1 at t = 1, so the motion is slowest at both ends.
        /// </summary>
        private IEnumerator EaseInOutSine(float endValue, float duration = .3f)
        {
            float lerp = 0.0f;
            float currentTime = 0.0f;
            float start = _scrollBar.value;

            while (currentTime <= duration)
            {
                _scrollBar.value = Mathf.Lerp(start, endValue, (1f - Mathf.Cos(lerp * Mathf.PI)) * .5f);
                
                currentTime += Time.deltaTime;
                lerp = currentTime / duration;

                yield return null;
            }
        }
    }
}
