/*
 * Plays back one recorded camera as a sequence of JPEG frames on disk and exposes its calibration
 * through ICamera. Initialize must run first: it stores the calibration and derives the id, the
 * ip, the matrices and the fields of view from the file path and that calibration.
 * StartStreamingAsync lazily creates a single VideoCameraStream, updates its settings and restarts
 * StreamCoroutine. The coroutine maps PlaybackManager's playback time to a frame number, loads
 * that JPEG through UnityWebRequestTexture and swaps it in as the stream's texture.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Playback;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;
using Matrix4x4 = UnityEngine.Matrix4x4;
using Object = UnityEngine.Object;
using Extensions = OBDALIO.Unity.SDK.Extensions;

[RequireComponent(typeof(VideoPlayer))]
public class VideoCamera : MonoBehaviour, ICamera
{
    private VideoPlayer _player;
    private Texture2D _videoTexture;
    private string _videoFilePath;
    private string _jpgSequencePath;
    public string Id { get; private set; }
    public string Ip { get; private set; }
    public string Endpoint { get; private set; }
    public CameraTypes Type => CameraTypes.AR51Vision;
    /// <summary>
    /// Width and Height read straight from the calibration, so both are zero until Initialize has
    /// run.
    /// </summary>
    public int Width => _calibrationInfo.width;
    public int Height => _calibrationInfo.height;
    public float AspectRatio { get; private set; }
    public int FrameRate { get; set; }
    public Matrix4x4 Extrinsic { get; private set; }
    public Matrix4x4 Intrinsic { get; private set; }
    public Matrix4x4 LocalToWorld { get; private set; }
    public float VerticalFOV { get; private set; }
    public float HorizontalFOV { get; private set; }
    public bool Exclude { get; private set; }
    public float[] DistortionCoefficient { get; private set; }
    public bool IsVerboseLog { get; set; }

    private VideoCameraProvider.CalibrationInfo _calibrationInfo;

    public void Initialize(
        string videoFilePath,
        VideoCameraProvider.CalibrationInfo calibrationInfo,
        bool isVerboseLog)
    {
        _videoFilePath = videoFilePath;
        // The path is treated as a directory, so its parent is the folder holding the video file.
        // For example, /data/session/h264/cam1.mp4 gives /data/session/h264, and frames are then
        // read from /data/session/h264/cam1/frame_000001.jpg.
        _jpgSequencePath = new DirectoryInfo(_videoFilePath).Parent.FullName;
        _calibrationInfo = calibrationInfo;

        // The float cast avoids integer division; for example, 1920/1080 gives about 1.778.
        AspectRatio = (float)Width / Height;
        // Default rate; VideoCameraProvider.Load overwrites it right after Initialize.
        FrameRate = 120;
        IsVerboseLog = isVerboseLog;

        Id = Path.GetFileNameWithoutExtension(videoFilePath);
        // For /data/session/h264/cam1.mp4, Id is "cam1". GetDirectoryName gives
        // /data/session/h264, and its parent's name is "session", which becomes Ip and Endpoint.
        Ip = new DirectoryInfo(Path.GetDirectoryName(videoFilePath)).Parent.Name;
        Endpoint = Ip;
        Intrinsic = calibrationInfo.GetIntrinsic();
        Extrinsic = calibrationInfo.GetExtrinsic();
        // Inverse of the extrinsic, so it maps in the opposite direction from Extrinsic.
        LocalToWorld = Extrinsic.inverse;
        VerticalFOV = calibrationInfo.GetVerticalFOV();
        HorizontalFOV = calibrationInfo.GetHorizontalFOV();
        DistortionCoefficient = calibrationInfo.dist_coeff.ToArray();
    }

    /// <summary>
    /// No rotation happens; the task is already complete.
    /// </summary>
    public Task Rotate180Async(CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task<bool> GetExcludeAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(Exclude);
    }

    public Task SetExcludeAsync(bool exclude, CancellationToken cancellationToken = default)
    {
        // The assignment expression yields the new value, so the flag is stored and returned in
        // one step.
        return Task.FromResult(Exclude = exclude);
    }

    private VideoCameraStream _videoCameraStream;

    public Task<ICameraStream> StartStreamingAsync(
        int width, int height, int frameRate, int quality,
        CancellationToken cancellationToken = default)
    {
        // Created once and reused; later calls only overwrite the stream's settings. The
        // placeholder texture is sized Width×Height from the calibration.
        if (_videoCameraStream == null)
        {
            if (_videoTexture == null)
            {
                _videoTexture = new Texture2D(Width, Height);
            }

            _videoCameraStream = new VideoCameraStream(this, _player);
            _videoCameraStream.Texture = _videoTexture;
        }

        _videoCameraStream.Width = width;
        _videoCameraStream.Height = height;
        _videoCameraStream.Quality = quality;
        _videoCameraStream.FrameRate = frameRate;
        _videoCameraStream.IsStreaming = true;

        // Stopping all coroutines first keeps a single StreamCoroutine running even when streaming
        // is started repeatedly.
        StopAllCoroutines();
        StartCoroutine(StreamCoroutine());

        return Task.FromResult<ICameraStream>(_videoCameraStream);
    }

    void Start()
    {
        _player = GetComponent<VideoPlayer>();
    }

    private int _currentFrame;

    private IEnumerator StreamCoroutine()
    {
        // Ends once Stop sets IsStreaming to false, or if no stream exists.
        while (_videoCameraStream?.IsStreaming == true)
        {
            // Frame numbers are one-based. At 120 fps and 0.5 s of playback, round(60) + 1 = 61,
            // which reads frame_000061.jpg.
            var currentFrame = Mathf.RoundToInt((float)(FrameRate * PlaybackManager.Instance._timeSeconds)) + 1;

            // Same frame as last time: wait one Unity frame without reloading, so paused playback
            // loads nothing.
            if (_currentFrame == currentFrame)
            {
                yield return null;
                continue;
            }

            _currentFrame = currentFrame;
            var currentFrameFileName = string.Format("frame_{0:000000}.jpg", _currentFrame);
            var filename = Path.Combine(_jpgSequencePath, Id, currentFrameFileName);
            // _currentFrame is already updated here, so a missing file is warned about once per
            // frame number, not on every Unity frame.
            if (!File.Exists(filename))
            {
                this.LogWarning("File does not exist: " + filename);
                yield return null;
                continue;
            }

            var filenameUri = "file://" + filename;
            var stopwatch = Stopwatch.StartNew();
            using (var unityWebRequest = UnityWebRequestTexture.GetTexture(filenameUri))
            {
                if (IsVerboseLog) this.Log($"UnityWebRequest for frame: {_currentFrame}: {stopwatch.Elapsed.TotalMilliseconds:N2}");
                stopwatch.Restart();
                yield return unityWebRequest.SendWebRequest();
                if (IsVerboseLog) this.Log($"SendWebRequest for frame: {_currentFrame}: {stopwatch.Elapsed.TotalMilliseconds:N2}");
                stopwatch.Restart();
                if (unityWebRequest.result == UnityWebRequest.Result.Success)
                {
                    // The previous texture, including the first placeholder, is destroyed before
                    // it is replaced so each loaded frame is freed.
                    if (_videoCameraStream.Texture)
                    {
                        Destroy(_videoCameraStream.Texture);
                    }

                    _videoCameraStream.Texture = DownloadHandlerTexture.GetContent(unityWebRequest);
                }
                else
                {
                    // On failure the previous frame's texture stays on the stream.
                    this.LogError("Failed to load texture: " + unityWebRequest.error);
                }

                if (IsVerboseLog) this.Log($"result ==UnityWebRequest.Result.Success: {stopwatch.Elapsed.TotalMilliseconds:N2}");
            }
        }
    }
}
