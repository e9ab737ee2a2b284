using OBDALIO.GRPC.CVS;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Exporters;
using OBDALIO.Unity.SDK.Playback;
using OBDALIO.Unity.SDK.Recorder;
using JetBrains.Annotations;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TB.ComponentModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace OBDALIO.Mocap
{
    public partial class FileMenuController : MonoBehaviour
    {
        private string _prevDir;
        private RectTransform _fileMenuPanel;

        public Button ImportButton;
        public Button ImportRecentButton;
        public RectTransform ImportRecentSubMenuPanel;
        public RectTransform ImportRecentSubMenuContainer;
        public Button ClearRecentFilesButton;
        public Button ExportButton;
        public Button ExitButton;
        public PlaybackController.KeyframeSource[] Sources;
        public PlaybackManager PlaybackManager;
        public PlaybackController PlaybackController;
        public RecordingController RecordingController;

        private void RefreshImportRecentFilesButtonEnabled()
        {
            ImportRecentButton.interactable = RecentFilesManager.GetRecentFiles().Any();
            var imeb = ImportRecentButton.GetComponent<EventTrigger>();
            if (imeb)
                imeb.enabled = ImportRecentButton.interactable;
        }

        private void ImportCommandLineArg()
        {
            var args = CommandLineArgs;
            if (args.Length > 0)
            {
                var arg = args[0];

                this.Import(new[] { arg });
            }
        }

        void Start()
        {
            if (!this.AreAllFieldsAssigned())
                return;

#if !UNITY_IOS
            ImportButton.onClick.AddListener(() => this.Import());
            ImportRecentButton.EnsureComponent<EventTrigger>().AddTriggerEntry(EventTriggerType.PointerEnter, (e) => OnImportRecentFilesSubMenuOpen());
            RefreshImportRecentFilesButtonEnabled();
#endif
            ExportButton.onClick.AddListener(() => this.Export());
            ExitButton.onClick.AddListener(() => this.Exit());
            _fileMenuPanel = ImportButton.transform.parent as RectTransform;

            ClearRecentFilesButton.onClick.AddListener(ClearRecentFiles);

            ImportCommandLineArg();
        }

        private void ClearRecentFiles()
        {
            RecentFilesManager.ClearRecentFiles();
            RefreshImportRecentFilesButtonEnabled();
        }

        private void OnImportRecentFilesSubMenuOpen()
        {
            var recentFiles = RecentFilesManager.GetRecentFiles();
            var childButtons = ImportRecentSubMenuContainer.GetChildren().Select(c => c.GetComponent<Button>()).ToArray();
            float prefTextWidth = 0;
            for (int i = 0; i < recentFiles.Count; i++)
            {
                var btn = i < childButtons.Length ? childButtons[i] : Instantiate(childButtons[0], ImportRecentSubMenuContainer);
                var file = recentFiles[i];
                var text = btn.GetComponentInChildren<Text>();
                string fileName = new FileInfo(file).ShortenFilePath(MaxRecentFileChars);
                text.text = string.Format("{0}. {1}", i + 1, fileName);
                btn.gameObject.SetActive(true);
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() =>
                {
                    _fileMenuPanel.gameObject.SetActive(false);
                    Import(new[] { file });
                });
                prefTextWidth = Mathf.Max(prefTextWidth, text.GetPreferredWidth());
            }
            for (int i = recentFiles.Count; i < childButtons.Length; i++)
            {
                childButtons[i].gameObject.SetActive(false); //hide & reuse unnecessary items
            }
            prefTextWidth += 10; //margin
            ImportRecentSubMenuPanel.sizeDelta = new Vector2(prefTextWidth, ImportRecentSubMenuPanel.sizeDelta.y);
            ImportRecentSubMenuPanel.anchoredPosition = new Vector2(prefTextWidth, ImportRecentSubMenuPanel.anchoredPosition.y);
        }

        IEnumerator LoadMp3(string path)
        {
            using (var www = UnityWebRequestMultimedia.GetAudioClip("file://" + path, AudioType.MPEG))
            {
                yield return www.SendWebRequest();
                var audioSource = GetComponent<AudioSource>();
                var clip = DownloadHandlerAudioClip.GetContent(www);
                audioSource.clip = clip;
                audioSource.Play();
            }
        }
        private void UpdateFrame(FrameMessage frame)
        {
            foreach (var skeletonFrame in frame.SkeletonFrame)
            {
                Singleton<SkeletonConsumer>.Instance.OnSkeleton(new Skeleton(skeletonFrame));
            }
            foreach (var objDetectFrame in frame.ObjectDetectionFrame)
            {
                Singleton<ObjectDetectionConsumer>.Instance.OnObjectDetected(objDetectFrame);
            }

            Singleton<SkeletonConsumer>.Instance.SolveAll();
        }

        private IEnumerator Solve(OBDALIO.Unity.SDK.Recorder.Animation animation, Action<string, float> onProgress = null)
        {
            if (!Singleton<SkeletonConsumer>.Instance)
            {
                this.LogError("Could not solve, SkeletonConsumer is null.");
                yield break;
            }

            if (!Singleton<ObjectDetectionConsumer>.Instance)
            {
                this.LogError("Could not solve, ObjectDetectionConsumer is null.");
                yield break;
            }

            Singleton<SkeletonConsumer>.Instance.ResetCharacters();
            Singleton<ObjectDetectionConsumer>.Instance.ResetModels();
            bool destroyInactivePersons = Singleton<SkeletonConsumer>.Instance.DestroyInactivePersons;
            Singleton<SkeletonConsumer>.Instance.DestroyInactivePersons = false;
            var stopwatch = Stopwatch.StartNew();
            var firstFrame = animation.Frames.FirstOrDefault();
            this.UpdateFrame(firstFrame);

            yield return null;
            for (int i = 0; i < animation.Frames.Count; i++)
            {
                var frame = animation.Frames[i];
                var deltaTime = (float)(frame.CaptureTime - firstFrame.CaptureTime);

                this.UpdateFrame(frame);

                Singleton<RecorderManager>.Instance.RecordFrame(animation, deltaTime);

                if (stopwatch.Elapsed.TotalSeconds > 0.0833)
                {
                    onProgress?.Invoke("Solving frame " + i, (i + 1f) / animation.Frames.Count);
                    yield return null;
                    stopwatch.Restart();
                }
            }

            AssimpExporter assimpExporter = new AssimpExporter(animation, 120);
            Task syncpointExportTask = Task.Run(async () =>
            {
                await assimpExporter.ProcessAsync(onProgress: (string message, float progress) =>
                {
                    onProgress?.Invoke(message, progress);
                });
            });
            while (!syncpointExportTask.IsCompleted)
            {
                yield return null;
            }
            if (syncpointExportTask.IsFaulted)
            {
                MessageBox.ShowError("Post-Processing Recording Failed!", $"Failed in post-process.\nError: {syncpointExportTask.Exception.Message}");
            }
            onProgress?.Invoke("\nPostprocessing Completed!", 1);
            Singleton<SkeletonConsumer>.Instance.DestroyInactivePersons = destroyInactivePersons;
            yield break;
        }

        public IEnumerator ImportData(FileStream[] files, bool isGrpcBinary = false)
        {
            var dialog = ProgressDialog.Show("Import 3D Recording...", "Parsing keyframes.");
            var cts = new CancellationTokenSource();
            void onCancel(object s, EventArgs e)
            {
                cts.Cancel();
            }
            dialog.OnCancelClicked += onCancel;
            var stopwatch = Stopwatch.StartNew();
            Action<string, float> onProgress = (string message, float progress) =>
            {
                var eta = new TimeSpan((long)(stopwatch.Elapsed.Ticks * ((1 - progress) / progress)));
                string etaStr = eta.ToString("mm\\:ss\\.fff");
                ProgressDialog.OnProgress((message ?? "Parsing Keyframes") + ". ETA in " + etaStr, progress);
            };
            yield return PlaybackManager.Load(files, cts, onProgress, Sources, isGrpcBinary);
            if (cts.IsCancellationRequested)
            {
                dialog.OnCancelClicked -= onCancel;
                ProgressDialog.Hide(); yield break;
            }
            var animation = Singleton<RecorderManager>.Instance.AddFileRecording(PlaybackManager.FileName, PlaybackManager._messasges);

            dialog.OnCancelClicked -= onCancel;
            ProgressDialog.Hide();
            PlaybackController.Stop();
            PlaybackController.Play(animation);
        }

        public void Import()
        {
            this.Log("Importing playback file...");
            string title = "Import 3D Recording...";
            ExtensionFilter[] extensions = new ExtensionFilter[]
            {
                new ExtensionFilter("All Files", "*"),
                new ExtensionFilter("Text Files", "txt"),
                new ExtensionFilter("AR 51 Recordings", "obdalio"),
                new ExtensionFilter("AR 51 Binary Recordings", "gr51"),
                new ExtensionFilter("Audio Files", "mp3")
            };
            StandaloneFileBrowser.OpenFilePanelAsync(title, _prevDir, extensions, true, Import);
        }

        public void Export()
        {
            RecordingController.Export(PlaybackManager.CurrentAnimation);
        }

        public void Exit()
        {
            Application.Quit(0);
        }
    }
}
