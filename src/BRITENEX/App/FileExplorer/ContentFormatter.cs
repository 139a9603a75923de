/*
 * Fills one row of a file browser from a FileSystemInfo: its name, its UTC creation date, a folder
 * or file icon and, for folders only, a favourite marker looked up through a
 * FileExplorerFavoritesManager found in the scene. Pointer enter and exit show and hide a
 * highlight background. Titles longer than _maximumLength are shortened to that length plus an
 * ellipsis, both after populating and whenever the inspector validates.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace BRITENEX.App.FileExplorer
{
    public class ContentFormatter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public enum ContentType
        {
            FOLDER,
            FILE
        }
        public Button Button;

        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Sprite _fileSprite;
        [SerializeField] private Sprite _folderSprite;

        [SerializeField]
        private Text _title;

        [SerializeField]
        private Text _creationTime;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private GameObject _favoritesGo;

        public Boolean IsFavoris;
        private FileSystemInfo _contentInfo;

        [SerializeField] private int _maximumLength = 30;

        public void OnValidate()
        {
            Validate();
        }

        public void PopulateData(FileSystemInfo contentInfo)
        {
            // Highlight and favourite marker are reset first, so populating a row again does not
            // keep the state of its previous content.
            _backgroundImage.gameObject.SetActive(false);

            _favoritesGo.SetActive(false);

            _title.text = contentInfo.Name;
            _creationTime.text = (contentInfo.CreationTimeUtc).ToShortDateString();
            if (contentInfo is DirectoryInfo)
            {
                _icon.sprite = _folderSprite;

                // FindObjectOfType searches the scene once for each folder row; if no manager is
                // present, the marker stays hidden.
                var favoritesManager = FindObjectOfType<FileExplorerFavoritesManager>();
                if(favoritesManager != null)
                    _favoritesGo.SetActive(favoritesManager.IsFavorites((DirectoryInfo)contentInfo));
            }
            else if (contentInfo is FileInfo)
            {
                _icon.sprite = _fileSprite;
            }

            Validate();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _backgroundImage.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _backgroundImage.gameObject.SetActive(false);
        }

        private void Validate()
        {
            // Example: with the default of 30, a 45-character name becomes its first 30 characters
            // plus "...", 33 in all. Running this again on that result gives the same 33
            // characters, so repeated OnValidate calls are harmless.
            if (_title != null && _title.text.Length > _maximumLength)
                _title.text = _title.text.Substring(0, _maximumLength) + "...";
        }
    }
}
