/*
 * Drives recording sessions from a button, Ctrl+R and Escape, and lists each recorded animation in
 * a panel with playback, delete and export controls. A start builds a default name, may wait
 * RecordingDelay, then starts the recorder, the server's skeleton recording and any chosen video
 * capture; StopRecording stops them and post-processes the take with an AssimpExporter on a worker
 * task that a coroutine polls. RecorderManager events keep the panel and indicator in step. Export
 * writes on a worker task, first replaying stored frames to build curves when an animation has
 * none.
 */
using OBDALIO.GRPC.CVS;
using OBDALIO.MocapStudio;
using OBDALIO.MocapUI.Views;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Clients;
using OBDALIO.Unity.SDK.Exporters;
using OBDALIO.Unity.SDK.Playback;
using OBDALIO.Unity.SDK.Recorder;
using Assimp;
using Google.Protobuf;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static OBDALIO.MocapStudio.FileBrowserUtility;
using static OBDALIO.MocapStudio.MessageBox;
using Debug = UnityEngine.Debug;

namespace OBDALIO.Mocap
{
    /// <summary>
    /// Controls the recording sessions of skeleton data and videos,
    /// as well as the playback, deletion and export of the recorded animations.
    /// </summary>
    public partial class RecordingController : MonoBehaviour
    {
        /// <summary>
        /// Number appended to _lastManualRecordingName in default session names; it is
        /// pre-incremented and padded to three digits, so the first default is "Take001". It resets
        /// to zero when the user types a new base name.
        /// </summary>
        private int _lastManualRecordingCount = 0;
        /// <summary>
        /// Added to the record button in Start; its IsOn mirrors IsRecording in UpdateUI.
        /// </summary>
        private ServiceIndicator _recordingButtonIndicator;

        public Button ToggleRecordingButton;
        public ServiceIndicator RecordVideoToggle;
        public ServiceIndicator RecordMobileVideoToggle;
        public RectTransform RecordingIndicator;
        public RectTransform AnimationPanel;
        public AnimationView AnimtionViewPrefab;
        public Button ClearAllButton;
        /// <summary>
        /// Seconds to wait after a start request before recording begins; zero or less starts at
        /// once without showing RecordingDelayViz.
        /// </summary>
        public float RecordingDelay = 0;
        public GameObject RecordingDelayViz;

        public string CvsVideoPath = ".";
        /// <summary>
        /// Frame rate passed to AssimpExporter and to every file exporter, so post-processing and
        /// export sample at the same rate.
        /// </summary>
        public int InterpolationFrameRate = 120;

        public CameraVisulizationContorller CameraVisController;
        public MobileVideoRecorderController MobileVideoRecorderController;
        /// <summary>
        /// Base of the default session name; replaced by whatever the user types, with trailing
        /// digits and underscores removed.
        /// </summary>
        private string _lastManualRecordingName = "Take";
        /// <summary>
        /// One view per animation in RecorderManager.Animations; RefreshAnimationPanel keeps the
        /// keys matched to that list, and the other methods look views up here.
        /// </summary>
        private Dictionary<OBDALIO.Unity.SDK.Recorder.Animation, AnimationView> _viewByAnimation = new Dictionary<OBDALIO.Unity.SDK.Recorder.Animation, AnimationView>();

        /// <summary>
        /// Reads the shared recorder, so it also reflects starts and stops that did not come from
        /// this component's button.
        /// </summary>
        public bool IsRecording => RecorderManager.Instance.IsRecording;


        void Start()
        {
            // Stops setup if any listed reference is unassigned, so no events are hooked and the
            // button does nothing.
            if (!this.AreFieldsAssigned(nameof(ToggleRecordingButton), nameof(RecordVideoToggle), nameof(RecordMobileVideoToggle), nameof(RecordingIndicator), nameof(AnimationPanel), nameof(ClearAllButton)))
                return;

            // Removes whatever the panel already holds before views are built, since the
            // dictionary starts empty and would not know about those children.
            AnimationPanel.DestroyChildren();
            RefreshAnimationPanel();

            // The indicator and name refresh follow the recorder's state rather than the button,
            // so starts and stops from keys, playback end or disconnect update the UI too.
            RecorderManager.Instance.IsRecordingChanged += (s, e) =>
            {
                UpdateUI();
            };

            RecorderManager.Instance.AnimationListChanged += (s, e) =>
            {
                RefreshAnimationPanel();
            };

            _recordingButtonIndicator = ToggleRecordingButton.EnsureComponent<ServiceIndicator>();
            ToggleRecordingButton.onClick.AddListener(ToggleRecording);
            ClearAllButton.onClick.AddListener(ClearAnimations);
        }

