/*
 * Is the data side of a UIList row: it keeps its layout rect and a data context at all times, and
 * a borrowed GameObject only while the row is visible. Subclasses fill the borrowed object in
 * OnAfterAttachPrefab and release what they put on it in OnBeforeDetachPrefab. UIList drives both
 * calls.
 */
using UnityEngine;

namespace BRITENEX.App.UI
{
    public abstract class UIListItem
    {
        #region Private Members

        private GameObject _gameObject;

        private Rect _rectArea;

        private object _dataContext;

        #endregion

        #region Abstract Class Methods

        public abstract void ReloadItem();

        public abstract void OnBeforeDetachPrefab();

        public abstract void OnAfterAttachPrefab();
        #endregion

        #region Public Methods   
        public GameObject GameObject
        {
            get
            {
                return _gameObject;
            }
        }

        /// <summary>
        /// UIList writes this in Rebuild and compares it with the visible window in item
        /// coordinates, so changing it without a Rebuild desynchronizes the layout.
        /// </summary>
        public Rect RectArea
        {
            get
            {
                return _rectArea;
            }
            set
            {
                _rectArea = value;
            }
        }

        public object DataContext
        {
            get { return _dataContext; }
            set { _dataContext = value; }
        }

        /// <summary>
        /// Activates the borrowed object. UIList calls this right after taking the object from its
        /// pool.
        /// </summary>
        public void AttachGameObject(GameObject gameObject)
        {
            _gameObject = gameObject;
            _gameObject.SetActive(true);
        }

        /// <summary>
        /// Needs an attached object, because it dereferences _gameObject. UIList checks GameObject
        /// before calling.
        /// </summary>
        public void DetachGameObject()
        {
            _gameObject.SetActive(false);
            _gameObject = null;
        }
        #endregion
    }
}
