using OBDALIO.Unity.SDK;
using System;
using System.Diagnostics;
using System.IO;

namespace OBDALIO.MocapStudio
{
    public static class FileBrowserUtility
    {
        /// <summary>
        /// Opens a folder in the system's file browser; for a file, opens the folder that holds it.
        /// </summary>
        public static void OpenFolderOrFile(string path)
        {
            var folder = Directory.Exists(path) ? path : Path.GetDirectoryName(Path.GetFullPath(path));
            try
            {
                Process.Start(new ProcessStartInfo { FileName = folder, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                typeof(FileBrowserUtility).LogError($"Cannot open folder {folder}: {ex.Message}");
            }
        }
    }
}
