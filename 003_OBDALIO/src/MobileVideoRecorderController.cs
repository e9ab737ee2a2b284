/*
 * Drives video capture on every connected mobile device from a Unity toolbar: it aligns each
 * device's clock, starts and stops recordings, fixes camera exposure, and downloads or deletes
 * recorded files through each device's gRPC camera and Unity clients. Devices come from
 * ServiceManager.Server, filtered to mobile ones, and every remote call below uses the token of
 * _cts, which OnEnable creates and OnDisable cancels once any recording is stopped. Button
 * handlers wired in Start open a folder picker or confirmation box, then run an async batch method
 * that starts one task per device or file. Every batch method reports through OnProgress, which
 * moves to the Unity main thread and fades the shared progress bar in and out.
 * _latestFilenameByDevice feeds the latest-file download and delete paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO;
using OBDALIO.Core;
using OBDALIO.GRPC.DGS;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Clients;
using OBDALIO.Unity.SDK.Exporters;
using Google.Protobuf;
using Grpc.Core;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public partial class MobileVideoRecorderController : MonoBehaviour
{
    #region Members

    /// <summary>
    /// Found in OnEnable as the CanvasGroup on or above ProgressBar; its alpha and active state are
    /// what the fade coroutine animates.
    /// </summary>
    private CanvasGroup _progressBarCanvasGroup;
    /// <summary>
    /// Shared by every remote call. OnEnable replaces it each enable cycle and OnDisable cancels it
    /// after recording is stopped, so in-flight syncs, downloads and deletes end when the component
    /// is disabled.
    /// </summary>
    private CancellationTokenSource _cts = new CancellationTokenSource();
    /// <summary>
    /// Start folder for both folder pickers, updated to the last folder the user chose.
    /// </summary>
    private string _prevDirectory;

    /// <summary>
    /// Maps each device to the remote path of its latest recording. The download-latest and
    /// delete-latest paths read it through ToArray snapshots, so each batch works on a fixed list.
    /// </summary>
    private readonly Dictionary<Device, string> _latestFilenameByDevice = new Dictionary<Device, string>();

    /// <summary>
    /// Exposure times are in nanoseconds; the trailing comments give the same values in seconds.
    /// </summary>
    private const long HighSensorExposureTimeNS = 100000; //0.0001
    private const long LowSensorExposureTimeNS = 30000; //0.00003
    /// <summary>
    /// Current exposure, paired with _sensorSensitivity; SetSensorExposureTime updates both
    /// together before they are sent.
    /// </summary>
    private long _sensorExposureTimeNS = HighSensorExposureTimeNS;
    private const int HighSensorSensitivity = 160000;
    private const int LowSensorSensitivity = 32;
    /// <summary>
    /// Not set on its own: SetSensorExposureTime interpolates it from the exposure time between the
    /// two sensitivity constants.
    /// </summary>
    private int _sensorSensitivity = HighSensorSensitivity;

    /// <summary>
    /// Number of round trips averaged per device; each adds one GetPyTime call and one progress
    /// step.
    /// </summary>
    public int TimeSyncIterations = 100;

    #endregion

    #region Unity Scene References

    public GameObject Toolbar;
    public Button StartTimeSyncButton;
    public Dropdown MobileVideoResolutionDropdown;

    [Header("Download")] public Button DownloadLatestFilesButton;
    public Button DownloadAllFilesButton;

    [Header("Delete")] public Button DeleteLatestFilesButton;
    public Button DeleteAllFilesButton;

    [Header("Exposure")] public InputField ExposureInputField;
    public Button ExposureButton;
    public Button LowExposureButton;
    public Button HighExposureButton;

    [Header("Recording")] public Button ToggleRecordingButton;
    public Text ProgressStatus;
    public ProgressBarView ProgressBar;
    public Sprite StartRecordingSprite;
    public Sprite StopRecordingSprite;

    #endregion

    #region Device Helpers

    /// <summary>
    /// An empty array stands in when there is no server or no device list, so callers can test
    /// Length or Any without null checks.
    /// </summary>
    public Device[] GetMobileDevices()
    {
        return ServiceManager.Server?.Devices?.Where(d => d.IsMobileDevice).ToArray() ?? Array.Empty<Device>();
    }

    #endregion

    #region Time Synchronization 

    /// <summary>
    /// Estimates how far the device clock is from the local HighResTime clock, sends the negated
    /// mean offset to the device, then measures once more and returns the remaining gap in
    /// milliseconds as an absolute value. Progress goes from 0 to 1 across the sampling loop.
    /// </summary>
    public async Task<double> SyncDeviceTimeAsync(Device device, ProgressEventHandler onProgress = null)
    {
        var name = device.Descriptor.Name; // cache to avoid repeated property access

        // Preparation
        onProgress?.Invoke($"{name}: Initializing", 0f);
        this.Log($"[{name}] Starting time sync");
        // The offset is reset to zero first, so the samples below measure the raw clock and not a
        // correction left by an earlier sync.
        await device.UnityClient.SetPyTimeOffsetAsync(new Float64Message { Value = 0 },
            cancellationToken: _cts.Token);

        var prePyTime = 0.0;
        var postPyTime = 0.0;
        var pyTimeOffset = 0.0;
        var correctedPyTime = 0.0;
        var averagePyTimeOffset = 0.0;
        var empty = new Empty();

        // Each pass samples the local time just before and just after one GetPyTime round trip and
        // takes the midpoint as the local moment the device answered, which assumes the request
        // and reply take equal time.
        for (var i = 0; i < TimeSyncIterations; ++i)
        {
            prePyTime = HighResTime.PyTime;
            var responseMessage = await device.UnityClient.GetPyTimeAsync(empty, cancellationToken: _cts.Token);
            postPyTime = HighResTime.PyTime;
            var remoteTime = responseMessage.Value;
            // Example: pre = 10.000, post = 10.020 and remote = 15.010 give reference 10.010 and
            // an offset of 5.000 seconds.
            var referenceTime = 0.5 * (postPyTime + prePyTime);
            pyTimeOffset = remoteTime - referenceTime;
            averagePyTimeOffset += pyTimeOffset;

            var progress = ((float)(i + 1)) / TimeSyncIterations;
            onProgress?.Invoke($"{name}: Sampling {i + 1}/{TimeSyncIterations}", progress);
        }

        // Turns the running sum into the mean offset over all samples.
        averagePyTimeOffset /= TimeSyncIterations;

        onProgress?.Invoke($"{name}: Applying offset {-averagePyTimeOffset:F4}s", 1f);
        
        // The negated mean is sent, so with the example above the device receives -5.000.
        await device.UnityClient.SetPyTimeOffsetAsync(new Float64Message { Value = -averagePyTimeOffset },
            cancellationToken: _cts.Token);

        // One fresh round trip, measured the same way but after the new offset is applied, gives
        // the residual.
        prePyTime = HighResTime.PyTime;
        {
            var responseMessage = await device.UnityClient.GetPyTimeAsync(empty, cancellationToken: _cts.Token);
            postPyTime = HighResTime.PyTime;
            var referenceTimeAfter = 0.5 * (postPyTime + prePyTime);
            // The remote minus reference gap is converted from seconds to milliseconds and made
            // absolute, so 0.0012 s and -0.0012 s both report 1.20 ms.
            correctedPyTime = Math.Abs((responseMessage.Value - referenceTimeAfter) * 1000.0);
        }

        this.Log(
            $"[{name}] Sync complete: offset={-averagePyTimeOffset:F6}s, residual={correctedPyTime:F2}ms");
        onProgress?.Invoke($"{name}: Done (residual {correctedPyTime:F2}ms)", 1f);
        
        return correctedPyTime;
    }
    
    /// <summary>
    /// Syncs all mobile devices concurrently and reports the mean residual and the per-device
    /// residuals in one final status line.
    /// </summary>
    private async Task SyncAllDeviceTimeAsync(ProgressEventHandler onProgress)
    {
        var devices = GetMobileDevices();
        var tasks = new List<Task<double>>(devices.Length);
        foreach (var d in devices)
        {
            // Every task reports with its device name as a prefix, so the progress bar shows
            // interleaved messages from all devices.
            tasks.Add(SyncDeviceTimeAsync(d, OnProgress));
        }
        await Task.WhenAll(tasks);

        // Result does not block here: WhenAll has already completed, and if any sync threw,
        // WhenAll rethrew before this line.
        var pyTimeOffsets = tasks.Select(t => t.Result).ToArray();
        var offsetAvg = pyTimeOffsets.Average();
        var offsetsStr = string.Join(", ", pyTimeOffsets.Select(ms => ms.ToString("F2")));
        
        OnProgress($"Time sync completed (Avg Residual {offsetAvg:F2}ms) [{offsetsStr}]", 1);
    }

    /// <summary>
    /// async void so it can be attached directly as a Button listener; there is no caller to await
    /// it.
    /// </summary>
    private async void StartTimeSyncButton_OnClick()
    {
        await SyncAllDeviceTimeAsync(OnProgress);
    }
    
    #endregion

    #region Recording Logic

    /// <summary>
    /// Accepts "W x H", an optional "@ fps" and an optional trailing "fps", with any case and
    /// spacing: "1920x1080@30fps" gives 1920, 1080, 30, and "1280 X 720" gives 1280, 720 with
    /// frameRate 0.
    /// </summary>
    public static bool TryParseResolution(string s, out int w, out int h, out int frameRate)
    {
        // w, h, frameRate
        w = h = frameRate = default;
        if (string.IsNullOrWhiteSpace(s))
            return false;

        // Anchored at both ends, so text before or after the pattern makes the parse fail and all
        // outputs stay 0.
        var match = Regex.Match(s, @"^\s*(?<w>\d+)\s*[xX]\s*(?<h>\d+)(?:\s*@\s*(?<fps>\d+))?\s*(?:fps)?\s*$",
            RegexOptions.IgnoreCase);
        if (!match.Success) return false;

        // Width or height digits too large for int make TryParse fail, and the method returns
        // false.
        if (!int.TryParse(match.Groups["w"].Value, out w)) return false;
        if (!int.TryParse(match.Groups["h"].Value, out h)) return false;

        var fpsGroup = match.Groups["fps"];
        // An fps value that overflows int is ignored: frameRate stays 0 and the method still
        // returns true.
        if (fpsGroup.Success) int.TryParse(fpsGroup.Value, out frameRate);

        return true;
    }

    /// <summary>
    /// Drops any directory part of the remote name so the file always lands directly in
    /// destinationDirectory; with no directory it resolves against the process's current directory.
    /// </summary>
    public string GetValidLocalFileName(string destinationDirectory, string fileName)
    {
        // Example: "/videos/take1.mp4" with destination "D:\out" becomes the full path of
        // "D:\out\take1.mp4".
        var targetFile = Path.GetFileName(fileName);
        if (!string.IsNullOrEmpty(destinationDirectory))
        {
            targetFile = Path.Combine(destinationDirectory, targetFile);
        }

        return Path.GetFullPath(targetFile);
    }

    /// <summary>
    /// Builds the start request from fixed defaults plus the resolution chosen in the dropdown at
    /// the moment of the call.
    /// </summary>
    private StartRecordingRequest GetStartRecordingRequest()
    {
        var recordingRequest = new StartRecordingRequest
        {
            CameraId = "0",
            FileName = "",
            UseBestSetting = false,
            MaxDuration = 10000
        };

        // If the dropdown text does not parse, the error is logged and the request goes out with
        // Width, Height and FrameRate left unset.
        if (TryParseResolution(MobileVideoResolutionDropdown.options[MobileVideoResolutionDropdown.value].text,
                out var width, out var height, out var frameRate))
        {
            recordingRequest.Width = width;
            recordingRequest.Height = height;
            recordingRequest.FrameRate = frameRate;
        }
        else
        {
            this.LogError($"Could not parse {MobileVideoResolutionDropdown.options[MobileVideoResolutionDropdown.value].text}");
        }

        return recordingRequest;
    }

    /// <summary>
    /// Streams one remote video to a local file, writing each received chunk as it arrives and
    /// reporting size and speed about four times a second. batchFiles is shared by every call in
    /// one batch and keeps the local paths already taken.
    /// </summary>
    private async Task DownloadFileAsync(
        Device device,
        string destinationDirectory,
        string filename,
        HashSet<string> batchFiles,
        ProgressEventHandler onProgress = null,
        CancellationToken? token = null)
    {
        // Either the component-wide token or the caller's token stops the stream; the linked
        // source is disposed when the method returns.
        using var link = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, token ?? CancellationToken.None);
        var t = link.Token;
        var displayedFileName = Path.GetFileName(filename);

        Directory.CreateDirectory(destinationDirectory);

        // Everything up to the first await runs synchronously in the caller, so the batchFiles
        // check and insert for each file happen one after another in queue order even though the
        // downloads run concurrently.
        var localTargetFile = GetValidLocalFileName(destinationDirectory, filename);
        // A name that another device's file took in this batch is prefixed with the device id, so
        // equal remote names from two devices get separate local files.
        if (!batchFiles.Add(localTargetFile))
        {
            // Characters that are invalid in file names are replaced with '_' in the device id
            // before it becomes the prefix.
            var devicePrefix = string.Concat(device.Descriptor.GetUniqueId()
                .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            localTargetFile = GetValidLocalFileName(destinationDirectory,
                $"{devicePrefix}_{Path.GetFileName(filename)}");
        }
        // An existing local file at the final path is deleted and replaced, with a warning.
        if (File.Exists(localTargetFile))
        {
            this.LogWarning(
                $"Local file for device: {device.Descriptor.Name} already exist: {localTargetFile}. Overriding it.");
            File.Delete(localTargetFile);
        }

        this.Log($"Downloading video: '{filename}' → '{localTargetFile}'");

        // Requests 2 MiB packets, so most chunks below are up to that size.
        var call = device.CameraClient.DownloadVideo(
            new DownloadVideoRequest { FileName = filename, PacketSize = 2 * 1024 * 1024 }, cancellationToken: t);

        // ---- Speed calculation state ----
        var startTime = HighResTime.Now;
        // Timing uses HighResTime.Now in seconds; throttling and MB/s are derived from the
        // differences.
        var lastReportTime = startTime;
        long totalBytes = 0;

        // simple “expand our max” heuristic to avoid resize thrash:
        // start at 4MB, double when crossing thresholds
        double expectedMaxMB = 1024 * 1024 * 4;

        // Local sink: FileOptions.Asynchronous gives true async overlap even without .NETStandard2.1 FileStream ctor
        // FileOptions.SequentialScan hints caching behavior (fine to include)
        using var sink = new FileStream(
            localTargetFile,
            FileMode.Create, FileAccess.Write, FileShare.None,
            bufferSize: 1 << 20, // 1 MB buffer
            options: FileOptions.Asynchronous | FileOptions.SequentialScan);

        using (call)
        {
            try
            {
                var responseStream = call.ResponseStream;

                // Ends normally when the server closes the stream; cancellation or a transport
                // failure surfaces as an exception caught below.
                while (await responseStream.MoveNext(t))
                {
                    ByteString chunk = responseStream.Current.Bytes;

                    // ByteString -> byte[] copies into a managed buffer (ToByteArray allocates).
                    var buffer = chunk.ToByteArray();
                    // Each chunk is written to the file before the next one is read.
                    await sink.WriteAsync(buffer, 0, buffer.Length, t);
                    totalBytes += buffer.Length;

                    // Throttle progress to ~4 Hz
                    var now = HighResTime.Now;
                    // Reports at most once per 0.25 s, so a fast stream does not flood the UI
                    // thread with updates.
                    if (now - lastReportTime >= 0.25)
                    {
                        // expand expected max in steps for smoother bar
                        if (totalBytes > expectedMaxMB)
                            expectedMaxMB *= 2;

                        var seconds = Math.Max(now - startTime, 1e-6);
                        var mbs = (totalBytes / (1024.0 * 1024.0)) / seconds;
                        // The bar's maximum starts at 4 MiB of bytes despite its name and doubles
                        // at most once per report: 3 MiB shows 0.75, and 5 MiB raises it to 8 MiB
                        // and shows 0.625, so the bar can step backwards.
                        var progress = (float)(totalBytes / (expectedMaxMB));
                        onProgress?.Invoke(
                            $"Downloading {displayedFileName}: {totalBytes / (1024.0 * 1024.0):F2} MB @ {mbs:F2} MB/s",
                            progress);

                        lastReportTime = now;
                    }

                    buffer = null; // help GC free the packet buffer ASAP
                }

                // The flush comes before the final 1f report, so a completed status means the
                // bytes have been handed to the file.
                await sink.FlushAsync(t);

                // Final report
                {
                    var seconds = Math.Max(HighResTime.Now - startTime, 1e-6);
                    var mbs = (totalBytes / (1024.0 * 1024.0)) / seconds;

                    onProgress?.Invoke(
                        $"Download complete {displayedFileName}: {totalBytes / (1024.0 * 1024.0):F2} MB in {seconds:F2}s ({mbs:F2} MB/s)",
                        1f);

                    this.Log($"Download finished: {filename} ({totalBytes / (1024.0 * 1024.0):F2} MB)");
                }
            }
            catch (OperationCanceledException)
            {
                // All three handlers log and report 0 for this file, then rethrow so the batch
                // method sees the failure.
                this.LogWarning($"Download canceled: {filename}");
                onProgress?.Invoke($"Download canceled {filename}", 0f);
                throw;
            }
            catch (RpcException ex)
            {
                this.LogError($"Download RPC failed: {filename}. Status={ex.Status}");
                onProgress?.Invoke($"Download failed {filename}: {ex.Status.Detail}", 0f);
                throw;
            }
            catch (Exception ex)
            {
                this.LogError($"Download failed: {filename}. Error: {ex.Message}");
                onProgress?.Invoke($"Download failed {filename}: {ex.Message}", 0f);
                throw;
            }
        }
    }

    /// <summary>
    /// Downloads the latest recording of each device that is still connected, all concurrently,
    /// into one folder, and logs success and failure counts; it returns early when the server,
    /// folder, devices or latest map is missing or empty.
    /// </summary>
    private async Task DownloadLatestFilesAsync(string destinationDirectory, ProgressEventHandler onProgress)
    {
        if (ServiceManager.Server == null)
        {
            this.LogError("DownloadLatestFilesAsync: server is null — aborting.");
            return;
        }

        if (string.IsNullOrWhiteSpace(destinationDirectory))
        {
            this.LogWarning("DownloadLatestFilesAsync: destination directory is empty/invalid.");
            return;
        }

        var devices = GetMobileDevices();
        if (devices.Length == 0)
        {
            this.LogWarning("DownloadLatestFilesAsync: no mobile devices detected.");
            return;
        }

        if (_latestFilenameByDevice == null || _latestFilenameByDevice.Count == 0)
        {
            this.LogWarning("DownloadLatestFilesAsync: no ‘latest’ files available to download.");
            return;
        }

        // Devices are matched by unique id, not by object, so an entry made for a device counts as
        // connected when a device with the same id is present now.
        var connected = new HashSet<string>(
            devices.Select(d => d.Descriptor.GetUniqueId())
        );

        // The map is copied, so entries changed while the downloads run do not affect this batch.
        var planned = _latestFilenameByDevice.ToArray();
        this.Log(
            $"DownloadLatestFilesAsync: planning {planned.Length} latest file(s) → \"{destinationDirectory}\".");

        var tasks = new List<Task>(planned.Length);
        var batchFiles = new HashSet<string>();
        var queued = 0;

        foreach (var kvp in planned)
        {
            var device = kvp.Key;
            var fullPath = kvp.Value;

            if (device == null || string.IsNullOrWhiteSpace(fullPath))
            {
                this.LogWarning("DownloadLatestFilesAsync: skipped entry with missing device or filename.");
                continue;
            }

            if (!connected.Contains(device.Descriptor.GetUniqueId()))
            {
                this.LogWarning(
                    $"DownloadLatestFilesAsync: device not connected anymore — skipping {device.Descriptor.Name}.");
                continue;
            }

            var displayedFileName = Path.GetFileName(fullPath);
            this.Log($"Queue: {device.Descriptor.Name} — \"{displayedFileName}\"");
            queued++;
            // The download starts at this point; the loop below only waits for it.
            tasks.Add(DownloadFileAsync(device, destinationDirectory, fullPath, batchFiles, onProgress));
        }

        if (queued == 0)
        {
            this.LogWarning("DownloadLatestFilesAsync: nothing queued — no valid device/file pairs.");
            return;
        }

        this.Log($"DownloadLatestFilesAsync: started downloads (queued={queued}).");

        var success = 0;
        var failed = 0;

        // Tasks are awaited one at a time inside try, so a failed download is counted and the
        // remaining tasks are still awaited.
        foreach (var t in tasks)
        {
            try
            {
                await t;
                success++;
            }
            catch (Exception ex)
            {
                failed++;
                this.LogError($"DownloadLatestFilesAsync: a download failed. {ex.Message}");
            }
        }

        this.Log(
            $"DownloadLatestFilesAsync: completed. Success={success}, Failed={failed}, Total={queued}.");
    }

    /// <summary>
    /// Asks for a destination folder and, when one is chosen, runs the latest-file download from
    /// the picker's callback.
    /// </summary>
    private void DownloadLatestFiles()
    {
        this.Log($"Preparing to download the latest mobile video files...");

        var title = $"Select Destination Folder for Latest Mobile Video Downloads";
        var extensions = new[]
        {
            new ExtensionFilter("All Files", "*"),
            new ExtensionFilter("Video Files", "mp4")
        };

        // The callback is an async lambda with its own try/catch, since nothing else observes its
        // exceptions.
        StandaloneFileBrowser.OpenFolderPanelAsync(title, _prevDirectory, false, async directories =>
        {
            try
            {
                var destination = directories?.FirstOrDefault();
                if (!string.IsNullOrEmpty(destination))
                {
                    _prevDirectory = destination;
                    this.Log($"User selected destination folder: \"{destination}\"");
                    await DownloadLatestFilesAsync(destination, OnProgress);
                }
                else
                {
                    this.LogWarning(
                        $"DownloadLatestFiles: no valid destination folder selected (operation canceled by user).");
                }
            }
            catch (Exception ex)
            {
                this.LogError(
                    $"DownloadLatestFiles: unexpected error during folder selection or download. {ex.Message}");
            }
        });
    }

    /// <summary>
    /// Lists every video on every mobile device and downloads all of them into one folder. Lists
    /// are fetched device by device, and each device's downloads start as soon as its list arrives.
    /// </summary>
    private async Task DownloadAllFilesAsync(string destinationDirectory, ProgressEventHandler onProgress)
    {
        // Keyed by remote file name, so equal names from two devices share one entry.
        var progressByFile = new Dictionary<string, float>();
        var empty = new Empty();
        var tasks = new List<Task>();
        var batchFiles = new HashSet<string>();

        void Forward(string file, string status, float progress)
        {
            // Records the file's latest progress and passes the status straight through to the
            // caller's handler.
            progressByFile[file] = progress;
            onProgress?.Invoke(status, progress);
        }

        if (ServiceManager.Server == null)
        {
            this.LogError($"DownloadAllFilesAsync: Server instance is null. Cannot proceed.");
            return;
        }

        var devices = GetMobileDevices();
        if (devices.Length == 0)
        {
            this.LogWarning($"DownloadAllFilesAsync: No mobile devices detected.");
            return;
        }

        if (string.IsNullOrWhiteSpace(destinationDirectory))
        {
            this.LogWarning($"DownloadAllFilesAsync: Destination directory is empty or invalid.");
            return;
        }

        this.Log($"Starting download of all video files to \"{destinationDirectory}\"...");

        // For each device, get the file list and start a download task per file
        foreach (var device in devices)
        {
            this.Log($"Fetching video file list from {device.Descriptor.Name} ({device.EndPoint})...");
            // A failing list call throws out of the method, so later devices are not listed and
            // downloads already started are not awaited here.
            var allFilesResponse = await device.CameraClient.GetAllVideoFilesAsync(empty,
                cancellationToken: _cts.Token);

            if (allFilesResponse?.FileNames == null || allFilesResponse.FileNames.Count == 0)
            {
                this.Log($"No video files found on {device.Descriptor.Name}.");
                continue;
            }

            foreach (var file in allFilesResponse.FileNames)
            {
                // Each file gets an entry at 0 before its download begins.
                progressByFile[file] = 0f;
                this.Log($"Queued download from {device.Descriptor.Name}: \"{file}\"");

                // Capture local copies for closure
                var localDevice = device;
                var localFile = file;

                // Each download gets its own handler that tags progress with its file before
                // forwarding it.
                var downloadTask = DownloadFileAsync(
                    localDevice,
                    destinationDirectory,
                    localFile,
                    batchFiles,
                    (status, progress) => Forward(localFile, status, progress)
                );

                tasks.Add(downloadTask);
            }
        }

        this.Log($"All file downloads initiated.");
        // If any download fails, WhenAll rethrows after every task has finished, and the final log
        // line is skipped.
        await Task.WhenAll(tasks);
        this.Log($"{progressByFile.Count} file downloads successfully.");
    }

    private void DownloadAllFiles()
    {
        this.Log($"Preparing to download all mobile video files...");

        var title = $"Select Destination Folder for Mobile Video Downloads";
        var extensions = new[]
        {
            new ExtensionFilter("All Files", "*"),
            new ExtensionFilter("Video Files", "mp4")
        };

        StandaloneFileBrowser.OpenFolderPanelAsync(title, _prevDirectory, false, async directories =>
        {
            try
            {
                var destination = directories?.FirstOrDefault();
                if (!string.IsNullOrEmpty(destination))
                {
                    _prevDirectory = destination;
                    this.Log($"User selected destination folder: \"{destination}\"");
                    await DownloadAllFilesAsync(destination, OnProgress);
                }
                else
                {
                    this.LogWarning($"DownloadAllFiles: No valid destination folder selected. Operation canceled by user.");
                }
            }
            catch (Exception ex)
            {
                this.LogError($"DownloadAllFiles: Unexpected error during folder selection or download. {ex.Message}");
            }
        });
    }

    /// <summary>
    /// Deletes one remote video, identified by the same path stored in the latest map.
    /// </summary>
    private async Task DeleteFileAsync(Device device, string filename)
    {
        await device.CameraClient.DeleteVideoAsync(new StringMessage {Value = filename}, cancellationToken: _cts.Token);
    }

    /// <summary>
    /// Deletes each connected device's latest recording, starting all deletions before awaiting
    /// any; progress covers queueing in the first half and completion in the second.
    /// </summary>
    private async Task DeleteLatestFilesAsync(ProgressEventHandler onProgress)
    {
        if (_latestFilenameByDevice.Count == 0)
        {
            this.LogWarning("DeleteLatestFilesAsync: no latest files found to delete.");
            return;
        }

        var tasks = new List<Task>();
        var planned = _latestFilenameByDevice.ToArray();
        // Connected devices are compared by unique id, as in the latest-file download.
        var currentDevices = new HashSet<string>(GetMobileDevices().Select(d => d.Descriptor.GetUniqueId()));

        this.Log($"DeleteLatestFilesAsync: preparing to delete {planned.Length} file(s)...");

        for (var i =0; i < planned.Length ; i++)
        {
            var entry = planned[i];
            var device = entry.Key;
            var fullPath = entry.Value;
            var filename = Path.GetFileName(fullPath);

            if (!currentDevices.Contains(device.Descriptor.GetUniqueId()))
            {
                this.LogWarning($"DeleteLatestFilesAsync: device not connected anymore — skipping {device.Descriptor.Name}.");
                continue;
            }
            
            this.Log($"Queue delete: {device.Descriptor.Name} → \"{filename}\"");

            tasks.Add(DeleteFileAsync(device, fullPath));
            // Progress is based on the entry index, so skipped devices still use a step: with 4
            // entries the queue reports 0, 0.125, 0.25 and 0.375.
            onProgress?.Invoke($"Deleting \"{filename}\" from {device.Descriptor.Name}...", 0.5f * i / planned.Length);
        }

        this.Log($"DeleteLatestFilesAsync: deletion started.");
        
        // Awaited in start order; with 4 entries and every device connected, the second half
        // reports 0.5, 0.625, 0.75 and 0.875 before the final 1.
        for (var i = 0; i < tasks.Count; ++i)
        {
            await tasks[i];
            onProgress?.Invoke($"Deleting progress... ({i + 1}/{planned.Length})", 0.5f + 0.5f * i / planned.Length);
        }
        
        this.Log($"DeleteLatestFilesAsync: all deletions completed.");

        onProgress?.Invoke($"Deletion complete.", 1f);
    }

    /// <summary>
    /// Runs the deletion only from the dialog's confirm callback.
    /// </summary>
    private void DeleteLatestFiles()
    {
        MessageBox.Show("Delete Latest Videos",
            "This will permanently delete the latest recorded videos from all connected mobile devices.\n\nAre you sure you want to continue?",
            async _ => { await DeleteLatestFilesAsync(OnProgress); }, title: "<b>Delete</b>", cancelText: "<b>C</b>ancel",
            icon: MessageBox.Icons.Warning);
    }

    /// <summary>
    /// Asks each mobile device to delete all of its videos, one device at a time, counting failures
    /// and reporting progress after each device.
    /// </summary>
    private async Task DeleteAllFilesAsync(ProgressEventHandler onProgress)
    {
        if (ServiceManager.Server == null)
        {
            this.LogError($"DeleteAllFilesAsync: server is null — aborting.");
            return;
        }

        var devices = GetMobileDevices();
        if (devices.Length == 0)
        {
            this.LogWarning($"DeleteAllFilesAsync: no mobile devices detected.");
            return;
        }

        this.Log($"Deleting all video files from {devices.Length} device(s)...");

        onProgress?.Invoke($"Deleting video files from all devices...", 0);

        var done = 0;
        var failed = 0;

        // A device's failure is caught and counted, so the remaining devices are still processed.
        foreach (var device in devices)
        {
            try
            {
                await device.CameraClient.DeleteAllVideosAsync(new Empty(), cancellationToken: _cts.Token);
                this.Log($"Deleted all videos on {device.Descriptor.Name}.");
            }
            catch (Exception ex)
            {
                failed++;
                this.LogError($"DeleteAllFilesAsync: failed to delete videos on {device.Descriptor.Name}. {ex.Message}");
            }

            done++;
            // Failed devices also advance progress: with 3 devices the reports are 0.333, 0.667
            // and 1.
            onProgress?.Invoke($"Deleting... ({done}/{devices.Length})", done / (float)devices.Length);
        }

        if (failed == 0)
        {
            this.Log($"DeleteAllFilesAsync: completed successfully on all devices.");
        }
        else
        {
            this.LogWarning($"DeleteAllFilesAsync: completed with errors. Success={devices.Length - failed}, Failed={failed}.");
        }

        onProgress?.Invoke($"Deletion complete.", 1);
    }

    private void DeleteAllFiles()
    {
        MessageBox.Show("Delete All Mobile Videos",
            "This will permanently delete all recorded videos from every connected mobile device.\n\nAre you sure you want to continue?",
            async _ => { await DeleteAllFilesAsync(OnProgress); }, title: "<b>Delete All</b>", cancelText: "<b>C</b>ancel",
            icon: MessageBox.Icons.Warning);
    }

    /// <summary>
    /// Sends the stop command to every mobile device first, then waits for the replies in device
    /// order. Sending covers progress 0 to 0.5 and waiting covers 0.5 to 1; the first failed reply
    /// ends the method with its exception.
    /// </summary>
    private async Task StopRecordingAsync(ProgressEventHandler onProgress = null)
    {
        if (ServiceManager.Server == null)
        {
            this.LogError("Failed in StopRecordingAsync, server is null.");
            return;
        }

        var devices = GetMobileDevices();
        if (devices.Length == 0)
        {
            this.Log("No mobile devices found to stop recording.");
            return;
        }

        var tasks = new List<Task>();
        var totalDevices = devices.Length;

        // With 4 devices the send reports are 0, 0.125, 0.25 and 0.375.
        for (var i = 0; i < totalDevices; ++i)
        {
            var device = devices[i];
            onProgress?.Invoke($"{device.Descriptor.Name}: Sending stop command", (i / (float)totalDevices) * 0.5f);
            var task = device.CameraClient.StopRecordingAsync(new Empty(), cancellationToken: _cts.Token);
            // One task per device in device order, so tasks[i] below belongs to devices[i].
            tasks.Add(task.ResponseAsync);
        }

        onProgress?.Invoke($"All stop commands sent, waiting for confirmation", 0.5f);
        // Each reply is awaited in turn; the calls are already in flight, so one slow device does
        // not delay sending to the others.
        for (var i = 0; i < tasks.Count; ++i)
        {
            var device = devices[i];
            onProgress?.Invoke($"{device.Descriptor.Name}: Awaiting response", 0.5f + (i / (float)totalDevices) * 0.5f);
            await tasks[i];
        }

        onProgress?.Invoke($"All devices stopped recording", 1f);
        this.Log($"Stopped recording on {totalDevices} device(s).");
    }

    #endregion

    #region Scene Management

    /// <summary>
    /// The toolbar is shown only while at least one mobile device is present.
    /// </summary>
    private void UpdateToolbarVisibility()
    {
        Toolbar.SetGameObjectActive(GetMobileDevices().Any());
    }

    private void OnServer_OnRegistrationChanged(object sender, EventArgs e)
    {
        // Registration changes arrive on a worker thread; the toolbar is touched on the main thread.
        UnityThread.Invoke(UpdateToolbarVisibility);
    }

    /// <summary>
    /// Shows the toolbar state at once, then checks once per frame until a server exists before
    /// subscribing to registration changes and refreshing the toolbar.
    /// </summary>
    private IEnumerator WaitForServerAndSubscribe()
    {
        UpdateToolbarVisibility();

        // Wait until the server exists
        while (ServiceManager.Server == null)
            yield return null;

        ServiceManager.Server.OnRegistrationChanged += OnServer_OnRegistrationChanged;
        UpdateToolbarVisibility();
        this.Log("Server event subscription attached.");
    }

    /// <summary>
    /// Waits delaySeconds, then fades the progress bar's alpha from its current value to
    /// targetAlpha over 0.3 s and ends by snapping to the exact target.
    /// </summary>
    private IEnumerator AnimateProgressBarAlphaCoroutine(float targetAlpha, float delaySeconds = 0f)
    {
        // A fade-out is started with a 3 s delay, which keeps the final status visible before the
        // bar fades.
        yield return new WaitForSeconds(delaySeconds);
        
        var timer = new AnimationTimer(0.3f);
        var sourceAlpha = _progressBarCanvasGroup.alpha;
        
        _progressBarCanvasGroup.SetGameObjectActive(true);
        while (timer.IsRunning)
        {
            _progressBarCanvasGroup.alpha = Mathf.Lerp(sourceAlpha, targetAlpha, timer.SmoothFactor);
            yield return null;
        }

        _progressBarCanvasGroup.alpha = targetAlpha;
        // The bar stays active only when faded fully in; after a fade-out it is inactive, so the
        // next report fades it in again.
        _progressBarCanvasGroup.SetGameObjectActive(targetAlpha == 1);
    }

    /// <summary>
    /// Single progress sink for every operation. Calls from other threads are re-posted to the
    /// Unity thread, since the UI can only be changed there.
    /// </summary>
    private void OnProgress(string status, float progress)
    {
        if (UnityThread.InvokeRequired)
        {
            UnityThread.Invoke(() => { OnProgress(status, progress); });
            return;
        }

        // Fades the bar in when it is hidden; while it is visible, reports only update text and
        // value.
        if (!_progressBarCanvasGroup.gameObject.activeSelf)
        {
            StartCoroutine(AnimateProgressBarAlphaCoroutine(1, 0));
        }

        ProgressStatus.text = status;
        ProgressBar.Progress = progress;

        // Only an exact 1 starts the delayed fade-out; completion reports pass 1 or end at a count
        // ratio such as 3/3.
        if (progress == 1)
        {
            StartCoroutine(AnimateProgressBarAlphaCoroutine(0, 3));
        }
    }

    /// <summary>
    /// The request is built before the dialog opens, so the resolution selected on click is used.
    /// </summary>
    private void StartRecording()
    {
        var recordingRequest = GetStartRecordingRequest();
        // The first callback starts recording with the text typed in the dialog as the session
        // name; the second sets the toggle indicator's IsOn back to false.
        MessageBox.Show("Start Mobile Video Recording...", "Please enter a new session name:", async e =>
        {
            await StartRecordingAsync(e.InputFieldValue, recordingRequest, OnProgress);
        }, _ =>
        {
            ToggleRecordingButton.GetComponent<ServiceIndicator>().IsOn = false;
        }, "Take", true, "<b>R</b>ecord", "<b>C</b>ancel");
    }

    /// <summary>
    /// async void so it can be the indicator's OnDeactivated listener.
    /// </summary>
    private async void StopRecording()
    {
        await StopRecordingAsync(OnProgress);
    }

    #endregion

    #region Unity Lifecycle

    /// <summary>
    /// Turns off auto exposure and sends the current exposure time and sensitivity to every mobile
    /// device, reporting one progress step per call.
    /// </summary>
    private async Task SetExposureValuesAsync(ProgressEventHandler onProgress)
    {
        var devices = GetMobileDevices();
        if (devices.Length == 0)
        {
            this.LogWarning("SetExposureValuesAsync: no mobile devices found.");
            return;
        }

        var autoExposure = new BoolMessage
        {
            Value = false
        };

        var exposureTime = new Int64Message
        {
            Value = _sensorExposureTimeNS,
        };

        var sensitivity = new Int32Message
        {
            Value = _sensorSensitivity,
        };

        this.Log(
            $"Applying exposure: AE=false, Exposure={_sensorExposureTimeNS} ns, ISO={_sensorSensitivity} (devices={devices.Length})");

        // 3 calls per device
        var tasks = new List<Task>(devices.Length * 3);
        // All three calls for every device are started before any is awaited.
        foreach (var device in devices)
        {
            tasks.Add(device.CameraClient.SetAutoExposureEnabledAsync(autoExposure,
                cancellationToken: _cts.Token).ResponseAsync);
            tasks.Add(device.CameraClient
                .SetSensorExposureTimeAsync(exposureTime, cancellationToken: _cts.Token).ResponseAsync);
            tasks.Add(device.CameraClient
                .SetSensorSensitivityAsync(sensitivity, cancellationToken: _cts.Token).ResponseAsync);
        }

        var completed = 0;
        var total = tasks.Count;
        onProgress?.Invoke("Setting exposure on devices…", 0f);

        // Awaited in start order. The finally block advances progress even for a failed call, but
        // that failure then leaves the method and later calls are not awaited.
        foreach (var t in tasks)
        {
            try
            {
                await t;
            }
            finally
            {
                // With 2 devices there are 6 calls, so the reports go 1/6 to 6/6 and the last one,
                // 1, starts the fade-out.
                completed++;
                onProgress?.Invoke($"Setting exposure… ({completed}/{total})", completed / (float)total);
            }
        }

        this.Log($"SetExposureValuesAsync: exposure settings applied to all devices.");
    }

    /// <summary>
    /// Stores the exposure time, derives the sensitivity from it, shows the time in milliseconds on
    /// the button and input field, and sends both values to the devices without waiting.
    /// </summary>
    private void SetSensorExposureTime(long sensorExposureTimeNS)
    {
        _sensorExposureTimeNS = sensorExposureTimeNS;
        var low = LowSensorExposureTimeNS;
        var high = HighSensorExposureTimeNS;
        // Position of the exposure between the low and high constants: 65000 ns gives (65000 -
        // 30000) / 70000 = 0.5.
        var t = (sensorExposureTimeNS - (double)low) / (high - low);
        // Mathf.Lerp clamps its factor to 0..1, so 0.5 gives 80016, exposures under 30000 ns give
        // 32 and exposures over 100000 ns give 160000.
        _sensorSensitivity = (int)Mathf.Lerp(LowSensorSensitivity, HighSensorSensitivity, (float)t);
        // Nanoseconds to milliseconds with three decimals: 100000 ns shows as "0.100".
        var exposureText = (_sensorExposureTimeNS / 1e6).ToString("N3");
        ExposureButton.SetAllTexts(exposureText);
        ExposureInputField.text = exposureText;
        // The task is discarded, so a failure stays on the task and is only seen through its
        // progress reports.
        _ = SetExposureValuesAsync(OnProgress);
    }

    /// <summary>
    /// The field holds milliseconds, matching the text SetSensorExposureTime writes back.
    /// </summary>
    private void ExposureInputField_onEndEdit(string s)
    {
        if (float.TryParse(s, out var f))
        {
            // Milliseconds to nanoseconds: "0.065" becomes 65000 ns.
            SetSensorExposureTime((long)Math.Round(f*1e6));
        }
        else
        {
            // On bad input the current value is applied again, which rewrites the field with the
            // valid value and resends the settings.
            SetSensorExposureTime(_sensorExposureTimeNS);
            this.LogError($"Could not parse exposure value {s}.");
        }
    }

    /// <summary>
    /// Connects every button and the record toggle to its handler once.
    /// </summary>
    private void Start()
    {
        // When the field check fails, no listener is attached and the toolbar controls do nothing.
        if (!this.AreAllFieldsAssigned()) return;

        StartTimeSyncButton.onClick.AddListener(StartTimeSyncButton_OnClick);

        var startRecordingIndicator = ToggleRecordingButton.GetComponent<ServiceIndicator>();
        startRecordingIndicator.OnActivated.AddListener(StartRecording);
        startRecordingIndicator.OnDeactivated.AddListener(StopRecording);

        ExposureInputField.onEndEdit.AddListener(ExposureInputField_onEndEdit);
        LowExposureButton.onClick.AddListener(() => { SetSensorExposureTime(LowSensorExposureTimeNS); });
        HighExposureButton.onClick.AddListener(() => { SetSensorExposureTime(HighSensorExposureTimeNS); });

        DownloadLatestFilesButton.onClick.AddListener(DownloadLatestFiles);
        DownloadAllFilesButton.onClick.AddListener(DownloadAllFiles);
        DeleteLatestFilesButton.onClick.AddListener(DeleteLatestFiles);
        DeleteAllFilesButton.onClick.AddListener(DeleteAllFiles);
    }

    /// <summary>
    /// Prepares the progress bar as hidden and waits for the server in a coroutine, since the
    /// server may not exist yet.
    /// </summary>
    private void OnEnable()
    {
        // Create a fresh CTS for this enable cycle to avoid using a disposed one
        _cts = new CancellationTokenSource();
        // GetComponentInParent also checks ProgressBar's own GameObject before its parents.
        _progressBarCanvasGroup = ProgressBar.GetComponentInParent<CanvasGroup>();
        _progressBarCanvasGroup.SetGameObjectActive(false);
        StartCoroutine(WaitForServerAndSubscribe());
    }

    /// <summary>
    /// Stops coroutines, unsubscribes from the server, stops recording on all devices, and only
    /// then cancels the token from this enable cycle.
    /// </summary>
    private async void OnDisable()
    {
        // Captured before the await, so the source cancelled below is this cycle's one even if
        // OnEnable replaces _cts in the meantime.
        var cts = _cts;

        StopAllCoroutines();

        if (ServiceManager.Server != null)
            ServiceManager.Server.OnRegistrationChanged -= OnServer_OnRegistrationChanged;

        try
        {
            // StopRecordingAsync reads _cts before its first await, so the stop calls use a token
            // that is not cancelled yet.
            await StopRecordingAsync();
        }
        finally
        {
            // Cancelling in finally ends every other call still using this token, whether the stop
            // succeeded or threw.
            if (!cts.IsCancellationRequested)
                cts.Cancel();
        }
    }
    #endregion
}
