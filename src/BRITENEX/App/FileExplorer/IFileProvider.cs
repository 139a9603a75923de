using System.Collections.Generic;
using System.IO;

namespace BRITENEX.App.FileExplorer
{
    /// <summary>
    /// The platform's start folder and drives for the file explorer.
    /// </summary>
    public interface IFileProvider
    {
        DirectoryInfo GetDefaultStartDirectory();

        List<FileExplorerManager.DriveContent> GetDrives();
    }
}
