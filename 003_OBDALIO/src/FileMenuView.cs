using UnityEngine;
using UnityEngine.UI;
using SFB;
using System.Linq;
using System.IO;
using System;

/// <summary>
///  FileMenuView
///  Handling for Import/Export/Exit menu items
/// </summary>
public class FileMenuView : MonoBehaviour
{
    /// <summary>
    /// The callback receives every picked file's bytes in selection order; a failing read throws
    /// inside the panel callback and the callback is not called.
    /// </summary>
    public void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<byte[][]> callback)
    {
        Action<string[]> onComplete = (urls) =>
        {
            var bytes = urls.Select(url => File.ReadAllBytes(url)).ToArray();

            callback?.Invoke(bytes);
        };
        StandaloneFileBrowser.OpenFilePanelAsync(title, directory, extension, multiselect, onComplete);
    }

    /// <summary>
    /// An empty or null path means the dialog was cancelled; nothing is written but the callback
    /// still runs with that path.
    /// </summary>
    public void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, byte[] bytes, Action<string> callback)
    {
        Action<string> onComplete = (url) =>
        {
            if (!string.IsNullOrEmpty(url))
            {
                File.WriteAllBytes(url, bytes);
            }

            callback?.Invoke(url);
        };
        StandaloneFileBrowser.SaveFilePanelAsync(title, directory, defaultName, extension, onComplete);
    }

    /// <summary>
    /// Open a file panel prompt to import geometry
    /// </summary>
    public void ImportFile()
    {
        // one call for importing geometry

        Action<byte[][]> callback = (byte[][] bytes) =>
        {

        };

        OpenFilePanelAsync("Import...", "", "fbx", false, callback);
    }

    /// <summary>
    /// Open a file panel prompt to export assets
    /// </summary>
    public void ExpostFile()
    {
        // Writes ten zero bytes to the chosen path and passes no callback.
        SaveFilePanelAsync("Export...", "", "Untitled", "fbx", new byte[10], null);
    }

    /// <summary>
    /// Close the application
    /// </summary>
    public void Exit()
    {
        Application.Quit();
    }
}
