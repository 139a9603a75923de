/*
 * Pages a scroll view one viewport at a time with previous and next buttons, and shows the
 * position as an "n / total" label plus a scrollbar. Every frame it derives the current page from
 * the content's offset from its starting position. It then derives the page count from the content
 * and viewport sizes, and refreshes the label, scrollbar and buttons from those two values. A
 * button click only asks the scroll view to move; the page number changes later, when Update reads
 * the new content position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BRITENEX.Utils;

namespace BRITENEX.UI
{
	public class UIPager : MonoBehaviour
	{
		#region Const/readonlys/enums

		public enum Direction
		{
			Horizontal = 0,
			Vertical
		}

		#endregion

		#region Variables

		[SerializeField]
		public ScrollRect ScrollRect = null;

		[SerializeField]
		public Text PageNumberLabel = null;

		[SerializeField]
		public Button previousButton = null;

		[SerializeField]
		public Button NextButton = null;

		[SerializeField]
		public Scrollbar ScrollBar = null;

		public Direction _direction = Direction.Horizontal;


		/// <summary>
		/// Content position captured in Start, rounded like the per-frame reads so page offsets are
		/// measured from the same origin.
		/// </summary>
		private double _initialPositionX = 0.0;
		private double _initialPositionY = 0.0;

		/// <summary>
		/// Page the scrollbar was last animated to, so AnimateScrollBar eases only when the page
		/// really changes.
		/// </summary>
		private int _lastPage = 1;
		private int _currentPage = 1;
		private int _pageCount = 1;

		private static string PAGE_NUMBER_FORMAT = "{0} <color=\"#666666\">/ {1}</color>";
		#endregion

		#region Methods
		private void Start ()
		{
			if (ScrollRect == null) {
				CustomDebug.Trace("[UIPager] ScrollRect is not set.", CustomDebug.DebugFormat.LOG);
				return;
			}

			if (previousButton == null) {
				CustomDebug.Trace("[UIPager] Previous Button is not set.", CustomDebug.DebugFormat.LOG);
				return;
			}

			if (NextButton == null) {
				CustomDebug.Trace("[UIPager] Next Button is not set.", CustomDebug.DebugFormat.LOG);
				return;
			}

			// Register event on prev and next buttons
			previousButton.onClick.AddListener(new UnityEngine.Events.UnityAction(PreviousButtonClick));
			NextButton.onClick.AddListener (new UnityEngine.Events.UnityAction(NextButtonClick));

			// These origins are set only when all three required references exist; otherwise Start
			// has already returned, and they stay at zero with no button listeners registered.
			_initialPositionX = Math.Round(ScrollRect.ContentRect.localPosition.x);
			_initialPositionY = Math.Round(ScrollRect.ContentRect.localPosition.y);

			if (ScrollBar != null) {
				ScrollBar.size = 0;
				ScrollBar.value = 0;
			}
		}

		private void Update()
		{
			// Order matters: the page number is computed with the previous frame's page count,
			// then the count is refreshed before the UI reads both.
			UpdateCurrentPageNb();
			UpdatePageCount();
			UpdatePager();
		}

		private void UpdatePager()
		{
			if (PageNumberLabel != null) {
				PageNumberLabel.text = string.Format(PAGE_NUMBER_FORMAT, _currentPage, _pageCount);
			}

			bool displayPrevBtn = false, displayNextBtn = false;

			// Ce bloc gère l'affichage de la scrollbar
			if (_pageCount > 1) {
				PageNumberLabel?.gameObject.SetActive (true);

				if (ScrollBar != null) {
					ScrollBar.gameObject.SetActive (true);
					// The scrollbar handle covers one page, so 4 pages give size 0.25.
					ScrollBar.size = 1.0f / _pageCount;
					AnimateScrollBar();

				}

				if (_currentPage > 1) {
					displayPrevBtn = true;
				}

				if (_currentPage < _pageCount) {
					displayNextBtn = true;
				}

			} else {
				if (ScrollBar != null) {
					ScrollBar.value = 0;
					ScrollBar.size = 1;
					ScrollBar.gameObject.SetActive (false);

				}

				if (PageNumberLabel != null) {
					PageNumberLabel.gameObject.SetActive (false);

				}
			}

			// Both buttons stay hidden when there is only one page, and each is hidden at its end
			// of the range.
			previousButton.gameObject.SetActive(displayPrevBtn);
			NextButton.gameObject.SetActive(displayNextBtn);
		}

		private void PreviousButtonClick()
		{
			if(_currentPage == 1)
			{
				return;
			}

			AnimateScrollBar();
			if(_direction == Direction.Horizontal)
			{
				// The target is one page back. On page 3 with a 400-wide viewport, x = -400 +
				// origin, since horizontal content moves left as pages advance; vertical content
				// moves up instead, which is positive y.
				double xPos = ((ScrollRect.ViewportRect.rect.width * (_currentPage - 2) * -1) + _initialPositionX);
				ScrollRect.ScrollTo((float)xPos, ScrollRect.Direction.Left);
			}
			else
			{
				double yPos = ((ScrollRect.ViewportRect.rect.height * (_currentPage - 2)) + _initialPositionY);
				ScrollRect.ScrollTo((float)yPos, ScrollRect.Direction.Up);
			}
		}

		private void NextButtonClick()
		{
			float endValue;
			if(_currentPage == _pageCount)
			{
				return;
			}

			if(_direction == Direction.Horizontal)
			{
				double xPos = ((ScrollRect.ViewportRect.rect.width * (_currentPage) * -1) + _initialPositionX);
				// The target never goes below BoundaryRect.z horizontally, or above BoundaryRect.w
				// vertically.
				xPos = Mathf.Max((float)xPos, ScrollRect.BoundaryRect.z);
				ScrollRect.ScrollTo((float)xPos, ScrollRect.Direction.Right);
			}
			else
			{
				double yPos = ((ScrollRect.ViewportRect.rect.height * (_currentPage)) + _initialPositionY);
				yPos = Mathf.Min((float)yPos, ScrollRect.BoundaryRect.w);
				ScrollRect.ScrollTo((float)yPos, ScrollRect.Direction.Down);
			}

			// Eases the scrollbar toward the next page's value: from page 2 of 5, endValue = 2 / 4
			// = 0.5.
			endValue = (float)_currentPage / (float)(_pageCount - 1);
			StopAllCoroutines();
			StartCoroutine(EaseInOutSine(endValue, 1f));
		}

		public void ResetPageCount()
		{
			_currentPage = 1;
			if(ScrollBar != null) {
				ScrollBar.value = 0;
			}
		}

		private void UpdateCurrentPageNb()
		{
			if(_direction == Direction.Horizontal)
			{
				double xPos = Math.Round(ScrollRect.ContentRect.localPosition.x) - _initialPositionX;
				// The page is 1 plus the whole viewports scrolled: an offset of -800 with width
				// 400 gives floor(800 / 400) + 1 = 3.
				_currentPage = (int)Math.Floor(Math.Abs(xPos) / ScrollRect.ViewportRect.rect.width) + 1;

				// Manage rounded errors
				float maxPosX = - (_pageCount * ScrollRect.ViewportRect.rect.width) - ScrollRect.BoundaryRect.z;

				if (Math.Abs (maxPosX) > ScrollRect.BoundaryRect.z) {
					maxPosX = - (ScrollRect.ViewportRect.rect.width / 2.0f);
				}
				if( xPos <= ScrollRect.BoundaryRect.z - (maxPosX + maxPosX / 2.0f) && _currentPage < _pageCount) {
					_currentPage++;
				}
			}
			else
			{
				double yPos = Math.Round(ScrollRect.ContentRect.localPosition.y) - _initialPositionY;
				_currentPage = (int)Math.Floor(Math.Abs(yPos) / ScrollRect.ViewportRect.rect.height) + 1;

				// Counts the next page, up to the last, once the viewport's far edge passes the
				// vertical boundary, so a partial last page is reached.
				if(yPos + ScrollRect.ViewportRect.rect.height > ScrollRect.BoundaryRect.w && _currentPage < _pageCount)
				{
					_currentPage++;
				}
			}
		}

		private void UpdatePageCount()
		{
			if (_direction == Direction.Horizontal) {
				// Rounded up so a partial page counts: content 1000 wide in a 400 viewport gives
				// ceil(2.5) = 3 pages.
				_pageCount = (int)Math.Ceiling((double)(ScrollRect.ContentRect.rect.width / ScrollRect.ViewportRect.rect.width));
			} else {
				_pageCount = (int)Math.Ceiling((double)(ScrollRect.ContentRect.rect.height / ScrollRect.ViewportRect.rect.height));
			}
		}

		private void AnimateScrollBar()
		{
			float endValue;
			if(_currentPage != _lastPage)
			{
				_lastPage = _currentPage;
				// Maps pages 1 to count onto 0 to 1: page 3 of 5 gives 2 / 4 = 0.5.
				endValue = (float)(_currentPage - 1) / (float)(_pageCount - 1);
				StopAllCoroutines();
				StartCoroutine(EaseInOutSine(endValue, 1f));
			}
		}

		private IEnumerator EaseInOutSine(float endValue, float duration = 1.0f)
		{
			float lerp = 0.0f;
			float currentTime = 0;
			if (ScrollBar == null) yield break;
			var start = ScrollBar.value;

			while(currentTime <= duration)
			{
				// Sine ease-in-out from whatever value the bar had: the factor (1 - cos(πt)) / 2
				// is 0 at t = 0, 0.5 at t = 0.5 and 1 at t = 1.
				ScrollBar.value = Mathf.Lerp
				(
					start,
					endValue,
					(1 - Mathf.Cos(lerp * Mathf.PI)) * 0.5f
				);
				currentTime += Time.deltaTime;
				lerp = currentTime / duration;
				yield return null;
			}
		}

		#endregion

	}
}