        private IEnumerator OngoingRecordingUI()
        {
            // Runs one frame after recording starts, once the current animation has its view.
            if (!_viewByAnimation.TryGetValue(RecorderManager.Instance.CurrentAnimation, out var view))
                yield break;
            // Refreshes the view's name every frame until recording stops, then the coroutine ends
            // by itself.
            while (IsRecording) {
                view.RefreshNameUI();
                yield return null;
            }
        }

        private void UpdateUI()
        {
            RecordingIndicator.gameObject.SetActive(IsRecording);
            _recordingButtonIndicator.IsOn = IsRecording;

            // Each start begins a new coroutine; the previous one has already ended, because
            // IsRecording went false in between.
            if (IsRecording)
                StartCoroutine(OngoingRecordingUI());
        }

        /// <summary>
        /// Replays one stored message as if it arrived live: feeds all skeletons and detected
        /// objects to the consumers, then solves them together so the poses belong to this frame.
        /// </summary>
        private void UpdateFrame(FrameMessage frame)
        {
            foreach (var skeletonReply in frame.SkeletonFrame)
                SkeletonConsumer.Instance.OnSkeleton(new Skeleton(skeletonReply));

            foreach (var reply in frame.ObjectDetectionFrame)
                ObjectDetectionConsumer.Instance.OnObjectDetected(reply);

            SkeletonConsumer.Instance.SolveAll();
        }

        /// <summary>
        /// Rebuilds an animation's curves by replaying its stored frames through the consumers and
        /// recording each solved pose, then post-processes the result with an AssimpExporter.
        /// Progress goes to onProgress as a message and a fraction up to 1.
        /// </summary>
        IEnumerator Solve(OBDALIO.Unity.SDK.Recorder.Animation animation, Action<string, float> onProgress = null)
        {
            if(!SkeletonConsumer.Instance)
            {
                this.LogError($"Could not solve, {nameof(SkeletonConsumer)} is null.");
                yield break;
            }

            if(!ObjectDetectionConsumer.Instance)
            {
                this.LogError($"Could not solve, {nameof(ObjectDetectionConsumer)} is null.");
                yield break;
            }

            // Starts from clean characters and models so state from live tracking or an earlier
            // replay does not leak into the curves.
            SkeletonConsumer.Instance.ResetCharacters();
            ObjectDetectionConsumer.Instance.ResetModels();
            // Inactive persons are kept during the replay so a person missing from some frames
            // keeps the same character; the saved setting is put back at the end.
            var destroyInactivePersons = SkeletonConsumer.Instance.DestroyInactivePersons;
            SkeletonConsumer.Instance.DestroyInactivePersons = false;

            var stopwatch = Stopwatch.StartNew();
            // Times are measured from the first frame, so the first key lands at 0 seconds;
            // capture times 12.5 and 12.75 give 0 and 0.25.
            var deltaFrame = animation.Frames.FirstOrDefault();
            UpdateFrame(deltaFrame);

            // Gives one frame for the first update to take effect before recording begins.
            yield return null;
            for (int i = 0; i < animation.Frames.Count; i++)
            {
                var frame = animation.Frames[i];
                var deltaTime = (float)(frame.CaptureTime - deltaFrame.CaptureTime);
                UpdateFrame(frame);
                RecorderManager.Instance.RecordFrame(animation, deltaTime);
                
                // Works in slices of about 1/12 s and yields between them so rendering continues;
                // progress uses i+1, so the last frame reports exactly 1.
                if (stopwatch.Elapsed.TotalSeconds > 1.0 / 12)
                {
                    onProgress?.Invoke("Solving frame " + i, (i + 1f) / animation.Frames.Count);
                    yield return null;
                    stopwatch.Restart();
                }
            }

            var assimpExporter = new AssimpExporter(animation, InterpolationFrameRate);
            var onProgressHandler = new ProgressEventHandler((message, progress) => onProgress?.Invoke(message, progress));
            // Post-processing runs on a worker thread; the loop below only polls it, so the main
            // thread keeps drawing.
            var task = Task.Run(async () => await assimpExporter.ProcessAsync(onProgressHandler));

            while (!task.IsCompleted)
                yield return null;

            // A failure is shown, but the method still reports completion and restores the
            // inactive-person setting.
            if (task.IsFaulted)
                MessageBox.ShowError("Post-Processing Recording Failed!", "Failed in post-process.\nError: " + task.Exception.Message);

            onProgress?.Invoke("\nPostprocessing Completed!", 1.0f);

            SkeletonConsumer.Instance.DestroyInactivePersons = destroyInactivePersons;
        }

