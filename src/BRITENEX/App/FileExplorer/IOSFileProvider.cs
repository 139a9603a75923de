/*
 * On iOS, both the start directory and the single drive entry point at Unity's
 * Application.persistentDataPath, so browsing always begins inside the app's own data folder.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BRITENEX.App.FileExplorer
{
    public class IOSFileProvider : IFileProvider
    {
        public DirectoryInfo GetDefaultStartDirectory()
        {
            return new DirectoryInfo(Application.persistentDataPath);
        }

        public List <FileExplorerManager.DriveContent> GetDrives()
        {
            List <FileExplorerManager.DriveContent> driveContents = new List<FileExplorerManager.DriveContent>()
            {
                GetIOSUserDirectory()
            };

            return driveContents;
        }

        #region private methods
        /// <summary>
        /// A new entry is built on each call. Name is a fixed display label, while FullName carries
        /// the real path that navigation uses.
        /// </summary>
        static FileExplorerManager.DriveContent GetIOSUserDirectory()
        {
            return new FileExplorerManager.DriveContent()
            {
                Name = "Documents", 
                FullName = Application.persistentDataPath,
                Type = FileExplorerManager.DriveContent.DriveType.FOLDER
            };
        }
        #endregion
    }
}
