/*
 * Keeps the list of favorite folders. Awake reads favorite.dat from the persistent data path, one
 * path per line, into the grid and skips blank lines and folders that no longer exist; Start then
 * rebuilds the grid. AddFavorite toggles a folder in or out and rewrites the file at once, and the
 * file is written again on quit. Clicking a row raises a static event, which this manager handles
 * by navigating the shared FileExplorerManager. Each content change from that manager re-marks the
 * row that matches the current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BRITENEX.App.FileExplorer.UI;
using BRITENEX.Utils;
using UnityEngine;

namespace BRITENEX.App.FileExplorer {
  public class FileExplorerFavoritesManager : MonoBehaviour {
    [SerializeField]
    private UIGrid _favoriteList;

    private const string SAVE_FAVORITE_PATH = "/favorite.dat";

    /// <summary>
    /// Shared by ReadFavorites and WriteFavorites, and each of them opens and closes it within the
    /// call.
    /// </summary>
    private FileStream _file;

    private static bool _itemWasClicked = false;
    
    /// <summary>
    /// A grid entry holding one favorite directory. Its view component is bound when the grid
    /// attaches a prefab and unbound before the grid detaches it.
    /// </summary>
    internal class FavoriteItem : UIGridItem {
      
      public delegate void FavoriteItemEvent (FavoriteItem item);
      /// <summary>
      /// Static, so one subscription in the manager covers the clicks of every row.
      /// </summary>
      public static event FavoriteItemEvent OnFavoriteItemSelected;

      public DirectoryInfo DirectoryInfo;
      public FavoriteItemFormatter Formatter;

      public override void ReloadItem () { }
      public override void OnBeforeDetachPrefab () {
        // Mirrors the AddListener below, so a detached prefab no longer reports clicks for this
        // item.
        Formatter.Button.onClick.RemoveListener(OnItemCkicked);
      }
      
      public override void OnAfterAttachPrefab () {
        Formatter = GameObject.GetComponent<FavoriteItemFormatter>();
        if (!Formatter) {
          return;
        }

        // Highlights the row when it is the current directory, comparing full path strings
        // exactly.
        Formatter.IsOn = DirectoryInfo.FullName == Singleton<FileExplorerManager>.Instance.CurrentDirectory.FullName;
        Formatter.PopulateData(DirectoryInfo);
        Formatter.Button.onClick.AddListener(OnItemCkicked);
      }

      private void OnItemCkicked () {
        if (OnFavoriteItemSelected != null) {
          OnFavoriteItemSelected(this);
        }
      }
    }

    private void Awake () {
      ReadFavorites();
    }

    private void Start () {
      _favoriteList.Rebuild();
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means a disabled manager neither navigates
    /// nor updates highlights, and the static event drops its reference to it.
    /// </summary>
    private void OnEnable () {
      Singleton<FileExplorerManager>.Instance.OnContentChanged.AddListener(OnContentChanged);
      FavoriteItem.OnFavoriteItemSelected += OnFavoriteItemSelected;
    }
    private void OnDisable () {
      Singleton<FileExplorerManager>.Instance.OnContentChanged.RemoveListener(OnContentChanged);
      FavoriteItem.OnFavoriteItemSelected -= OnFavoriteItemSelected;
    }
    private void OnApplicationQuit () {
      WriteFavorites();
    }
    
    private void ReadFavorites () {
      try {
        // If the file cannot be opened, for example before anything has been saved, the method
        // returns and the list stays empty.
        _file = File.Open(Application.persistentDataPath + SAVE_FAVORITE_PATH, FileMode.Open);
      } catch (Exception e) {
        return;
      }
      
      if (_file != null && _file.CanRead) {
        List<String> pathList = null;
        
        try {
          pathList = new List<String>();
          var reader = new StreamReader(_file);
          string line;
          while ((line = reader.ReadLine()) != null) {
            if (line.Length > 0) {
              pathList.Add(line);
            }
          }
          Debug.LogFormat("[FileExplorerFavoritesManager] PathList length : {0}", pathList.Count);
        } catch (Exception e) {
          // A read error drops every path gathered so far, so the grid gets no favorites rather
          // than a partial list.
          pathList = null;
        }
        
        if (pathList != null) {
          foreach (var path in pathList) {
            // Missing folders are skipped here, and because saving writes only the grid contents,
            // they vanish from the file on the next write.
            if (!Directory.Exists(path)) {
              continue;
            }
            
            Debug.LogFormat("[FileExplorerFavoritesManager] History path found : {0}", path);
            var info = new DirectoryInfo(path);
            _favoriteList.Items.Add(new FavoriteItem() {DirectoryInfo = info});
          }
        }
      }
      
      _file.Close();
    }
    private void WriteFavorites () {
      // FileMode.Create truncates, so the file ends up holding exactly the grid's current
      // favorites, in grid order.
      _file = File.Open(Application.persistentDataPath + SAVE_FAVORITE_PATH, FileMode.Create);

      if (_file != null && _file.CanWrite) {
        var pathList = new List<String>();

        foreach (var item in _favoriteList.Items) {
          if (item != null && item is FavoriteItem) {
            var favorite = item as FavoriteItem;
            pathList.Add(favorite.DirectoryInfo.FullName);
          }
        }

        var writer = new StreamWriter(_file);
        foreach (var path in pathList) {
          writer.WriteLine(path);
        }
        writer.Flush();
      }
      
      _file.Close();
    }

    private void OnFavoriteItemSelected (FavoriteItem item) {
      // Jumping to a favorite starts a new path, so the back stack used by PopChildDirectory is
      // emptied first.
      Singleton<FileExplorerManager>.Instance.ChildDirectories.Clear();
      Singleton<FileExplorerManager>.Instance.ChangeDirectory(item.DirectoryInfo);
    }
    private void OnContentChanged (List<FileSystemInfo> content) {
      foreach (var i in _favoriteList.Items) {
        var item = i as FavoriteItem;

        if (item == null || item.Formatter == null) {
          continue;
        }

        item.Formatter.IsOn = (item.DirectoryInfo.FullName == Singleton<FileExplorerManager>.Instance.CurrentDirectory.FullName);
      }
    }

    /// <summary>
    /// Toggles a favorite. It returns true when the folder was added and false when an entry with
    /// the same full path was removed. The match is an exact string comparison, so paths that
    /// differ only in letter case count as different folders.
    /// </summary>
    public bool AddFavorite (DirectoryInfo directory) {
      FavoriteItem foundItem = null;

      foreach (var i in _favoriteList.Items) {
        var item = i as FavoriteItem;
        if (item != null && item.DirectoryInfo.FullName == directory.FullName) {
          foundItem = item;
          break;
        }
      }

      if (foundItem != null) {
        // favorite was found ! remove it
        _favoriteList.RemoveItemSafely(foundItem);
        WriteFavorites();
        return false;
      }

      _favoriteList.AddItemSafely(new FavoriteItem() {DirectoryInfo = directory});
      WriteFavorites();
      return true;
    }

    /// <summary>
    /// Uses the same exact full-path comparison as AddFavorite, so the two agree on what counts as
    /// a favorite.
    /// </summary>
    public bool IsFavorites (DirectoryInfo directoryInfo) {
      foreach (var i in _favoriteList.Items) {
        var item = i as FavoriteItem;
        if (item != null && item.DirectoryInfo.FullName == directoryInfo.FullName) {
          return true;
        }
      }
      return false;
    }
  }
}