        /// <summary>
        /// Exports one animation to the path chosen in the save panel, solving it first if it has
        /// no curves; an empty path means the panel was cancelled. The writing runs on a worker
        /// task while this coroutine updates the progress dialog.
        /// </summary>
        IEnumerator ExportCoroutine(OBDALIO.Unity.SDK.Recorder.Animation anim, string filename)
        {
            if (anim.AnimationCurves.Count == 0)
                yield return SolveAnimation(anim);

            float exportProgress = 0;
            string exportMessage = "";
            string fileExtension = null;
            ExportFormatDescription format = null;
            // Called from the worker task; it only stores values that the polling loop below reads
            // each frame.
            void onProgressHandler(string status, float progress)
            {
                exportProgress = progress;
                exportMessage = status;
            }

            void export()
            {
                try
                {
                    // Uses the exporter kept in the animation's MetaData under "AssimpExporter",
                    // so export depends on post-processing having run.
                    var assimpExporter = anim.MetaData["AssimpExporter"] as AssimpExporter;
                    bool success = true;
                    // The project's own exporters are matched first by exact, case-sensitive
                    // extension; other extensions fall through to Assimp's format list.
                    if (fileExtension == "fbx")
                    {
                        var autodeskFbxExporter = new OBDALIO.Unity.SDK.Autodesk.AutodeskFBXExporter(InterpolationFrameRate);
                        autodeskFbxExporter.OnProgress += onProgressHandler;
                        autodeskFbxExporter.Export(assimpExporter, filename);
                    }
                    else if (fileExtension == "csv")
                    {
                        var csvExporter = new CSVExporter(InterpolationFrameRate);
                        csvExporter.OnProgress += onProgressHandler;
                        csvExporter.Export(assimpExporter, filename);
                    }
                    else if (fileExtension == "SMPLX")
                    {
                        var smplxExporter = new SMPLXExporter(InterpolationFrameRate);
                        smplxExporter.Export(assimpExporter, filename);
                    }
                    else if (fileExtension == "c3d")
                    {
                        var c3dExporter = new C3DExporter(InterpolationFrameRate);
                        c3dExporter.Export(assimpExporter, filename);
                    }
                    else if (fileExtension == "npz")
                    {
                        var numpyExporter = new NumPyExporter(InterpolationFrameRate);
                        numpyExporter.Export(assimpExporter, filename);
                    }
                    else if (format != null)
                    {
                        var context = new AssimpContext();
                        context.ExportFile(assimpExporter.Scene, filename, format.FormatId);
                    }
                    else
                    {
                        success = false;
                        this.LogError($"Format not supported: {fileExtension}");
                    }

                    // Opens the result only when some exporter ran without throwing.
                    if (success)
                        OpenFolderOrFile(filename);
                }
                catch (Exception e)
                {
                    // Exceptions are caught here, so they are logged rather than faulting the
                    // task.
                    this.Log($"Failed in exporting animation: {anim?.Name}. Error: {e.Message}. Stack: {e.StackTrace}");
                }
            }

            if (string.IsNullOrEmpty(filename))
            {
                Debug.Log("User canceled exporting animation.");
                yield break;
            }

            this.Log($"Starting export animation to {filename}...");

            var supportedFormats = AssimpExporter.GetSupportedExportFormats();
            // The leading dot is dropped; a path without an extension is reported as not supported.
            fileExtension = Path.GetExtension(filename)
                .TrimStart('.');
            format = null;
            // For an Assimp format the typed extension is swapped for the format's own: "walk.dae"
            // becomes "walk." plus format.FileExtension. Other extensions leave the name as typed.
            if (supportedFormats.TryGetValue(fileExtension, out format))
            {
                filename = filename.Substring(0, filename.LastIndexOf(fileExtension)) + format.FileExtension;
                this.Log($" exporting animation in format: {format.Description}...");
            }
            else
            {
                this.Log($" exporting animation in format: {fileExtension}...");
            }

            ProgressDialog dialog = ProgressDialog.Show($"Exporting {anim.Name}", $"Exporting {anim.Name} to file:\n'{filename}'\nFormat: {format?.Description ?? fileExtension}");
            // Lets the dialog appear before the export starts.
            yield return null;

            var task = Task.Run(export);

            var startTime = Time.time;
            // While the exporter reports no progress, the bar shows elapsed time over a limit that
            // grows 1.5 times each time it is passed: at 1.2 s the limit goes from 1 to 1.5 and
            // the bar shows 0.8, so it keeps moving and stays near or below 1.
            float interval = 1;
            // The base message is captured once so each status is appended to it, not to the
            // previous status.
            var dialogMessage = ProgressDialog.Instance().Message;
            while (!task.IsCompleted)
            {
                if (Time.time - startTime > interval)
                {
                    interval *= 1.5f;
                }

                ProgressDialog.Instance().Progress = exportProgress == 0 ? (Time.time - startTime) / interval : exportProgress;
                if (!string.IsNullOrEmpty(exportMessage))
                {
                    ProgressDialog.Instance().Message = dialogMessage + ":\n" + exportMessage;
                }
                yield return null;
            }

            this.Log($"Animation exported to {filename}.");
            ProgressDialog.Hide();

            // Shown after the dialog is hidden so the error is not covered by it.
            if (task.IsFaulted)
                MessageBox.ShowError("Failed Exporting!", "Failed exporting animation: " + anim.Name + " to file:\n'" + filename + "'\nError: " + task.Exception.Message);
            task = null;
            dialogMessage = null;
        }

