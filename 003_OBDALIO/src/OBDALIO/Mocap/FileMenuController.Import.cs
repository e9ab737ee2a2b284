/*
 * Imports the chosen paths. Paths are cleaned up, and missing files are reported and dropped. The
 * rest go to the recent files. Each mp3 is loaded by its own coroutine, and all recordings are
 * opened together in one coroutine that hands the streams to ImportData and disposes them
 * afterwards. Text and .gr51 recordings cannot be mixed in one import.
 */
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace OBDALIO.Mocap
{
    public partial class FileMenuController
    {
        private const int MaxRecentFileChars = 60;

        /// <summary>
        /// The arguments the program was started with, without the program itself; the first one
        /// is the file imported at start.
        /// </summary>
        public string[] CommandLineArgs = Environment.GetCommandLineArgs().Skip(1).ToArray();

        /// <summary>
        /// Imports the chosen files: mp3 files are played, the recordings (text, or binary .gr51;
        /// several are played together) are loaded, added to the takes and played. Each file goes
        /// to the top of the recent files.
        /// </summary>
        public void Import(string[] paths)
        {
            // The dialog gives no path when it is cancelled.
            paths = (paths ?? new string[0]).Where(p => !string.IsNullOrWhiteSpace(p)).Select(Path.GetFullPath).ToArray();
            if (paths.Length == 0)
            {
                this.Log("Import cancelled.");
                return;
            }

            var missing = paths.Where(p => !File.Exists(p)).ToArray();
            // Every missing file is reported in one box and the others still import; for example,
            // with 3 paths and 1 missing, 2 go on.
            if (missing.Length > 0)
            {
                MessageBox.ShowError("Import Failed", "File not found:\n" + string.Join("\n", missing));
                paths = paths.Except(missing).ToArray();
                if (paths.Length == 0)
                {
                    return;
                }
            }

            _prevDir = Path.GetDirectoryName(paths[0]);
            // Each addition goes to the top, so adding the files in reverse leaves paths[0] first
            // in the recent list.
            foreach (var path in paths.Reverse())
            {
                RecentFilesManager.AddRecentFile(path);
            }
            RefreshImportRecentFilesButtonEnabled();

            foreach (var path in paths.Where(IsAudio))
            {
                StartCoroutine(LoadMp3(path));
            }

            var recordings = paths.Where(p => !IsAudio(p)).ToArray();
            var binaryCount = recordings.Count(IsGrpcBinary);
            // With 2 recordings and one of them .gr51, binaryCount is 1 and the length is 2, so
            // the recordings stop here; mp3 coroutines already started keep running.
            if (binaryCount > 0 && binaryCount < recordings.Length)
            {
                MessageBox.ShowError("Import Failed", "Binary (.gr51) and text recordings cannot be played together.");
                return;
            }
            if (recordings.Length > 0)
            {
                // Here the recordings are either all .gr51 or none is, so binaryCount > 0 gives
                // the format for all of them.
                StartCoroutine(ImportFiles(recordings, binaryCount > 0));
            }
        }

        private IEnumerator ImportFiles(string[] paths, bool isGrpcBinary)
        {
            var files = new FileStream[paths.Length];
            try
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    files[i] = File.OpenRead(paths[i]);
                }
            }
            catch (Exception e)
            {
                MessageBox.ShowError("Import Failed", $"Could not open the recording.\nError: {e.Message}");
                // If any open fails, the streams opened before it are closed and nothing is
                // imported.
                files = files.Where(f => f != null).ToArray();
                foreach (var file in files)
                {
                    file.Dispose();
                }
                files = null;
            }
            if (files == null)
            {
                yield break;
            }

            try
            {
                // The streams stay open while ImportData runs and are closed once it ends or
                // throws.
                yield return ImportData(files, isGrpcBinary);
            }
            finally
            {
                foreach (var file in files)
                {
                    file.Dispose();
                }
            }
        }

        private static bool IsAudio(string path)
        {
            // The extension is compared case-insensitively, so .MP3 also counts as audio.
            return string.Equals(Path.GetExtension(path), ".mp3", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsGrpcBinary(string path)
        {
            return string.Equals(Path.GetExtension(path), ".gr51", StringComparison.OrdinalIgnoreCase);
        }
    }
}
