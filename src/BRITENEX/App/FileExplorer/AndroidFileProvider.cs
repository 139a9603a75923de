/*
 * Supplies the file explorer's start directory and drive list on Android by checking a fixed set
 * of sdcard mount paths. Both public methods go through GetAndroidSdcardDirectory, so the first
 * path that exists becomes both the start directory and the only drive entry.
 */
using System.Collections.Generic;
using System.IO;

namespace BRITENEX.App.FileExplorer
{
    public class AndroidFileProvider : IFileProvider
    {
        #region public method
        public DirectoryInfo GetDefaultStartDirectory()
        {
            return new DirectoryInfo(GetAndroidSdcardDirectory().FullName);
        }

        public List <FileExplorerManager.DriveContent> GetDrives()
        {
            List <FileExplorerManager.DriveContent> driveContents = new List<FileExplorerManager.DriveContent>
            {
                GetAndroidSdcardDirectory()
            };

            return driveContents;
        }
        #endregion

        #region private methods
        static FileExplorerManager.DriveContent GetAndroidSdcardDirectory()
        {
            // Paths are tried in this order and the first existing one wins; for example, if both
            // /sdcard and /storage/sdcard0 exist, /sdcard is returned. When none exists the method
            // returns null, and callers receive that null.
            string[] sdcardDirectories = new[] {"/mnt/sdcard", "/sdcard", "/storage/sdcard0", "/storage/sdcard1"};
            foreach (var directory in sdcardDirectories)
            {
                if (Directory.Exists(directory))
                {
                    return new FileExplorerManager.DriveContent()
                    {
                        Name = directory,
                        FullName = directory,
                        Type = FileExplorerManager.DriveContent.DriveType.SDCARD
                    };
                }
            }

            return null;
        }
        #endregion
    }
}