        /// <summary>
        /// Wraps Solve in a progress dialog whose message includes an estimate of the time left.
        /// </summary>
        IEnumerator SolveAnimation(OBDALIO.Unity.SDK.Recorder.Animation animation)
        {
            var dialog = ProgressDialog.Show("Export 3D Recording...", "Solve keyframes.", 0f, true);

            var cts = new CancellationTokenSource();
            EventHandler onCancel = (s, e) => {
                cts.Cancel();
            };
            dialog.OnCancelClicked += onCancel;

            var stopwatch = Stopwatch.StartNew();
            System.Action<string, float> onProgress = (message, progress) => {
                // Time left is elapsed time scaled by the unfinished share: after 10 s at progress
                // 0.25, 10 × 0.75 / 0.25 = 30 s, shown as "00:30.000".
                var ticks = new TimeSpan((long) (stopwatch.Elapsed.Ticks * ((1 - progress) / progress)));
                string est_time = ticks.ToString("mm\\:ss\\.fff");
                ProgressDialog.OnProgress((message ?? "Parsing Keyframes") + ". ETA in " + est_time, progress);
            };

            yield return Solve(animation, onProgress);

            // Detaches the handler so the dialog keeps no reference to this run.
            dialog.OnCancelClicked -= onCancel;
            ProgressDialog.Hide();
        }

