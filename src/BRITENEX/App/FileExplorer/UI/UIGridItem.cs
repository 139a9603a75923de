/*
 * Base for a list entry that borrows a pooled tile from UIGrid: AttachGameObject stores and
 * activates the tile, DetachGameObject deactivates and drops it, and UIGrid calls the hooks right
 * after attaching and right before detaching.
 */
using UnityEngine;

namespace BRITENEX.App.FileExplorer.UI
{
    public abstract class UIGridItem
    {
        private bool _interactable = true;

        public GameObject GameObject { get; private set; }

        public bool Interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        public void AttachGameObject(GameObject gameObject)
        {
            GameObject = gameObject;
            GameObject.SetActive(true);
        }

        public void DetachGameObject()
        {
            GameObject.SetActive(false);
            GameObject = null;
        }

        public abstract void ReloadItem();
        public abstract void OnBeforeDetachPrefab();
        public abstract void OnAfterAttachPrefab();
    }
}
