/*
 * On Windows, every logical drive is listed as an HDD entry, followed by the user's Desktop as a
 * FOLDER entry when that folder exists. The start directory is the first logical drive, so the
 * list keeps the order GetLogicalDrives returns, with Desktop last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BRITENEX.App.FileExplorer
{
    public class WindowsFileProvider : IFileProvider
    {
        #region public methods
        public DirectoryInfo GetDefaultStartDirectory()
        {
            // The first logical drive is used, for example "C:\"; an empty drive array makes this
            // index throw IndexOutOfRangeException.
            return new DirectoryInfo(Environment.GetLogicalDrives()[0]);
        }

        public List<FileExplorerManager.DriveContent> GetDrives()
        {
            List<FileExplorerManager.DriveContent> driveContents = new List<FileExplorerManager.DriveContent>();
            
            string[] drives = Directory.GetLogicalDrives();
            
            foreach (string drive in drives)
            {
                // Name and FullName are both the root string, such as "D:\". Each drive is typed
                // HDD whatever kind of drive it is.
                driveContents.Add(new FileExplorerManager.DriveContent()
                {
                    Name = drive,
                    FullName = drive,
                    Type = FileExplorerManager.DriveContent.DriveType.HDD
                });
            }

            DirectoryInfo desktopDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify));

            // The Desktop entry is added only when that folder exists; GetFolderPath does not check
            // it.
            if (desktopDirectory.Exists)
            {
                Debug.Log("[WindowsFileProvider] Folder Desktop : " + desktopDirectory.Name);
                // Name holds only the last path segment, for example "Desktop", while FullName
                // keeps the full path used for navigation.
                driveContents.Add(new FileExplorerManager.DriveContent()
                {
                    Name = desktopDirectory.Name,
                    FullName = desktopDirectory.FullName,
                    Type = FileExplorerManager.DriveContent.DriveType.FOLDER
                });
            }

            return driveContents;
        }
        #endregion
    }
}