        /// <summary>
        /// Opens a save panel listing Assimp's formats plus the four handled by the project's own
        /// exporters; the chosen path, or an empty one on cancel, goes to ExportCoroutine.
        /// </summary>
        public void Export(OBDALIO.Unity.SDK.Recorder.Animation anim)
        {
            var filters = AssimpExporter.GetExtensionFilters();
            filters = filters.Concat(new ExtensionFilter[]
            {
                new ExtensionFilter("C3D Points", new string[] { "c3d" }),
                new ExtensionFilter("Comma-Separated Values", new string[] { "csv" }),
                new ExtensionFilter("NumPy Archive", new string[] { "npz" }),
                new ExtensionFilter("SMPLX", new string[] { "SMPLX" })
            }).ToArray();

            // The callback starts the coroutine on this component, so the export needs it to be
            // active.
            StandaloneFileBrowser.SaveFilePanelAsync("Export...", "", anim.Name, filters, (url) =>
            {
                StartCoroutine(ExportCoroutine(anim, url));
            });
        }

        /// <summary>
        /// Syncs the panel with RecorderManager.Animations by difference: views whose animation is
        /// gone are destroyed, new animations get a view, and existing views stay as they are.
        /// </summary>
        void RefreshAnimationPanel()
        {
            var anims = RecorderManager.Instance.Animations;
            var toRemove = _viewByAnimation.Keys.Where(a => !anims.Contains(a))
                .ToArray();

            var toAdd = anims.Where(a => !_viewByAnimation.ContainsKey(a))
                .ToArray();

            foreach (var anim in toRemove)
            {
                var view = _viewByAnimation[anim];
                // Removing a view that is playing back stops the player, so a deleted take does
                // not keep playing.
                if (view.IsPlayback)
                {
                    PlaybackController.Instance.Stop();
                }
                Destroy(view.gameObject);
                _viewByAnimation.Remove(anim);
            }

            foreach (var anim in toAdd)
            {
                var animation = anim;
                var animationView = Instantiate(AnimtionViewPrefab, AnimationPanel);
                animationView.Animation = animation;
                // Buttons are wired to the animation captured for this view, so each view acts
                // only on its own take.
                animationView.DeleteButton.onClick.AddListener(() => OnDeleteAnimation_Clicked(animation));
                animationView.ExportButton.onClick.AddListener(() => Export(animation));
                animationView.OnTogglePlaybackClicked += OnAnimationView_TogglePlaybackClicked;
                _viewByAnimation.Add(animation, animationView);
            }
        }

        /// <summary>
        /// Toggles playback for the clicked view; refused while recording.
        /// </summary>
        private void OnAnimationView_TogglePlaybackClicked(object sender, EventArgs e)
        {
            if (IsRecording)
            {
                Debug.LogError($"Failed in {GetType().Name}.{nameof(OnAnimationView_TogglePlaybackClicked)}. Error: cannot start playback while recording.");
                return;
            }

            var animView = sender as AnimationView;
            // Flips the view's flag first, then starts or stops the player to match it.
            animView.IsPlayback = !animView.IsPlayback;
            EventSystem.current.SetSelectedGameObject(null);
            if (animView.IsPlayback)
                PlaybackController.Instance.Play(animView.Animation);
            else
                PlaybackController.Instance.Stop();
        }

        /// <summary>
        /// Asks for confirmation; only the Delete callback removes the take, and the recorder's
        /// list-changed event then removes its view.
        /// </summary>
        void OnDeleteAnimation_Clicked(OBDALIO.Unity.SDK.Recorder.Animation animation)
        {
            Show($"Delete {animation.Name}", $"This action will <b>permanently delete</b> the recording and cannot be undone.\n" +
                        $"Are you sure you want to proceed with the deletion?\n" +
                        $"To delete the recording, click 'Delete'. To cancel and keep the item, click 'No'.", (e) =>
                        {
                            RecorderManager.Instance.Delete(animation);
                        }, null, "", false, "<b>D</b>elete", "<b>C</b>ancel", "", null, "", Icons.Warning);
        }

        private void ClearAnimations()
        {
            Show("Delete <b>All</b> Animations", "This action will <b>permanently delete</b> ALL recordings and cannot be undone.\n" +
                        "Are you sure you want to proceed with the deletion?\n" +
                        "To delete all of the recordings recording, click 'Delete All'. To cancel and keep the item, click 'Cancel'.", (e) =>
                        {
                            // After clearing, inactive persons are again destroyed, as after a
                            // normal stop.
                            RecorderManager.Instance.Clear();
                            SkeletonConsumer.Instance.DestroyInactivePersons = true;
                        }, 
                        null, "", false, "<b>D</b>elete All", "<b>C</b>ancel", "", null, "", Icons.Warning);
        }

