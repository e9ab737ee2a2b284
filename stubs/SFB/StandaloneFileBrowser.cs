// Stand-in for SFB (standalone file dialogs): the dialog is a device of the host, so its answer comes from NextAnswer; only the members the project calls.
using System;
using System.Linq;

namespace SFB
{
    public partial struct ExtensionFilter
    {
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Extensions = filterExtensions;
        }
    }

    public static partial class StandaloneFileBrowser
    {
        // Host side, not the library's API: the paths the user picks in the next dialog (null or empty
        // for Cancel). Each dialog takes the answer and leaves none, so a later dialog is cancelled.
        public static string[] NextAnswer { get; set; }

        static string[] TakeAnswer(bool multiselect)
        {
            var answer = NextAnswer?.Where(p => !string.IsNullOrEmpty(p)).ToArray() ?? new string[0];
            NextAnswer = null;
            return multiselect ? answer : answer.Take(1).ToArray();
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return TakeAnswer(multiselect);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return TakeAnswer(false).FirstOrDefault() ?? "";
        }

        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb)
        {
            cb.Invoke(OpenFilePanel(title, directory, extension, multiselect));
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            cb.Invoke(TakeAnswer(multiselect));
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            cb.Invoke(TakeAnswer(multiselect));
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb)
        {
            cb.Invoke(SaveFilePanel(title, directory, defaultName, extension));
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            cb.Invoke(TakeAnswer(false).FirstOrDefault() ?? "");
        }
    }
}
