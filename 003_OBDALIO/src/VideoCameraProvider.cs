/*
 * Supplies VideoCamera objects built from a recording folder as an ICameraProvider for the camera
 * visualization. Start creates a "VideoCameras" parent and, once PlaybackManager exists,
 * subscribes to animation changes. Each change clears the cameras. If the animation name lies two
 * levels below a folder holding calibration and video subfolders, Load builds one VideoCamera per
 * calibration JSON and this provider becomes the controller's override. Otherwise the override is
 * cleared. Every change sets _isDirty, so WaitForUpdate reports true until GetCamerasAsync clears
 * the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Playback;
using OBDALIO.Unity.SDK.Recorder;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using UnityEngine;
using UnityEngine.Video;
using Animation = OBDALIO.Unity.SDK.Recorder.Animation;
using Matrix4x4 = UnityEngine.Matrix4x4;
using Object = UnityEngine.Object;
using Extensions = OBDALIO.Unity.SDK.Extensions;

[RequireComponent(typeof(CameraVisulizationContorller))]
public class VideoCameraProvider : MonoBehaviour, ICameraProvider
{
    private string _currentRootPath;
    private GameObject _videoCamerasParent;
    private VideoCamera[] _cameras;

    /// <summary>
    /// Filled by Reset when the component is added or reset in the editor.
    /// </summary>
    [SerializeField] private CameraVisulizationContorller _cameraVisualizationController;

    /// <summary>
    /// Rounded and copied into each camera's FrameRate, replacing the 120 set by Initialize.
    /// </summary>
    public float FrameRate = 120f;
    public bool IsVerboseLog;

    private void Reset()
    {
        _cameraVisualizationController = GetComponent<CameraVisulizationContorller>();
    }

    /// <summary>
    /// Clears the dirty flag so the next WaitForUpdate waits for a new animation change. The array
    /// is null until the first change or Load.
    /// </summary>
    public Task<ICamera[]> GetCamerasAsync(CancellationToken cancellationToken = default)
    {
        _isDirty = false;
        var cameras = _cameras as ICamera[];
        return Task.FromResult(cameras);
    }

    private bool _isDirty;

    /// <summary>
    /// Polls the flag about once per millisecond. waitedMS counts loop passes rather than measured
    /// time, and Task.Delay(1) often takes longer, so the real wait can exceed the timeout.
    /// Cancellation during the delay surfaces as a TaskCanceledException rather than a false
    /// result.
    /// </summary>
    public async Task<bool> WaitForUpdate(
        CancellationToken cancellationToken = default,
        float millisecondsTimeout = float.MaxValue)
    {
        var waitedMS = 0;
        while (waitedMS < millisecondsTimeout && !_isDirty && !cancellationToken.IsCancellationRequested)
        {
            waitedMS++;
            await Task.Delay(1, cancellationToken);
        }

        return _isDirty;
    }

    /// <summary>
    /// Field initializers assign this same array instance to R, t and t_world of every new
    /// CalibrationInfo until Parse replaces them.
    /// </summary>
    private static float[][] Identity =
    {
        new float[] { 1, 0, 0, 0 },
        new float[] { 0, 1, 0, 0 },
        new float[] { 0, 0, 1, 0 },
        new float[] { 0, 0, 0, 1 }
    };

    [Serializable]
    public class CalibrationInfo
    {
        /// <summary>
        /// Default intrinsic rows: unit focal lengths and a principal point at 0.5, 0.5.
        /// </summary>
        public float[][] K =
        {
            new float[] { 1, 0, 0.5f, 0 },
            new float[] { 0, 1, 0.5f, 0 },
            new float[] { 0, 0, 1, 0 },
            new float[] { 0, 0, 0, 1 },
        };

        public float[] dist_coeff;
        public string model;
        public int width;
        public int height;
        public string manufacture;
        public float[][] R = Identity;
        public float[][] t = Identity;
        public float[][] t_world = Identity;
        public string serial_number;
        public string camera_name;
        public float Quality;
        public string calibration_date;

        /// <summary>
        /// Every key read through the Fields indexer must be present, because a missing one throws.
        /// Quality falls back to 0, and a missing calibration_date only logs a warning. JSON
        /// numbers arrive as doubles and are cast to int or float.
        /// </summary>
        public static CalibrationInfo Parse(string json)
        {
            var jsonParser = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));
            Struct calibInfo = jsonParser.Parse<Struct>(json);

            var info = new CalibrationInfo();

            info.K = ConvertToJaggedArray(calibInfo.Fields["K"].ListValue);
            info.dist_coeff = ConvertToFloatArray(calibInfo.Fields["dist_coeff"].ListValue);
            info.model = calibInfo.Fields["model"].StringValue;
            info.width = (int)calibInfo.Fields["width"].NumberValue;
            info.height = (int)calibInfo.Fields["height"].NumberValue;
            info.manufacture = calibInfo.Fields["manufacture"].StringValue;
            info.R = ConvertToJaggedArray(calibInfo.Fields["R"].ListValue);
            info.t = ConvertToJaggedArray(calibInfo.Fields["t"].ListValue);
            info.t_world = ConvertToJaggedArray(calibInfo.Fields["t_world"].ListValue);
            info.serial_number = calibInfo.Fields["serial_number"].StringValue;
            info.camera_name = calibInfo.Fields["camera_name"].StringValue;
            info.Quality = calibInfo.Fields.ContainsKey("Quality") ? (float)calibInfo.Fields["Quality"].NumberValue : 0.0f;
            if (calibInfo.Fields.TryGetValue("calibration_date", out var date))
            {
                info.calibration_date = date.StringValue;
            }
            else
            {
                Debug.LogWarning(info.serial_number + " has missing calibration_date");
            }
            return info;
        }

        /// <summary>
        /// A nested list becomes one row, and a bare number becomes a one-element row. For example,
        /// [[1,2],[3,4]] stays two rows, while [5,6,7] becomes [[5],[6],[7]]. This is why
        /// GetExtrinsic can read t[i][0] from either shape.
        /// </summary>
        private static float[][] ConvertToJaggedArray(ListValue listValue)
        {
            var jaggedArray = new List<float[]>();

            foreach (var value in listValue.Values)
            {
                var innerArray = new List<float>();
                if (value.ListValue?.Values is { } innerListValue)
                {
                    foreach (var innerValue in innerListValue)
                    {
                        innerArray.Add((float)innerValue.NumberValue);
                    }
                }
                else
                {
                    innerArray.Add((float)value.NumberValue);
                }

                jaggedArray.Add(innerArray.ToArray());
            }

            return jaggedArray.ToArray();
        }

        private static float[] ConvertToFloatArray(ListValue listValue)
        {
            var floatArray = new List<float>();

            foreach (var value in listValue.Values)
            {
                floatArray.Add((float)value.NumberValue);
            }

            return floatArray.ToArray();
        }

        public static CalibrationInfo Load(string jsonPath)
        {
            var content = File.ReadAllText(jsonPath); ;
            return Parse(content);
        }

        /// <summary>
        /// FOV = 2·atan(size / (2·focal)) converted to degrees. For example, height 1080 and fy 540
        /// give atan(1) = 45°, so the result is 90°.
        /// </summary>
        public float GetVerticalFOV()
        {
            var K = GetIntrinsic();
            var fy = K[1, 1];
            var verticalFOVRadians = 2f * (Mathf.Atan(height / fy / 2f));
            var verticalFOVDegrees = 57.2957795f * verticalFOVRadians;
            return verticalFOVDegrees;
        }

        public float GetHorizontalFOV()
        {
            var K = GetIntrinsic();
            var fx = K[0, 0];
            var horizontalFOVRadians = 2f * (Mathf.Atan(width / fx / 2f));
            var horizontalFOVDegrees = 57.2957795f * horizontalFOVRadians;
            return horizontalFOVDegrees;
        }

        /// <summary>
        /// Places fx, fy, cx and cy in the top-left 3×3 of an identity 4×4. K[0][1] is not copied.
        /// </summary>
        public Matrix4x4 GetIntrinsic()
        {
            var mat33 = Matrix4x4.identity;
            mat33[0, 0] = K[0][0];
            mat33[1, 1] = K[1][1];
            mat33[0, 2] = K[0][2];
            mat33[1, 2] = K[1][2];
            mat33[2, 2] = 1;
            return mat33;
        }

        /// <summary>
        /// Puts R in the upper-left 3×3 and t as the fourth column. The loop then negates the first
        /// row and first column, and [0,0] is flipped twice so it keeps its sign. The final 180°
        /// rotation about z negates the first two rows.
        /// </summary>
        public Matrix4x4 GetExtrinsic()
        {
            var extrinsic = Matrix4x4.identity;
            for (var row = 0; row < 3; row++)
            {
                for (var col = 0; col < 3; col++)
                {
                    extrinsic[row, col] = R[row][col];
                }
            }

            extrinsic[0, 3] = t[0][0];
            extrinsic[1, 3] = t[1][0];
            extrinsic[2, 3] = t[2][0];

            for (int col = 0; col < 4; col++)
            {
                extrinsic[0, col] = -extrinsic[0, col];
                extrinsic[col, 0] = -extrinsic[col, 0];
            }

            return Matrix4x4.Rotate(Quaternion.AngleAxis(180f, Vector3.forward)) * (extrinsic);
        }
    }

    public void Load(string path)
    {
        var calibrationDirInfo = GetCalibrationDirInfo(path);
        var videoDirInfo = GetVideoDirInfo(path);

        var calibrationInfos = calibrationDirInfo.GetFiles("*.json");

        _cameras = new VideoCamera[calibrationInfos.Length];

        _videoCamerasParent.transform.DestroyChildren();

        var videoPlayer = GetComponent<VideoPlayer>();
        for (var i = 0; i < calibrationInfos.Length; i++)
        {
            var jsonPath = calibrationInfos[i];
            var calibrationInfo = CalibrationInfo.Load(jsonPath.FullName);

            var videoFilePath = Path.Combine(videoDirInfo.FullName, Path.GetFileNameWithoutExtension(jsonPath.Name) + ".mp4");
            // The object name is set after Initialize because Id is derived there.
            var go = new GameObject("", typeof(VideoPlayer), typeof(VideoCamera));
            go.transform.SetParent(_videoCamerasParent.transform);
            _cameras[i] = go.GetComponent<VideoCamera>();
            _cameras[i].Initialize(videoFilePath, calibrationInfo, IsVerboseLog);
            _cameras[i].FrameRate = Mathf.RoundToInt(FrameRate);
            go.name = _cameras[i].Id;
        }
    }

    private DirectoryInfo GetCalibrationDirInfo(string path)
    {
        return new DirectoryInfo(Path.Combine(path, "calibration"));
    }

    private DirectoryInfo GetVideoDirInfo(string path)
    {
        var h264DirInfo = new DirectoryInfo(Path.Combine(path, "h264"));
        var h265DirInfo = new DirectoryInfo(Path.Combine(path, "h265"));
        // h264 wins when present. Otherwise the h265 info is returned even if that folder does not
        // exist, so callers check Exists.
        return h264DirInfo.Exists ? h264DirInfo : h265DirInfo;
    }

    /// <summary>
    /// Runs as a coroutine so subscribing can wait until a PlaybackManager exists. The parent
    /// created here is what OnAnimationChanged checks before doing any work.
    /// </summary>
    IEnumerator Start()
    {
        if (!_videoCamerasParent)
        {
            _videoCamerasParent = new GameObject("VideoCameras");
            _videoCamerasParent.transform.SetParent(transform);
        }

        if (!PlaybackManager.Instance)
        {
            yield return new WaitUntil(() => PlaybackManager.Instance);
        }

        PlaybackManager.Instance.OnAnimationChanged += OnAnimationChanged;
    }

    void OnDestroy()
    {
        // The manager may be gone first when the scene closes.
        if (PlaybackManager.Instance)
            PlaybackManager.Instance.OnAnimationChanged -= OnAnimationChanged;
    }

    /// <summary>
    /// The recording folder is the grandparent of path. For example, /data/session/anims/take1
    /// gives /data/session. The result is true only if both a video folder and a calibration folder
    /// exist there.
    /// </summary>
    private bool IsRecordingFolder(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }
        var recordingDirectory = new DirectoryInfo(path).Parent?.Parent;
        if (recordingDirectory == null)
        {
            return false;
        }
        var h264DirInfo = GetVideoDirInfo(recordingDirectory?.FullName);
        var calibrationDirInfo = GetCalibrationDirInfo(recordingDirectory?.FullName);
        return h264DirInfo.Exists && calibrationDirInfo.Exists;
    }

    private void OnAnimationChanged(object sender, (Animation oldAnimation, Animation newAnimation) e)
    {
        // Stored even when the early return below skips loading.
        _currentRootPath = e.newAnimation?.Name;

        if (!_videoCamerasParent)
        {
            return;
        }

        _videoCamerasParent.transform.DestroyChildren();
        // Reset to an empty array so a non-recording animation yields no cameras instead of the
        // previous ones.
        _cameras = new VideoCamera[0];

        this.Log("Examining recording folder for video and calibration files in: " + _currentRootPath);
        if (IsRecordingFolder(_currentRootPath))
        {
            this.Log("Recording video & calibration files found in: " + _currentRootPath);
            var recordingDirectory = new DirectoryInfo(_currentRootPath).Parent.Parent;
            Load(recordingDirectory.FullName);
            _cameraVisualizationController.OverrideCameraProvider = this;
        }
        else
        {
            this.Log("Recording video & calibration files NOT found in: " + _currentRootPath);
            _cameraVisualizationController.OverrideCameraProvider = null;
        }

        // Set in both branches, so any animation change wakes WaitForUpdate.
        _isDirty = true;
    }
}