        /// <summary>
        /// For each mobile device, in order: stops a running or prepared recording, sets the
        /// encoding bit rate, starts a recording into a file named after the device and session,
        /// then starts its media recorder.
        /// </summary>
        private void StartRecordingMobileVideo(string name)
        {
            if (ServiceManager.Server == null)
            {
                Debug.LogError($"Failed in {nameof(StartRecordingMobileVideo)}, server is null.");
                return;
            }

            var devices = ServiceManager.Server.Devices.Where(d => d.IsMobileDevice).ToArray();
            foreach (var device in devices)
            {
                Debug.Log($"Starting recording video on mobile device: {device.Descriptor.Name} at {device.EndPoint}");
                var fileName = device.Descriptor.Name + "_" + name;
                // Stop recording if already recording.
                if (device.CameraClient.GetIsRecording(new Core.Empty()).Value || device.CameraClient.GetIsRecordingReady(new Core.Empty()).Value)
                    device.CameraClient.StopRecording(new Core.Empty());

                // BitConverter writes the int in the machine's byte order; those raw bytes are
                // sent as the field value.
                var bitRate = BitConverter.GetBytes(12582912);

                device.CameraClient.SetRecorderField(new OBDALIO.GRPC.DGS.SetRecorderFieldRequest
                {
                    FieldName = "VideoEncodingBitRate",
                    Value = bitRate.ToByteString()
                });

                // Fixed capture settings: camera "0", 3840×2160 at 60 frames per second.
                var result = device.CameraClient.StartRecording(new OBDALIO.GRPC.DGS.StartRecordingRequest
                {
                    CameraId = "0",
                    FileName = fileName,
                    FrameRate = 60,
                    Height = 2160 ,
                    Width = 3840,
                    MaxDuration = 100000,
                    UseBestSetting = false
                });

                Debug.Log($"Recording started on {device.Descriptor.Name}@{device.EndPoint} to file: {result.FileName}");
                // Start recording video.
                device.CameraClient.StartMediaRecoder(new OBDALIO.GRPC.DGS.StartMediaRecoderRequest
                {
                    StartTime = 0
                });
            }
        }

        /// <summary>
        /// Stop requests are sent without awaiting, so this returns before the devices confirm.
        /// </summary>
        private void StopRecordingMobileVideo()
        {
            if (ServiceManager.Server == null)
            {
                Debug.LogError($"Failed in {nameof(StopRecordingMobileVideo)}, server is null.");
                return;
            }

            var devices = ServiceManager.Server.Devices.Where(d => d.IsMobileDevice).ToArray();
            foreach (var device in devices)
            {
                device.CameraClient.StopRecordingAsync(new Core.Empty());
            }
        }

        /// <summary>
        /// Disables the buttons and shows the indicator at once, waits RecordingDelay seconds if
        /// set, then re-enables only the record button and starts.
        /// </summary>
        private IEnumerator StartRecordingWithDelay(string filename, string timestamp)
        {
            SetButtonsInteractable(false);
            if (RecordingIndicator)
            {
                RecordingIndicator.gameObject.SetActive(true);
            }

            if (RecordingDelay > 0)
            {
                if (RecordingDelayViz)
                {
                    RecordingDelayViz.SetActive(true);
                }
                yield return new WaitForSeconds(RecordingDelay);
                if (RecordingDelayViz)
                {
                    RecordingDelayViz.SetActive(false);
                }
            }

            SetButtonsInteractable(false);
            // Only the record button stays usable, so the session can still be stopped.
            ToggleRecordingButton.interactable = true;

            // Makes names unique by appending the timestamp: "Walk" becomes "Walk_" plus the
            // timestamp, while default names that already end with it are left alone.
            if (!filename.EndsWith(timestamp))
            {
                filename = $"{filename}_{timestamp}";
            }

            StartRecording(filename);
        }

