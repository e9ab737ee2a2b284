/*
 * Native dialogs for opening files, choosing folders and saving a file. Each dialog comes in a
 * blocking form that returns the chosen paths and an async form that passes them to a callback
 * instead.
 */
using System;

namespace SFB
{
    public interface IStandaloneFileBrowser
    {
        int FilterIndex { get; }

        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);
        string[] OpenFolderPanel(string title, string directory, bool multiselect);
        /// <summary>
        /// Saving returns a single path string, while the open panels return arrays so that
        /// multiselect can yield several paths.
        /// </summary>
        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);

        void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb);
        void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb);
        void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb);
    }
}
