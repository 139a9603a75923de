/*
 * A UI row for one drive or special folder. PopulateDriveContentData sets the row's label and
 * picks an icon from the entry's DriveType. The single background Image serves both as the hover
 * highlight and as the selected state. Pointer enter always shows it, while pointer exit hides it
 * only when IsOn is false, so a selected row stays highlighted.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.FileExplorer
{
    public class SpecialFoldersFormatter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        #region public properties
        public Button Button;
        /// <summary>
        /// The setter drives the background directly, so selecting or deselecting a row takes
        /// effect immediately without waiting for pointer events.
        /// </summary>
        public bool IsOn
        {
            get => _isOn;

            set
            {
                _isOn = value;
                _background.enabled = _isOn;
            }
        }
        #endregion

        #region public methods
        public void PopulateDriveContentData(FileExplorerManager.DriveContent driveContent)
        {
            _pathText.text = driveContent.Name;
            // The directory sprite is set first as a baseline. Every listed DriveType then
            // replaces it. An unlisted enum value throws ArgumentOutOfRangeException, and by then
            // the label and directory icon have already been applied.
            _icon.sprite = _directorySprite;
            switch (driveContent.Type)
            {
                case FileExplorerManager.DriveContent.DriveType.CDROM:
                    _icon.sprite = _cdRomSprite;
                    break;
                case FileExplorerManager.DriveContent.DriveType.HDD:
                    _icon.sprite = _hddSprite;
                    break;
                case FileExplorerManager.DriveContent.DriveType.USB:
                    _icon.sprite = _usbFlashSprite;
                    break;
                case FileExplorerManager.DriveContent.DriveType.SDCARD:
                    _icon.sprite = _sdcardSprite;
                    break;
                case FileExplorerManager.DriveContent.DriveType.FOLDER:
                    _icon.sprite = _directorySprite;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void PopulateDriveData(DriveInfo driveInfo)
        {
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            _background.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if(!IsOn)
                _background.enabled = false;
        }
        #endregion

        #region private fields
        [SerializeField] Image _background;
        [SerializeField] Text  _pathText;

        [SerializeField] Image  _icon;
        [SerializeField] Sprite _hddSprite;
        [SerializeField] Sprite _directorySprite;
        [SerializeField] Sprite _sdcardSprite;
        [SerializeField] Sprite _usbFlashSprite;
        [SerializeField] Sprite _cdRomSprite;

        /// <summary>
        /// This is the backing field for IsOn and is serialized, so it can be set in the Inspector.
        /// Assigning it there does not run the IsOn setter, so the background is not touched.
        /// </summary>
        [SerializeField] private bool _isOn;
        #endregion
    }
}