        private void StartRecording(string filename)
        {
            Debug.Log("Starting recording session named: " + filename);

            // if playback is playing, restart it and stop recording when it ends
            if (PlaybackManager.Instance._isPlaying == true)
            {
                // Recording over playback replays the clip from its start and schedules
                // StopRecording after its duration, so the take covers the clip once; an earlier
                // stop cancels that pending call.
                PlaybackController.Instance.GoToStart();
                PlaybackController.Instance.Play(1);
                PlaybackManager.Instance.Update();
                Invoke("StopRecording", (float)PlaybackManager.Instance.__duration);
                
            }


            // The video toggles are read here and again in StopRecording, so changing them
            // mid-session changes which stops are sent.
            if (RecordVideoToggle.IsOn)
            {
                StartRecordingCvsVideo(filename);
            }

            if (RecordMobileVideoToggle.IsOn)
            {
                StartRecordingMobileVideo(filename);
            }

            // The local recorder starts before the server's skeleton recording, which is requested
            // without waiting.
            RecorderManager.Instance.StartRecording(filename);
            ServiceManager.Server?.SkeletonClient.StartRecordingAsync(filename);
        }

        /// <summary>
        /// Entry point for the record button; starts or stops depending on the recorder's state.
        /// </summary>
        public void ToggleRecording()
        {
            if (IsRecording)
                StopRecording();
            else
                StartRecording();
        }

        /// <summary>
        /// Builds a default name and starts either directly or after asking for a name; needs a
        /// connected server or a running playback.
        /// </summary>
        private void StartRecording()
        {
            if (ServiceManager.Server?.IsConnected != true && !PlaybackManager.Instance._isPlaying)
            {
                ShowError("Cannot Start Recording...", "System is not connected or not playing back animation.");
                return;
            }

            var timestamp = $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
            // Base "Take" with count 0 gives "Take001_" plus the timestamp; the count rises even
            // if the user then types another name.
            var defaultFilename = $"{_lastManualRecordingName}{++_lastManualRecordingCount:000}_{timestamp}";
            if (PlaybackManager.Instance._isPlaying == true)
            {
                // While playing back, the default is the played file's name, and
                // StartRecordingWithDelay appends the timestamp to it.
                defaultFilename = Path.GetFileName(PlaybackManager.Instance.__file_name);
            }

            // With the control keys held and no R press this frame, as on a control-click of the
            // button, the name dialog is skipped; Ctrl+R from Update still shows it.
            if (InputEx.GetControlKeys() && !Input.GetKeyDown(KeyCode.R))
            {
                StartCoroutine(StartRecordingWithDelay(defaultFilename, timestamp));
            }
            else
            {
                Show("New Recording Session...", "Please enter a new session name:", (e) =>
                {
                    // A typed name becomes the new base with trailing digits and underscores cut:
                    // "Walk_03" gives "Walk", and the count restarts, so the next default is
                    // "Walk001_" plus the timestamp.
                    if (e.InputFieldValue != defaultFilename)
                    {
                        _lastManualRecordingName = e.InputFieldValue;
                        while (_lastManualRecordingName.Length > 0 && (char.IsDigit(_lastManualRecordingName.Last()) || _lastManualRecordingName.Last() == '_'))
                            _lastManualRecordingName = _lastManualRecordingName.Substring(0, _lastManualRecordingName.Length - 1);
                        _lastManualRecordingCount = 0;
                    }

                    StartCoroutine(StartRecordingWithDelay(e.InputFieldValue, timestamp));
                },
                (e) => Debug.Log("Recording session cancelled by the user."), defaultFilename, true, "<b>O</b>k", "<b>C</b>ancel", "", null, "", null);
            }
        }

