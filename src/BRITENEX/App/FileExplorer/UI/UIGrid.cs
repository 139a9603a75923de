/*
 * Lends a fixed set of tile GameObjects to a longer list of UIGridItem entries and scrolls them in
 * columns by rows. Awake sizes the panel, parks the tiles under an inactive pool object, and
 * Rebuild lends tiles to the first items. Scroll events add to _velocity and start the
 * ScrollProgess coroutine, which moves _scrollPosition each frame and calls UpdateScrollPosition
 * to swap tiles between items, then eases to a cell edge. LateUpdate places every visible tile
 * from _scrollPosition and its slot index in _visibleItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.FileExplorer.UI
{
    /// <summary>
    /// Shows a fixed set of pooled tiles over a larger item list: tiles move as a block by
    /// _scrollPosition and, each time a full row (or column) is crossed, each of its items gives its
    /// tile back to the pool and another takes one.
    /// </summary>
    public sealed class UIGrid : MonoBehaviour, IScrollHandler
    {
        [Serializable]
        public enum UIListScrollDirection
        {
            HORIZONTAL,
            VERTICAL
        }

        [SerializeField] private UIListScrollDirection _scrollDirection;

        [SerializeField]
        public UIListScrollDirection ScrollDirection
        {
            get => _scrollDirection;
            set => _scrollDirection = value;
        } // Trick to make private an attribute of Editor script


        [SerializeField]
        private Vector2Int _elements = Vector2Int.one;  // Number of columns and rows
        
        [SerializeField] 
        private Vector2 _cellSize = Vector2.one;  // Size of an item
        
        [SerializeField]
        private Vector2 _cellSpacing = Vector2.zero;  // Spacing horizontal and vertical axis

        [SerializeField]
        private GameObject _listItemPrefab;   // Custom prefab to use in UIGrid
        
        [SerializeField]
        private Transform _scrollTransform;   // Scroll panel

        /// <summary>
        /// Upper bound on the size of _velocity inside the scroll loop; OnValidate keeps it at
        /// least SCROLL_MIN_VELOCITY.
        /// </summary>
        [SerializeField]
        private float _scrollVelocity = 1f;   // Scroll velocity

        /// <summary>
        /// When true, each scroll ends with MagnetizePositions easing the offset to a cell edge.
        /// </summary>
        [SerializeField]
        private bool _positionMagnetized = true;    // Magnetized positions ?

        [SerializeField]
        private float _magnetizeSpeed = 1f;   // Magnetized velocity

        /// <summary>
        /// When false, ScrollProgess stops at the first item and at _items.Count - _elements.y, and
        /// the scrollbar value is scaled to that range instead of the full count.
        /// </summary>
        [SerializeField]
        private bool _infiniteScroll = true;  // Infinite scroll ?

        /// <summary>
        /// Optional; when set, its value is written from _scrollCount and it is hidden while every
        /// item fits in the grid.
        /// </summary>
        [SerializeField]
        private Scrollbar _scrollbar;

        /// <summary>
        /// Every entry in display order; only entries whose GameObject is non-null currently hold a
        /// tile.
        /// </summary>
        private List<UIGridItem> _items = new List<UIGridItem>();

        public List<UIGridItem> Items
        {
            get { return _items; }
        }

        public bool IsEmpty
        {
            get { return _items.Count == 0; }
        }

        private bool _interactable = true;

        public bool Interactable
        {
            get { return _interactable; }
            set
            {
                if (_interactable == value)
                {
                    return;
                }

                _interactable = value;
                foreach (var item in Items)
                {
                    item.Interactable = _interactable;
                }

                // Zeroing _velocity makes a running ScrollProgess loop exit on its next check; the
                // field is cleared directly because the per-item pass above has already disabled
                // every item.
                if (!_interactable)
                {
                    _velocity = 0;
                    _isScrolling = false;
                }
            }
        }

        private float _scrollAreaWidth;
        private float _scrollAreaHeight;

        /// <summary>
        /// Both are set in InstantiateListItems; ScrollProgess recycles tiles only when
        /// _items.Count reaches _totalElements.
        /// </summary>
        private int _elementsInGrid;
        private int _totalElements;

        /// <summary>
        /// Cell size plus spacing, the distance between neighbouring tile origins on each axis;
        /// every scroll step divides by it.
        /// </summary>
        private Vector2 _elementSizeWithSpacing;
    
        /// <summary>
        /// Idle tiles reused first in, first out; it starts with _totalElements tiles.
        /// </summary>
        private Queue<GameObject> _itemPool = new Queue<GameObject>();
        /// <summary>
        /// Index i here maps to grid cell (i % columns, i / columns) in UpdateItemPosition (column
        /// by column when horizontal), so insert order matters.
        /// </summary>
        private List<GameObject> _visibleItems = new List<GameObject>();

        private const float SCROLL_MIN_VELOCITY = 0.05f;

        /// <summary>
        /// Distance _scrollPosition moves per frame along the scroll direction; positive values
        /// move toward later items, and the size shrinks by SCROLL_MIN_VELOCITY each frame.
        /// </summary>
        private float _velocity;
        /// <summary>
        /// Offset of the whole tile block; UpdateScrollPosition reduces it modulo one cell pitch
        /// after each recycle, so between frames it stays within one pitch of zero.
        /// </summary>
        private Vector2 _scrollPosition;
        /// <summary>
        /// Index in _items of the item in the first visible slot, kept modulo _items.Count; C# %
        /// keeps the sign of the dividend, so after scrolling back past the start it can be
        /// negative, e.g. -3 with 20 items standing for item 17.
        /// </summary>
        private int _scrollCount;

        private Transform _poolParent;

        private bool _isScrolling;

        public bool IsScrolling
        {
            get { return _isScrolling; }
            private set
            {
                if (_isScrolling == value)
                {
                    return;
                }
                _isScrolling = value;
                // Tiles stop taking input while the grid moves and regain it only if the grid
                // itself is interactable.
                foreach (var item in Items)
                {
                    item.Interactable = !_isScrolling && _interactable;
                }
            }
        }

        void Awake()
        {
            // Pooled tiles sit under this inactive object, so they stay hidden while idle.
            GameObject pool = new GameObject("Pool");
            _poolParent = pool.transform;
            _poolParent.SetParent(transform);
            pool.SetActive(false);
            pool.transform.localPosition = Vector3.zero;
            pool.transform.localScale = Vector3.one;
        
            // Needed before the panel is sized below: the panel spans pitch times columns wide and
            // pitch times rows high.
            _elementSizeWithSpacing = _cellSize + _cellSpacing;

            RectTransform scrollRect = GetComponent<RectTransform>();
            scrollRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                _elementSizeWithSpacing.x * _elements.x);
            scrollRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _elementSizeWithSpacing.y * _elements.y);

            scrollRect = _scrollTransform.GetComponent<RectTransform>();
            // Tiles are offset right and down from this upper-left pivot, hence the negative y in
            // UpdateItemPosition.
            scrollRect.pivot = Vector2.up; // Set pivot to upper left

            InstantiateListItems();
        }

        // Recenter grid and start progress
        void Start()
        {
            Rebuild();

            // With items present and _velocity still zero, the coroutine moves nothing and goes
            // straight to the magnetize step.
            StartCoroutine(ScrollProgess());
        }

        void LateUpdate()
        {
            // Coroutines resume before LateUpdate, so tiles are placed after the frame's scroll
            // step and also when nothing scrolls.
            UpdateItemPosition();
        }

        void OnValidate()
        {
            // Keeps the speed cap no lower than the per-frame decay and stop threshold used by
            // ScrollProgess.
            _scrollVelocity = Mathf.Max(SCROLL_MIN_VELOCITY, _scrollVelocity);
        }

        /// <summary>
        /// Clear the list
        /// </summary>
        public void Clear()
        {
            // Tiles go back to the pool before the list is emptied, because DetachAllItems walks
            // _items to find them.
            DetachAllItems();
            _items.Clear();
        }

        /// <summary>
        /// Add item safely and update grid
        /// </summary>
        public void AddItemSafely(UIGridItem item)
        {
            // Returning every tile also resets the scroll to the start, so Rebuild hands tiles to
            // the first items again.
            DetachAllItems();
            _items.Add(item);
            Rebuild();
        }

        /// <summary>
        /// Remove item safely and update grid
        /// </summary>
        public void RemoveItemSafely(UIGridItem item)
        {
            if (item == null)
            {
                return;
            }

            // The item is detached with the rest while still in the list, so its tile returns to
            // the pool before it is removed.
            DetachAllItems();
            _items.Remove(item);
            Rebuild();
        }

        /// <summary>
        /// Rebuild grid
        /// </summary>
        public void Rebuild()
        {
            if (_items.Count == 0)
            {
                // Disable list
                if (_scrollbar != null)
                {
                    _scrollbar.gameObject.SetActive(false);
                }
                return;
            }

            if (_scrollbar != null)
            {
                _scrollbar.value = 0;
                _scrollbar.numberOfSteps = Items.Count;
                // Shown only when there are more items than grid cells, e.g. 13 items in a 3 by 4
                // grid.
                _scrollbar.gameObject.SetActive(Items.Count > _elementsInGrid);
            }
        
            // Only the first columns times rows items get tiles; AttachPrefab skips items that
            // already hold one, so a second Rebuild takes no extra tiles.
            for (int i = 0; i < _elementsInGrid; i++)
            {
                if (i >= _items.Count)
                {
                    break;
                }
                AttachPrefab(_items[i]);
            }
        }

        /// <summary>
        /// Instantiate prefab list for items
        /// </summary>
        private void InstantiateListItems()
        {
            _elementsInGrid = _elements.x * _elements.y;
            _totalElements = _elementsInGrid;
            // One extra line of tiles is added across the scroll axis: 3 columns by 4 rows
            // scrolling vertically gives 12 grid cells and 15 tiles, horizontally 12 and 16.
            _totalElements += (ScrollDirection == UIListScrollDirection.HORIZONTAL) ? _elements.y : _elements.x;
            for (int i = 0; i < _totalElements; i++)
            {
                GameObject element = Instantiate(_listItemPrefab);
                element.name = "undefined";
                MoveToPool(element);
            }
        }

        /// <summary>
        /// Move an item to the pool
        /// </summary>
        private void MoveToPool(GameObject item)
        {
            // Removing a tile shifts later slots down by one, so the next slot becomes the first
            // visible one.
            _visibleItems.Remove(item);
            item.transform.SetParent(_poolParent);
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;

            _itemPool.Enqueue(item);
        }

        /// <summary>
        /// Retrieve an item from the pool
        /// </summary>
        private GameObject PopFromPool(bool pushInFront)
        {
            // Dequeue throws InvalidOperationException on an empty queue, so no more than
            // _totalElements items may hold tiles at once.
            var item = _itemPool.Dequeue();
            item.transform.SetParent(_scrollTransform);

            RectTransform rect = item.GetComponent<RectTransform>();
            rect.localScale = Vector3.one;
            rect.localRotation = Quaternion.identity;
            rect.sizeDelta = new Vector2(_cellSize.x, _cellSize.y);
        
            // Backward scrolling inserts at the front so slot index and sibling order still run
            // from the first item shown to the last.
            if (!pushInFront)
            {
                _visibleItems.Add(item);
                item.transform.SetAsLastSibling();   
            }
            else
            {
                _visibleItems.Insert(0, item);
                item.transform.SetAsFirstSibling();
            }

            return item;
        }

        /// <summary>
        /// Detach an item to his list
        /// </summary>
        private void DetachPrefab(UIGridItem item)
        {
            if (item.GameObject == null)
            {
                return;
            }

            // The hook runs while the item still holds its tile; after DetachGameObject the tile
            // is inactive and the item's GameObject is null.
            item.OnBeforeDetachPrefab();
            var itemPrefab = item.GameObject;
            item.DetachGameObject();
            MoveToPool(itemPrefab);
        }

        /// <summary>
        /// Detach all items to the list
        /// </summary>
        private void DetachAllItems()
        {
            foreach (var item in _items)
            {
                DetachPrefab(item);
            }

            // Stopping coroutines ends any scroll or snap that would otherwise keep moving the
            // reset offset.
            StopAllCoroutines();
            _scrollPosition = Vector3.zero;
            _scrollCount = 0;
            _velocity = 0;
            // Going through the property makes items interactable again if a scroll was under way
            // and the grid is interactable.
            IsScrolling = false;
        }

        /// <summary>
        /// Attach a prefab from the pool
        /// </summary>
        private void AttachPrefab(UIGridItem item, bool pushinFront = false)
        {
            if (item.GameObject != null)
            {
                return;
            }

            // The tile is already popped, active and parented under the scroll panel when
            // OnAfterAttachPrefab runs.
            item.AttachGameObject(PopFromPool(pushinFront));
            item.OnAfterAttachPrefab();
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (!Interactable ||
                eventData.scrollDelta.magnitude < float.Epsilon)
            {
                return;
            }

            // Vertical grids negate the y delta, so a negative y delta gives positive velocity,
            // which moves toward later items.
            _velocity += ScrollDirection == UIListScrollDirection.VERTICAL ? -eventData.scrollDelta.y : eventData.scrollDelta.x;
            // A running scroll loop picks up the added _velocity by itself; otherwise any
            // coroutine, including a snap in progress, is stopped and a new scroll starts.
            if (!IsScrolling && Mathf.Abs(_velocity) > float.Epsilon)
            {
                StopAllCoroutines();
                StartCoroutine(ScrollProgess());
            }
        }

        /// <summary>
        /// Move items in the grid and go to the next element.
        /// </summary>
        private void UpdateScrollPosition()
        {
            int translation;

            // Calculate translation
            if (ScrollDirection == UIListScrollDirection.HORIZONTAL)
            {
                // Translation counts the items whose line was crossed, truncated toward zero;
                // forward scrolling moves x negative, so with a 100 pitch and 2 rows, x = -230
                // gives -Ceil(-2.3) * 2 = 4 items forward.
                if (_scrollPosition.x < 0)
                {
                    translation = -Mathf.CeilToInt(_scrollPosition.x / _elementSizeWithSpacing.x) * _elements.y;
                }
                else
                {
                    translation = -Mathf.FloorToInt(_scrollPosition.x / _elementSizeWithSpacing.x) * _elements.y;
                }
            }
            else
            {
                // Vertical example with a 100 pitch and 3 columns: y = 230 gives Floor(2.3) * 3 =
                // 6 items forward, y = -130 gives Ceil(-1.3) * 3 = -3.
                if (_scrollPosition.y < 0)
                {
                    translation = Mathf.CeilToInt(_scrollPosition.y / _elementSizeWithSpacing.y) * _elements.x;
                }
                else
                {
                    translation = Mathf.FloorToInt(_scrollPosition.y / _elementSizeWithSpacing.y) * _elements.x;
                }
            }

            // Update scollbar position
            _scrollCount += translation;
            _scrollCount %= _items.Count;
            if (_scrollbar)
            {
                if (_infiniteScroll)
                {
                    // Abs is taken because _scrollCount can be negative.
                    _scrollbar.value = Mathf.Abs((float)_scrollCount / _items.Count);
                }
                else
                {
                    _scrollbar.value = (float)_scrollCount / (_items.Count - _elements.y);
                }
            }

            // One item leaves and one enters for each item crossed, e.g. 3 for a row of 3 columns.
            for (int n = translation - 1; n >= 0; n--)
            {
                // Items are swapped oldest first: with 20 items, items 0 to 5 visible and
                // translation 3, _scrollCount becomes 3 and the steps detach 0, 1, 2 while
                // attaching 6, 7, 8.
                int itemIndex = (_scrollCount - n) % _items.Count;
                // Wrapping into 1 to _items.Count keeps detachItemIndex at 0 or above, also when
                // _scrollCount is zero or negative.
                if (itemIndex <= 0)
                {
                    itemIndex += _items.Count;
                }

                int detachItemIndex = itemIndex - 1;
                // It is computed before DetachPrefab shrinks _visibleItems, so it names the item
                // just past the last visible one.
                int insertItemIndex = (detachItemIndex + _visibleItems.Count) % _items.Count;

                // Switch item to pool
                DetachPrefab(_items[detachItemIndex]);

                // Attach item to the gameobject
                AttachPrefab(_items[insertItemIndex]);
            }
            for (int n = translation + 1; n <= 0; n++)
            {
                // Reverse example with the same 20 items: from items 3 to 8 and translation -3,
                // _scrollCount becomes 0 and the steps detach 8, 7, 6 while inserting 2, 1, 0 at
                // the front, leaving 0 to 5 in order.
                int itemIndex = (_scrollCount - n) % _items.Count;
                // Forcing itemIndex into -_items.Count to -1 puts attachItemIndex in 0 to
                // _items.Count - 1.
                if (itemIndex >= 0)
                {
                    itemIndex -= _items.Count;
                }

                int attachItemIndex = _items.Count + itemIndex;
                // It uses the visible count before the detach; a negative result wraps once to the
                // item that was last visible.
                int detachItemIndex = itemIndex + _visibleItems.Count;
                detachItemIndex = (detachItemIndex < 0) ? _items.Count + detachItemIndex : detachItemIndex;

                // Switch item
                DetachPrefab(_items[detachItemIndex]);
                AttachPrefab(_items[attachItemIndex], true);
            }

            // Only the remainder within one cell is kept, since the recycled tiles now show the
            // crossed lines: 230 with a 100 pitch leaves 30, and -130 leaves -30.
            _scrollPosition.x %= _elementSizeWithSpacing.x;
            _scrollPosition.y %= _elementSizeWithSpacing.y;
        }

        /// <summary>
        /// Update items position depends on right column and right line
        /// </summary>
        void UpdateItemPosition()
        {
            // Vertical example with 3 columns and pitch (100, 120): slot 4 sits at (100, -120)
            // plus _scrollPosition.
            for (int i = 0; i < _visibleItems.Count; i++)
            {
                var item = _visibleItems[i];
                // Integer division on i happens before scaling by the cell height, giving the row
                // index.
                // A horizontal grid fills column by column.
                item.transform.localPosition = _scrollPosition + (ScrollDirection == UIListScrollDirection.HORIZONTAL
                    ? new Vector2(i / _elements.y * _elementSizeWithSpacing.x, -(i % _elements.y) * _elementSizeWithSpacing.y)
                    : new Vector2(
                    i % _elements.x * _elementSizeWithSpacing.x,
                    -i / _elements.x * _elementSizeWithSpacing.y));
            }
        }

        /// <summary>
        /// Scroll Progress !
        /// </summary>
        private IEnumerator ScrollProgess()
        {
            if (_items.Count == 0)
            {
                yield break;
            }

            // Items stay non-interactive until the scroll loop ends; the snap that follows runs
            // with input back on.
            IsScrolling = true;
            Vector2 dir;
            switch (ScrollDirection)
            {
                case UIListScrollDirection.VERTICAL:
                    // Positive velocity moves tiles up in a vertical grid and left in a horizontal
                    // one, both toward later items.
                    dir = Vector3.up;
                    break;
                case UIListScrollDirection.HORIZONTAL:
                    dir = Vector3.left;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // When every item fits in the tiles there is no recycling, so only a single nudge of
            // at most half a cell is allowed.
            if (_items.Count < _totalElements)
            {
                // Clamping to exactly half a pitch keeps the strict greater-than test in
                // MagnetizePositions false, so the nudge always eases back to zero.
                _scrollPosition += dir * _velocity;

                float halfPitchX = _elementSizeWithSpacing.x / 2f;
                float halfPitchY = _elementSizeWithSpacing.y / 2f;

                switch (ScrollDirection)
                {
                    case UIListScrollDirection.VERTICAL:
                        if (_scrollPosition.y > halfPitchY)
                        {
                            _scrollPosition.y = halfPitchY;
                        }
                        else if (_scrollPosition.y < -halfPitchY)
                        {
                            _scrollPosition.y = -halfPitchY;
                        }
                        break;
                    case UIListScrollDirection.HORIZONTAL:
                        if (_scrollPosition.x > halfPitchX)
                        {
                            _scrollPosition.x = halfPitchX;
                        }
                        else if (_scrollPosition.x < -halfPitchX)
                        {
                            _scrollPosition.x = -halfPitchX;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // Power of algorithm, render grid easier than all items
                while (Mathf.Abs(_velocity) > SCROLL_MIN_VELOCITY)
                {
                    // Lock scroll velocity !
                    if (Mathf.Abs(_velocity) > _scrollVelocity)
                    {
                        if (_velocity > 0)
                        {
                            _velocity = _scrollVelocity;
                        }
                        else
                        {
                            _velocity = -_scrollVelocity;
                        }
                    }

                    // With a finite list, velocity is zeroed only at or below 0 while moving
                    // backward, or at or beyond _items.Count - _elements.y while moving forward,
                    // when that bound is above zero; moving away from either end continues.
                    if (!_infiniteScroll)
                    {
                        if (_scrollCount > 0 || !(_velocity > 0))
                        {
                            if (_scrollCount < (_items.Count - _elements.y) || !(_velocity < 0))
                            {
                                if (_scrollCount <= 0 || _scrollCount >= (_items.Count - _elements.y))
                                {
                                    _velocity = 0;
                                }
                            }
                        }
                    }

                    _scrollPosition += dir * _velocity;
                    // Decay is linear per frame: from a velocity of 1 the loop runs about 19
                    // frames before the 0.05 threshold ends it.
                    _velocity = _velocity > 0 ? _velocity - SCROLL_MIN_VELOCITY : _velocity + SCROLL_MIN_VELOCITY;
                    // Crossed lines are swapped in the same frame, before LateUpdate places the
                    // tiles.
                    UpdateScrollPosition();
                    yield return null;
                }
            }

            _velocity = 0;
            IsScrolling = false;

            if (_positionMagnetized)
            {
                // Yielding the nested enumerator runs the snap inside this coroutine, so
                // StopAllCoroutines also cancels it.
                yield return MagnetizePositions();
            }
        }

        /// <summary>
        /// Magnetize all items position and stop the scrollview list in a stable position
        /// </summary>
        private IEnumerator MagnetizePositions()
        {
            // Targets the nearest cell edge on the scroll axis: with a 100 pitch, 62 eases to 100,
            // 30 to 0 and -70 to -100.
            Vector3 startPosition = _scrollPosition;
            Vector3 endPosition = Vector3.zero;

            switch (ScrollDirection)
            {
                case UIListScrollDirection.HORIZONTAL:
                    if (_scrollPosition.x > _elementSizeWithSpacing.x / 2f)
                    {
                        endPosition.x = _elementSizeWithSpacing.x;
                    }
                    else if (_scrollPosition.x < -_elementSizeWithSpacing.x / 2f)
                    {
                        endPosition.x = -_elementSizeWithSpacing.x;
                    }
                    break;
                case UIListScrollDirection.VERTICAL:
                    if (_scrollPosition.y > _elementSizeWithSpacing.y / 2f)
                    {
                        endPosition.y = _elementSizeWithSpacing.y;
                    }
                    else if (_scrollPosition.y < -_elementSizeWithSpacing.y / 2f)
                    {
                        endPosition.y = -_elementSizeWithSpacing.y;
                    }
                    break;
            }

            float lerp = 0f;
            // The ease lasts 1 / _magnetizeSpeed seconds, e.g. 0.5 s at speed 2, with SmoothStep
            // slowing both ends.
            while (lerp < 1f)
            {
                _scrollPosition = Vector2.Lerp(startPosition, endPosition, Mathf.SmoothStep(0, 1, lerp));
                lerp += Time.deltaTime * _magnetizeSpeed;
                // While easing, the offset stays under one pitch, so this call recycles nothing.
                UpdateScrollPosition();
                yield return null;
            }
        
            // Landing exactly on the target lets the last call cross a full line when the target
            // is a whole pitch: at 100 it swaps one line of items and resets the offset to 0.
            _scrollPosition = endPosition;
            UpdateScrollPosition();
        }
    }
}
