/*
 * Holds the explorer's navigation state: the current directory and a stack of directories left by
 * going up. Awake picks a file provider for the platform and throws on any other platform. It
 * starts from the folder saved in PlayerPrefs if that folder still exists, or else from the
 * provider's default, and the current folder is saved again on disable and on quit.
 * ChangeDirectory sets the directory and queues a listing on a worker thread. The result,
 * subfolders followed by video files, is handed back to the main thread and broadcast through
 * OnContentChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace BRITENEX.App.FileExplorer {
  public class FileExplorerManager : Singleton<FileExplorerManager> {
    public class ContentEvent : UnityEvent<List<FileSystemInfo>> {}

    /// <summary>
    /// GoToParent pushes the directory it leaves and PopChildDirectory pops it to go back down.
    /// Handlers that jump elsewhere clear the stack first.
    /// </summary>
    public Stack<DirectoryInfo> ChildDirectories = new Stack<DirectoryInfo>();
    
    public ContentEvent OnContentChanged = new ContentEvent();
    
    public DirectoryInfo CurrentDirectory { get; internal set; }

    const string PLAYER_PREF_LAST_FOLDER = "lastfolder";

    private IFileProvider _fileProvider;

    void Awake () {
      base.Awake ();
      switch (Application.platform) {
        case RuntimePlatform.IPhonePlayer:
          _fileProvider = new IOSFileProvider();
          break;
        case RuntimePlatform.Android:
          _fileProvider = new AndroidFileProvider();
          break;
        case RuntimePlatform.WindowsPlayer:
        case RuntimePlatform.WindowsEditor:
          _fileProvider = new WindowsFileProvider();
          break;
        default:
          throw new NotSupportedException("File explorer currently does not support this runtime platform");
      }

      // The provider must already be set here, because GetStartFolder falls back to it.
      CurrentDirectory = GetStartFolder();
      ChildDirectories.Clear();
    }
    void OnDisable () {
      SaveCurrentFolder();
    }
    void OnApplicationQuit () {
      SaveCurrentFolder();
    }
    
    private DirectoryInfo GetStartFolder () {
      if (PlayerPrefs.HasKey (PLAYER_PREF_LAST_FOLDER)) {
        var d = new DirectoryInfo(PlayerPrefs.GetString (PLAYER_PREF_LAST_FOLDER));
        if (d.Exists) { return d; }
        // A saved folder that no longer exists is forgotten, so the next launch does not try it
        // again.
        PlayerPrefs.DeleteKey(PLAYER_PREF_LAST_FOLDER);
      }

      return _fileProvider.GetDefaultStartDirectory();
    }

    private void SaveCurrentFolder () {
      if (CurrentDirectory.Exists) {
        PlayerPrefs.SetString (PLAYER_PREF_LAST_FOLDER, CurrentDirectory.FullName);
      }
    }

    /***** Listing Content *****/
    List<DirectoryInfo> ListDirectories () {
      List<DirectoryInfo> list = new List<System.IO.DirectoryInfo>();

      try {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer) {
          // On Windows, hidden and dot-prefixed folders are dropped. Android lists everything. iOS
          // drops dot-prefixed folders and the ones named Cookies and Unity. Any other platform
          // gets an empty list.
          list.AddRange(CurrentDirectory.GetDirectories().Where(d => ((d.Attributes & FileAttributes.Hidden) == 0) && (!d.Name.StartsWith("."))));
        } else if (Application.platform == RuntimePlatform.Android) {
          list.AddRange(CurrentDirectory.GetDirectories());
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
          list.AddRange(CurrentDirectory.GetDirectories().Where(d => !d.Name.StartsWith(".") && !d.Name.Equals("Cookies") && !d.Name.Equals("Unity")));
        }
      } catch (Exception e) {
        // Any failure yields an empty list. Only access-denied errors are logged; other exceptions
        // pass silently.
        if (e as UnauthorizedAccessException != null) {
          Debug.LogError("[FileExplorerManager] Unauthorized to list folders from this directory...");
        }

        return list;
      }
      
      return list;
    }

    List<FileInfo> ListFiles () {
      List<FileInfo> list = new List<FileInfo>();
      List<FileInfo> videoList = new List<FileInfo>();
      
      try {
        list.AddRange (CurrentDirectory.GetFiles());
      } catch (Exception e) {
        if (e as UnauthorizedAccessException != null) {
          Debug.LogError("[FileExplorerManager] Unauthorized to list files from this directory...");
        }

        return list;
      }

      // Only files with a known video extension are returned, so all other files are hidden from
      // the listing.
      foreach (var file in list) {
        if (IsVideoFile(file)) {
          videoList.Add(file);
        }
      }

      return videoList;
    }
    /************************/

    public class DriveContent {
      /// <summary>
      /// Values count up from 0, with CDROM as 0 and FOLDER as 4.
      /// </summary>
      public enum DriveType {
        CDROM = 0,
        HDD,
        SDCARD,
        USB,
        FOLDER
      }

      public String Name;
      public String FullName;
      public DriveType Type;
    }
    public List<DriveContent> ListSpecialfolders () {
      // Covers a call made before Awake has chosen a provider.
      if (_fileProvider == null) {
        return new List<DriveContent>();
      }

      return _fileProvider.GetDrives();
    }

    public void ListCurrentDirectory () {
      // Reading the disk on a worker thread keeps the frame from stalling. The event is raised
      // from the main-thread queue because its listeners change UI components.
      Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MultiThreaded, () => {
        var items = new List<FileSystemInfo>();

        // Directories are added before files, so listeners receive folders first.
        foreach (var directory in ListDirectories()) {
          items.Add(directory);
        }
        foreach (var file in ListFiles()) {
          items.Add(file);
        }
        
        Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => {
          // trigger event
          if (OnContentChanged != null) {
            OnContentChanged.Invoke(items);
          }
        });
      });
    }
    
    public void ChangeDirectory (DirectoryInfo directory) {
      // A null directory is ignored and the current state is left untouched.
      if (directory == null) return;
      CurrentDirectory = directory;
      ListCurrentDirectory();
    }

    /***** Methods to move between the directories tree *****/
    public void GoToParent () {
      // At a root, Parent is null, so nothing is pushed and nothing changes.
      if (CurrentDirectory.Parent == null) return;
      // The push happens before the change, and any exception from ChangeDirectory is swallowed,
      // leaving the pushed entry in place.
      ChildDirectories.Push(CurrentDirectory);
      try {
        ChangeDirectory(CurrentDirectory.Parent);
      } catch (Exception e) {;}
    }
    public void PopChildDirectory () {
      // Pop throws InvalidOperationException on an empty stack, so callers must only go back down
      // after a GoToParent.
      ChangeDirectory(ChildDirectories.Pop());
    }
    public bool ParentExists () {
      return (CurrentDirectory.Parent != null && CurrentDirectory.Parent.Exists);
    }
    /*******************************************************/

    private static readonly string[] VideoFileExtensions = new[] {
      ".mp4", ".mpg", ".mpeg", ".flv",
      ".mkv", ".avi", ".mov", ".asf",
      ".mp2", ".mpv", ".mpe", ".m2v",
      ".m4v", ".svi", ".3gp", ".3g2", 
      ".f4v", ".f4p", ".webm", ".vob",
      ".wmv", ".yuv", ".rm" , ".rmvb",
      ".amv"
    };

    /// <summary>
    /// The extension is lowercased first, so "Clip.MP4" matches ".mp4". A file without an extension
    /// has an empty Extension and never matches.
    /// </summary>
    private static bool IsVideoFile(FileInfo file) {
      return VideoFileExtensions.Contains(file.Extension.ToLower());
    }
  }
}