        /// <summary>
        /// Post-processes the take that just stopped on a worker task while showing progress, then
        /// re-enables the buttons and restores the destruction of inactive persons.
        /// </summary>
        private IEnumerator StopRecordingCoroutine()
        {
            var currAnimation = RecorderManager.Instance.CurrentAnimation;
            var dialog = ProgressDialog.Show("Post-Processing Recording...", "Processing animation: " + currAnimation.Name);

            // Lets the dialog draw before the work starts.
            yield return null;
            var assimpExporter = new AssimpExporter(currAnimation, InterpolationFrameRate);
            var onProgressHandler = new ProgressEventHandler((message, progress) => 
                ProgressDialog.OnProgress("Processing animation: " + currAnimation.Name + "\n" + message, progress));
            var task = Task.Run(async () => await assimpExporter.ProcessAsync(onProgressHandler));

            while (!task.IsCompleted)
                yield return null;

            dialog.Progress = 0.9f;
            dialog.Message = $"Processing animation: {currAnimation.Name}\n\n" +
                $"Postprocessing completed.";
            yield return null;

            ProgressDialog.Hide();

            if (task.IsFaulted)
                MessageBox.ShowError("Post-Processing Recording Failed!", "Failed in post-process.\nError: " + task.Exception.Message);

            SetButtonsInteractable(true);
            SkeletonConsumer.Instance.DestroyInactivePersons = true;
        }

        /// <summary>
        /// Stops every capture that StartRecording began, then discards an empty take or
        /// post-processes it.
        /// </summary>
        private void StopRecording()
        {
            // Cancels a stop scheduled for playback, so it does not fire after a manual stop.
            CancelInvoke(nameof(StopRecording));

            if (!IsRecording)
            {
                Debug.LogError($"Failed in {GetType().Name}.{nameof(StopRecording)}. Cannot stop recording while no recording session has started.");
                return;
            }

            ServiceManager.Server?.SkeletonClient.StopRecordingAsync();

            if (RecordVideoToggle.IsOn)
            {
                StopRecordingVideo();
            }

            if (RecordMobileVideoToggle.IsOn)
            {
                StopRecordingMobileVideo();
            }

            // The current animation is read after the recorder stops, so it is the finished take.
            RecorderManager.Instance.StopRecording();
            var currAnimation = RecorderManager.Instance.CurrentAnimation;
            // A take without curves is deleted and the buttons are re-enabled here, since no
            // post-process coroutine runs to do it.
            if (currAnimation.AnimationCurves.Count == 0)
            {
                MessageBox.ShowWarning("Empty Animation", "Animation does not contain any data and will be discarded!");
                RecorderManager.Instance.Delete(RecorderManager.Instance.CurrentAnimation);
                SetButtonsInteractable(true);
            }
            else if (this && isActiveAndEnabled)
            {
                // Coroutines need an active component; when this is destroyed or disabled, as when
                // called from OnDestroy, post-processing is skipped.
                StartCoroutine(StopRecordingCoroutine());
            }
        }

        /// <summary>
        /// Stops an ongoing session on destruction so the server and video captures are told to
        /// stop.
        /// </summary>
        void OnDestroy()
        {
            if (IsRecording)
            {
                StopRecording();
            }
        }

        /// <summary>
        /// Poll to check for "R" and "ESC" keys.
        /// </summary>
        void Update()
        {
            // The record button is usable only while connected or playing back; losing both during
            // a recording stops it.
            ToggleRecordingButton.interactable = ServiceManager.Server?.IsConnected == true || PlaybackManager.Instance._isPlaying;
            if (IsRecording && ServiceManager.Server?.IsConnected != true && !PlaybackManager.Instance._isPlaying)
            {
                StopRecording();
                return;
            }

            // Start recording on Ctrl+R
            if (IsRecording == false && 
                Input.GetKeyDown(KeyCode.R) &&
                InputEx.GetControlKeys())
            {
                    StartRecording();
            }
            else if (IsRecording == true)
            {
                // Stop recording on Escape
                if (Input.GetKeyDown((KeyCode.Escape)))
                {
                    StopRecording();
                }
            }

            // While playing back, marks as playing the view whose animation name equals the
            // playing file's name and clears the others, so the panel follows playback started
            // elsewhere.
            if (PlaybackManager.Instance._isPlaying == true)
            {
                foreach (var animation in RecorderManager.Instance.Animations)
                    if (_viewByAnimation.TryGetValue(animation, out var animationView))
                        animationView.IsPlayback = animation.Name == PlaybackManager.Instance.FileName;
            }
        }


        private void ExportEmptyScene()
        {
            var scene = new Assimp.Scene();
            scene.RootNode = new Node("root");
            scene.Animations.Add(new Assimp.Animation());
        }
    }
}
