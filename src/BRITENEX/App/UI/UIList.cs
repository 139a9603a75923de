/*
 * Runs a virtualized scrolling list: each UIListItem holds only a layout rect, and just the items
 * whose rect overlaps the mask window borrow a pooled GameObject. Awake sizes the mask to
 * _elementsPerPage slots along the scroll axis and fills the pool with one more object than a page
 * holds. Rebuild lays out every rect, sizes the content area and scroll limit, and subscribes to
 * the ScrollRect events. On each scroll step, objects that left the window return to the pool, and
 * then newly visible items take objects from it. Clear and StopList unsubscribe, and RestartList
 * subscribes again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CustomCurvedUI;
using BRITENEX.UI;
using ScrollRect = BRITENEX.UI.ScrollRect;

namespace BRITENEX.App.UI
{
    public sealed class UIList : MonoBehaviour
    {
        #region Serialize Fields

        [SerializeField]
        private GameObject _itemPrefab;

        [SerializeField]
        private RectTransform _scrollArea;

        /// <summary>
        /// Sets the mask size, the pool size and the page arithmetic in Rebuild.
        /// </summary>
        [SerializeField]
        private int _elementsPerPage = 7;

        [SerializeField]
        private float _itemSpacing;

        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private float _imageQuality = 1f;

        #endregion

        #region Internal Members

        public enum UIListScrollDirection
        {
            HORIZONTAL,
            VERTICAL
        }

        #endregion

        public int PageCount
        {
            get;
            // Set by Rebuild as the number of pages, rounded up, for example 3 pages for 15 items
            // at 7 per page.
            internal set;
        }

        #region Private Members

        private UIListScrollDirection _scrollDirection;

        private CustomCurvedUISettings _curvedUISettings;

        private List<UIListItem> _items = new List<UIListItem>();

        /// <summary>
        /// Pooled objects stay inactive. Objects created in Awake sit under the inactive "Pool"
        /// object, while detached objects stay under the scroll area.
        /// </summary>
        private Queue<GameObject> _itemPool = new Queue<GameObject>();

        private Mask _mask;

        private float _maskWidth;

        private float _maskHeight;

        private Transform _poolParent;

        private int _nbVisibleElements;

        /// <summary>
        /// The scroll area's local position at Awake. It is the zero point that scroll offsets are
        /// measured from when the visible window is computed.
        /// </summary>
        private Vector2 _scrollInit = Vector2.zero;

        #endregion

        [SerializeField]
        public UIListScrollDirection ScrollDirection
        {
            get { return _scrollDirection; }
            set { _scrollDirection = value; }
        }

        public List<UIListItem> Items
        {
            get { return _items; }
        }

        public bool IsEmpty
        {
            get
            {
                return _items.Count == 0;
            }
        }

        public ScrollRect ScrollRect
        {
            get { return _scrollRect; }
            set { _scrollRect = value; }
        }

        public float ElementsWidth
        {
            get;
            private set;
        }

        public float ElementsHeight
        {
            get;
            private set;
        }

        public float ImageQuality
        {
            get { return _imageQuality; }
        }


        #region Private Methods

        private void Awake()
        {
            // The scroll direction must be set before Awake, because the ScrollRect type, the mask
            // size and the layout axis are all fixed here.
            _scrollRect.Type = _scrollDirection == UIListScrollDirection.VERTICAL ? ScrollRect.ScrollType.Vertical : ScrollRect.ScrollType.Horizontal;

            // Every item takes the prefab's rect size, and AttachPrefab forces each pooled object
            // to this size.
            ElementsWidth = _itemPrefab.gameObject.GetComponent<RectTransform>().rect.size.x;
            ElementsHeight = _itemPrefab.gameObject.GetComponent<RectTransform>().rect.size.y;
            

            _mask = _scrollRect.gameObject.GetComponentInChildren<Mask>();

            _maskWidth = (_elementsPerPage * GetItemWidth());
            _maskHeight = (_elementsPerPage * GetItemHeight());

            // Only the scrolling axis is resized to whole slots. The other axis keeps the mask's
            // current size, for example a mask 7 slots of 110 wide (770) and as tall as it already
            // is.
            if (_scrollDirection == UIListScrollDirection.HORIZONTAL)
            {
                _maskWidth = (_elementsPerPage * GetItemWidth());
                _maskHeight = _mask.rectTransform.rect.height;
            }
            else
            {
                _maskWidth = _mask.rectTransform.rect.width;
                _maskHeight = (_elementsPerPage * GetItemHeight());
            }

            // Positioning and Sizing Mask 
            _mask.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _maskWidth);
            _mask.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _maskHeight);

            // Create Pool GO
            var go = new GameObject("Pool");
            _poolParent = go.transform;
            _poolParent.SetParent(transform);
            // Pooled objects parented here stay hidden even if one is active, because the parent
            // is inactive.
            go.SetActive(false);

            _scrollInit = _scrollArea.localPosition;

            // An unaligned window of _elementsPerPage slots can overlap _elementsPerPage + 1
            // items, for example 8 at 7 per page. That is why the pool gets one spare object:
            // AttachPrefab dequeues without checking, and an empty Queue throws.
            switch (_scrollDirection)
            {
                case UIListScrollDirection.HORIZONTAL:
                    // Added one more element to manage spacing
                    _nbVisibleElements = _elementsPerPage + 1;
                    break;

                case UIListScrollDirection.VERTICAL:
                    // Added one more element to manage spacing
                    _nbVisibleElements = _elementsPerPage + 1;
                    break;
            }
            InstantiateListItems(_nbVisibleElements);
        }

        private void OnValidate()
        {
            // Runs in the editor and keeps the spacing at zero or above, because negative spacing
            // would shrink slots below the item size.
            _itemSpacing = Mathf.Max(0, _itemSpacing);
        }

        /// <summary>
        /// Returns every attached object to the pool and drops all items and scroll subscriptions.
        /// Add new items and call Rebuild to show the list again.
        /// </summary>
        public void Clear()
        {
            StopAllCoroutines();

            foreach (UIListItem item in _items)
            {
                DetachPrefab(item);
            }

            _scrollRect.ScrollProgress -= UIListScrollProgress;
            _scrollRect.ScrollEnded -= UiListScrollEnded;
            _scrollRect.ScrollBegun -= UIListScrollBegun;

            _items.Clear();

            _scrollArea.anchoredPosition = Vector3.zero;
        }

        /// <summary>
        /// Subscribes again and recomputes visibility from the top. Calling this while already
        /// subscribed, for example right after Rebuild without StopList or Clear, adds each handler
        /// a second time.
        /// </summary>
        public void RestartList()
        {
            _scrollRect.ScrollProgress += UIListScrollProgress;
            _scrollRect.ScrollEnded += UiListScrollEnded;
            _scrollRect.ScrollBegun += UIListScrollBegun;

            _scrollRect.EnableScroll();

            _scrollArea.anchoredPosition = Vector3.zero;
            UIListScrollProgress(_scrollRect);
        }

        /// <summary>
        /// Unsubscribes so that later scrolling no longer swaps objects. The one manual pass below
        /// still attaches the items visible at the top.
        /// </summary>
        public void StopList()
        {
            StopAllCoroutines();

            _scrollRect.ScrollProgress -= UIListScrollProgress;
            _scrollRect.ScrollEnded -= UiListScrollEnded;
            _scrollRect.ScrollBegun -= UIListScrollBegun;

            //fixes relatives positions
            _scrollArea.anchoredPosition = Vector3.zero;
            UIListScrollProgress(_scrollRect);
        }

        /// <summary>
        /// Must run after items are added or removed. Item rects, page count, content size and
        /// scroll limit are all derived from _items here, and the scroll events are subscribed.
        /// </summary>
        public void Rebuild()
        {
            int size = _items.Count;
            if (size > 0)
            {
                for (int i = 0; i < size; i++)
                {
                    if (_scrollDirection == UIListScrollDirection.HORIZONTAL)
                    {
                        // Item i starts i slots from the left. With width 100 and spacing 20, a
                        // slot is 110, so item 2 sits at x = 220.
                        _items[i].RectArea = new Rect(GetItemWidth() * i, 0f, ElementsWidth, ElementsHeight);
                    }
                    else
                    {
                        // Vertical rects go downward from the top with negative y. With height 50
                        // and spacing 10, item 2 sits at y = -120.01.
                        _items[i].RectArea = new Rect(0f, -1f * GetItemHeight() * i - 0.01f, ElementsWidth, ElementsHeight);
                    }
                }

                PageCount = Mathf.CeilToInt(_items.Count / (float)_elementsPerPage);

                float estimatedWidth, estimatedHeight;
                // The scroll limit counts the pages before the last; 15 items at 7 per page stop
                // scrolling after 2 full pages, 14 items after 1.
                int pagesCount = Mathf.FloorToInt((_items.Count - 1) / (float)_elementsPerPage);

                if (_scrollDirection == UIListScrollDirection.HORIZONTAL)
                {
                    // The content is padded to whole pages. With 15 items at 7 per page, it is 3 *
                    // 7 = 21 slots long, even though only 15 are filled.
                    estimatedWidth = GetItemWidth() * PageCount * _elementsPerPage;
                    estimatedHeight = ElementsHeight;

                    // The limit uses the same slot units as the layout. With 2 pages of 7 slots of
                    // 110, it is 1540.
                    _scrollRect.ScrollLimitX = GetItemWidth() * pagesCount * _elementsPerPage;
                }
                else // vertical
                {
                    estimatedWidth = ElementsWidth;
                    estimatedHeight = GetItemHeight() * PageCount * _elementsPerPage;

                    _scrollRect.ScrollLimitY = GetItemHeight() * pagesCount * _elementsPerPage;
                }

                // Reset container anchor
                _scrollArea.anchorMin = new Vector2(0, 1);
                _scrollArea.anchorMax = new Vector2(0, 1);
                _scrollArea.pivot = new Vector2(0, 1);

                // Set container size
                _scrollArea.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, estimatedHeight);
                _scrollArea.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, estimatedWidth);

                // These handlers are added without being removed first, so a second Rebuild with
                // no Clear or StopList in between subscribes them twice.
                _scrollRect.ScrollProgress += UIListScrollProgress;
                _scrollRect.ScrollEnded += UiListScrollEnded;
                _scrollRect.ScrollBegun += UIListScrollBegun;
                _scrollRect.EnableScroll();

                // Runs one visibility pass right away, so the first page appears without waiting
                // for a scroll.
                UIListScrollProgress(_scrollRect);
            }
            else
            {
                // An empty list gets a minimal content area and scrolling stays enabled, but no
                // handlers are subscribed and no objects are attached.
                _scrollArea.sizeDelta = Vector2.one;
                _scrollRect.EnableScroll();
            }
        }

        /**
         * Computes and returns item width
         */
        private float GetItemWidth()
        {
            // A slot is the item size plus half the spacing. For example, 100 + 20 * 0.5 = 110.
            return ElementsWidth + _itemSpacing * 0.5f;
        }

        /**
         * Computes and returns item height
         */
        private float GetItemHeight()
        {
            return ElementsHeight + (_itemSpacing * 0.5f);
        }

        /**
         * Instantiate a set of prefab(s) for the item(s)
         */
        private void InstantiateListItems(int nbItems)
        {
            for (int i = 0; i < nbItems; ++i)
            {
                var item = Instantiate(_itemPrefab);
                MoveToPool(item);
            }
        }

        private void MoveToPool(GameObject item)
        {
            item.transform.SetParent(_poolParent);
            _itemPool.Enqueue(item);
        }

        private void UIListScrollProgress(ScrollRect scrollrect)
        {
            var maskRect = _mask.rectTransform.rect;
            Rect visibleRect;

            if (_scrollDirection == UIListScrollDirection.HORIZONTAL)
            {
                // Scrolling moves the content by a negative offset, so negating it gives the
                // window's left edge in item coordinates. An offset 220 left of the start shows
                // item 2 first when slots are 110.
                visibleRect = new Rect((scrollrect.Offset.x - _scrollInit.x) * -1, 0, maskRect.width, maskRect.height);
            }
            else
            {
                // Item rects are laid by their top edge, so the window is moved down by the mask
                // height less one item height to be compared with them the same way.
                visibleRect = new Rect(0, (scrollrect.Offset.y - _scrollInit.y) * -1 - maskRect.height + ElementsHeight, maskRect.width, maskRect.height);
            }

            // The first pass only releases objects. The second pass only takes them, so objects
            // freed by items that scrolled out are back in the queue before newly visible items
            // dequeue.
            foreach (var item in _items)
            {
                bool visible = item.RectArea.Overlaps(visibleRect);

                // Feedback is disabled on every attached object on each scroll step, not only on
                // the ones that stay visible.
                if (item.GameObject != null)
                {
                    // Deactivate feedback animation in UIButton (or any control with UIFeedback behavior)
                    var feedback = item.GameObject.GetComponentInChildren<UIFeedback>();
                    if (feedback)
                        feedback.enabled = false;

                    if (!visible)
                        DetachPrefab(item);
                }
            }

            foreach (var item in _items)
            {
                bool visible = item.RectArea.Overlaps(visibleRect);

                if (visible && item.GameObject == null)
                {
                    AttachPrefab(item);
                }
            }
        }

        private void UIListScrollBegun(ScrollRect scrollRect)
        {
        }

        /// <summary>
        /// Turning each attached object off and on again makes Unity call OnDisable and then
        /// OnEnable on its components once scrolling stops.
        /// </summary>
        private void UiListScrollEnded(ScrollRect scrollRect)
        {
            foreach (var item in _items)
            {
                if (item.GameObject == null)
                    continue;

                item.GameObject.SetActive(false);
                item.GameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Returns without action for items that hold no object. The subclass hook runs while the
        /// object is still attached, so it can still read it. The object stays under the scroll
        /// area, inactive, until it is attached again.
        /// </summary>
        private void DetachPrefab(UIListItem item)
        {
            if (item.GameObject == null)
                return;

            item.OnBeforeDetachPrefab();

            var itemgo = item.GameObject;
            item.DetachGameObject();

            _itemPool.Enqueue(itemgo);
        }

        /// <summary>
        /// The subclass hook runs after activation but before the object is reparented, sized and
        /// positioned.
        /// </summary>
        private void AttachPrefab(UIListItem item)
        {
            if (item.GameObject != null)
                return;

            var itemgo = _itemPool.Dequeue();
            item.AttachGameObject(itemgo);

            item.OnAfterAttachPrefab();

            // Attach GO to the scrollArea
            itemgo.transform.SetParent(_scrollArea.transform);

            var rectTransform = itemgo.GetComponent<RectTransform>();

            // Reset GO scale and rotation
            rectTransform.localScale = Vector3.one;
            rectTransform.localRotation = Quaternion.identity;

            // Set GO's size
            rectTransform.sizeDelta = new Vector2(ElementsWidth, ElementsHeight);

            // Position GO accordingly (only the first time, we got rect position at last)
            if (_scrollDirection == UIListScrollDirection.HORIZONTAL)
            {
                rectTransform.anchoredPosition = new Vector2(item.RectArea.x, 0);
                // In a horizontal list the item is centered vertically in the mask. With a mask
                // 300 high and items 100 high, y = (300 - 100) * -0.5 = -100.
                rectTransform.localPosition = new Vector3(item.RectArea.x, (_maskHeight - ElementsHeight) * -0.5f, 0);
            }
            else
            {
                rectTransform.anchoredPosition = new Vector2(0, item.RectArea.y);
                rectTransform.localPosition = new Vector3(0, item.RectArea.y, 0);
            }

            // On these platforms, a CustomCurvedUISettings component must exist on this object or
            // on a parent, because it is used without a null check. Marking every Graphic dirty
            // makes them rebuild around the newly placed item.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor)
            {
                _curvedUISettings = GetComponent<CustomCurvedUISettings>();
                if (!_curvedUISettings) _curvedUISettings = GetComponentInParent<CustomCurvedUISettings>();
                _curvedUISettings.SetAllChildrenDirty(false);

                var graphs = _curvedUISettings.GetComponentsInChildren<UnityEngine.UI.Graphic>();
                foreach (var graph in graphs)
                {
                    graph.SetAllDirty();
                }
            }
        }
        #endregion
    }
}
