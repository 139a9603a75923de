/*
 * Fills a grid with the drives and special folders that FileExplorerManager reports, once in
 * Awake, and rebuilds the grid in Start. Clicking an entry clears the back stack and navigates to
 * that folder. After each listing, every entry whose path appears within the current directory's
 * path is highlighted.
 */
using System.Collections.Generic;
using System.IO;
using BRITENEX.App.FileExplorer.UI;
using BRITENEX.Utils;
using UnityEngine;

namespace BRITENEX.App.FileExplorer {
  public class FileExplorerSpecialFoldersManager : MonoBehaviour {
    [SerializeField]
    private UIGrid _drivesList;

    [System.Serializable]
    private class SpecialFolderItem : UIGridItem {

      public delegate void DriveItemEvent(SpecialFolderItem item);
      public static event DriveItemEvent OnItemSelected;
      
      public FileExplorerManager.DriveContent ContentInfo;
      public SpecialFoldersFormatter Formatter;
      
      public override void ReloadItem () { }
      public override void OnBeforeDetachPrefab () {
        // Mirrors the AddListener in OnAfterAttachPrefab, so a detached prefab stops reporting
        // clicks for this item.
        Formatter.Button.onClick.RemoveListener(OnItemClicked);
      }
      
      public override void OnAfterAttachPrefab () {
        Formatter = GameObject.GetComponent<SpecialFoldersFormatter>();
        if (!Formatter) {
          return;
        }

        // An entry without ContentInfo keeps the prefab's default label but still receives clicks.
        if (ContentInfo != null) {
          Formatter.PopulateDriveContentData(ContentInfo);
        }
        Formatter.Button.onClick.AddListener(OnItemClicked);
      }
      
      private void OnItemClicked () {
        if (OnItemSelected != null) {
          OnItemSelected(this);
        }
      }
    }

    private void Awake () {
      var driveList = Singleton<FileExplorerManager>.Instance.ListSpecialfolders();
      foreach (var drive in driveList) {
        // Entries are only collected here; they appear on screen after Rebuild runs in Start.
        _drivesList.Items.Add(new SpecialFolderItem() {ContentInfo = drive});
      }
    }

    private void Start () {
      _drivesList.Rebuild();
    }

    private void OnEnable () {
      SpecialFolderItem.OnItemSelected += OnDriveItemSelected;
      Singleton<FileExplorerManager>.Instance.OnContentChanged.AddListener(OnContentChanged);
    }

    private void OnDisable () {
      SpecialFolderItem.OnItemSelected -= OnDriveItemSelected;
      Singleton<FileExplorerManager>.Instance.OnContentChanged.RemoveListener(OnContentChanged);
    }

    private void OnDriveItemSelected (SpecialFolderItem item) {
      // Selecting a drive starts a new path, so the back stack is emptied first.
      Singleton<FileExplorerManager>.Instance.ChildDirectories.Clear();
      Singleton<FileExplorerManager>.Instance.ChangeDirectory(new DirectoryInfo(item.ContentInfo.FullName));
    }
    private void OnContentChanged (List<FileSystemInfo> content) {
      foreach (var i in _drivesList.Items) {
        var item = i as SpecialFolderItem;
        if (item != null && item.Formatter) {
          // This is a substring test, so a drive entry stays lit anywhere below it. For example,
          // "C:\" stays highlighted while "C:\Videos\Clips" is open.
          item.Formatter.IsOn = Singleton<FileExplorerManager>.Instance.CurrentDirectory.FullName.Contains(item.ContentInfo.FullName);
        }
      }
    }

    public void Clear () {
      _drivesList.Clear();
    }
  }
}
