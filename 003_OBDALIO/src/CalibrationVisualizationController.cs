using OBDALIO;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using static OBDALIO.GRPC.CVS.Calibration;
using Debug = UnityEngine.Debug;
using Empty = OBDALIO.Core.Empty;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// A simple "client' implementation that streams the server CalibrationVisualizer and matches the messages to the client visulization.
/// </summary>
public partial class CalibrationVisualizationController : MonoBehaviour
{
    /// <summary>
    /// Gets the current scaling parameter.
    /// </summary>
    public float Scale => ScaleSlider.value;

    /// <summary>
    /// Connects to the CalibrationService.
    /// </summary>
    /// <param name="ip"></param>
    /// <param name="port"></param>
    private void Connect(string ip, int port)
    {
        // Create cancellation token for the verification loop.
        _cts = new CancellationTokenSource();

        // Connect to the service.
        var ep = $"{ip}:{port}";
        // The channel uses no transport security.
        Debug.Log($"{GetType().Name} is connecting to calibration service on {ep}");
        _channel = new Channel(ep, ChannelCredentials.Insecure);
        _client = new CalibrationClient(_channel);
        // The stream is opened here, and reads happen on a background task that fills
        // _calibrationMessages.
        _stream = _client.GetVisualization(new Empty());
        _isConnected = true;

        // Start read loop and dispatch to as a processing job.
        Task.Run(ReadCalibrationVisualizationMessagesLoop);
    }

    /// <summary>
    /// Disconnect from the calibration service.
    /// </summary>
    private void Disconnect()
    {
        // Hide visualization.
        _isConnected = false;
        HideVisualizations();
        if (_channel != null)
        {
            // Cancelling the token ends the read loop before the channel shuts down.
            _cts.Cancel();
            _channel?.ShutdownAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    UnityThread.Log.Error($"{GetType().Name}: Failed shuting down channel for calibration-visualization client"); // log error
                }
            });
        }
        // Runs one frame of Update so the visuals hide right away when not connected.
        Update();
    }
    
    /// <summary>
    /// Called when the view is enabled and subscribes to server registration changes.
    /// </summary>
    private void OnEnable()
    {
        // Check if fields are assighned correctly.
        if (!this.AreFieldsAssigned(nameof(Indicator), nameof(ProgressDialog), nameof(ProgressBar), nameof(QualityBar), nameof(CalibrationText), nameof(ReprojectionErrorText),
            nameof(ScaleSlider)))
        {
            return;
        }

        // Subscribe to server changes and invoke an initial check.
        ServiceManager.Instance.OnRegistrationChanged += OnRegistrationChanged;
        // Runs once right away so a service registered before enable is picked up.
        OnRegistrationChanged(ServiceManager.Server, System.EventArgs.Empty);
    }

    /// <summary>
    /// Called when the view is disabled and unsubscribes to server registration changes.
    /// </summary>
    private void OnDisable()
    {
        ServiceManager.Instance.OnRegistrationChanged -= OnRegistrationChanged; // unsubscribe from service registrations
        // Hide visualization if disconnenct
        if (_isConnected)
        {
            Disconnect();
        }
    }

    /// <summary>
    /// Called when the server registration has changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnRegistrationChanged(object sender, System.EventArgs e)
    {
        if (ServiceManager.Server == null)
        {
            return;
        }
        // Check if the calibration service is registered.
        var calibServiceComponenet = ServiceManager.Server?.FindService("CalibrationService");
        // Connecting and disconnecting touch Unity objects, so they run on the main thread.
        UnityThread.Invoke(() =>
        {
            // Disconnect if the calibration service is not available.
            if (_isConnected && calibServiceComponenet == null)
            {
                Disconnect();
            }
            // Connect if not connected and the calibration service is available.
            if (!_isConnected && calibServiceComponenet != null)
            {
                Connect(calibServiceComponenet.Ip, calibServiceComponenet.Port);
            }
        });
    }

    /// <summary>
    /// Gets a specific point cloud by ID and creates it if it doesn't exist.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private PointCloud GetPointCloud(string id)
    {
        PointCloud pc;
        if (!_pcById.TryGetValue(id, out pc))
        {
            // Point clouds are created on first use of an id and parented under this controller at
            // its origin.
            pc = _pcById[id] = Instantiate(pointCloud, transform);
            pc.name = id;
            pc.transform.localPosition = Vector3.zero;
            pc.transform.localRotation = Quaternion.identity;
        }
        return pc;
    }

    /// <summary>
    /// Hides all pint clouds.
    /// </summary>
    private void HideVisualizations()
    {
        ClearPointClouds();
        ProgressBar.Progress = 0;
        QualityBar.Progress = 0;
        CalibrationText.text = "Calibration...";
        ReprojectionErrorText.text = "Reprojection error: Unknown";
        Indicator.SetActive(false);
    }

    /// <summary>
    /// Clears all point clouds and their GameObjects.
    /// </summary>
    private void ClearPointClouds()
    {
        foreach (var kv in _pcById)
        {
            Destroy(kv.Value.gameObject);
        }
        _pcById.Clear();
    }

    /// <summary>
    /// Called once per frame to update the visualization.
    /// </summary>
    private void Update()
    {
        // Inqueue debug messages if enabled.
        if (IsShowDebugCloud)
        {
            // Debug messages are queued even while disconnected, but they are only drained while
            // connected.
            _calibrationMessages.Enqueue(GetDebugMessage());
        }
        
        // Hide if disconnected.
        if (!_isConnected)
        {
            HideVisualizations();
            return;
        }

        // Start timer to limit processing time.
        var sw = Stopwatch.StartNew();
        // Draining is capped at about one 60 Hz frame of time; leftover messages wait for the next
        // frame.
        while (sw.Elapsed.TotalSeconds < (1.0f / 60.0f) && _calibrationMessages.TryDequeue(out var msg))
        {
            // Update progress dialog.
            if (!string.IsNullOrEmpty(msg.Title))
            {
                ProgressDialog.Show(msg.Title, msg.Message, (float)msg.Progress);
                _isProgressBarVisible = true;
            }
            // Hide if we have one before.
            else if (_isProgressBarVisible)
            {
                ProgressDialog.Hide();
                _isProgressBarVisible = false;
            }

            // A message with mode Idle means calibration has ended and every visual is cleared.
            if (msg.Mode != CalibrationModes.Idle)
            {
                // Render the point cloud of all cameras.
                RefreshPointClouds(msg);

                // Show the indicator while visualization is required.
                Indicator.SetActive(true);

                // Display the configuration progress.
                ProgressBar.Progress = (float)msg.Progress;

                // Display the reconfiguration error.
                QualityBar.Progress = (float)msg.Quality;
                ReprojectionErrorText.text = $"Reprojection error: {msg.ReprojectionError:N2}";

                // Get the configuration mode and display it.
                switch (msg.Mode)
                {
                    case CalibrationModes.Tracking:
                        CalibrationText.text = "Camera Calibration...";
                        break;
                    case CalibrationModes.DeviceCalibration:
                        CalibrationText.text = "Device Calibration...";
                        break;
                }
                continue;
            }
            // Hide the indicator when done configuring.
            HideVisualizations();
        }
    }

    /// <summary>
    /// Loop function that reads visualization messages from the grpc stream and adds it for eaier rendering.
    /// </summary>
    /// <returns></returns>
    private async void ReadCalibrationVisualizationMessagesLoop()
    {
        UnityThread.Log.Info("Calibration Visualization: Starting read vis loop.");

        // Get calibration visualization messages while available; a cancelled or broken stream ends the loop.
        var cts = _cts;
        var stream = _stream;
        try
        {
            while (!cts.IsCancellationRequested && await stream.ResponseStream.MoveNext(cts.Token))
            {
                // Cloned because Current belongs to the stream and is replaced on the next MoveNext.
                _calibrationMessages.Enqueue(stream.ResponseStream.Current.Clone());
            }
        }
        catch (RpcException e) when (!cts.IsCancellationRequested)
        {
            UnityThread.Log.Warning($"Calibration Visualization: the stream broke: {e.Status.Detail}");
        }
        catch (RpcException)
        {
        }

        UnityThread.Log.Info("Calibration Visualization: Read vis loop stopped.");

        // Stream stopped - Disconnnect.
        _isConnected = false;
    }

    private static Google.Protobuf.ByteString DebugPoints;

    private Dictionary<string, PointCloud> _pcById = new Dictionary<string, PointCloud>();
    private ConcurrentQueue<CalibrationVisualizationMessage> _calibrationMessages = new ConcurrentQueue<CalibrationVisualizationMessage>();
    private bool _isProgressBarVisible;

    public bool IsShowDebugCloud;
    public UnityEngine.GameObject Indicator;
    public UnityEngine.UI.Text CalibrationText;
    public UnityEngine.UI.Text ReprojectionErrorText;
    public ProgressBarView ProgressBar;
    public ProgressBarView QualityBar;
    public UnityEngine.UI.Slider ScaleSlider;
    public PointCloud pointCloud;
    bool _isConnected;
    Channel _channel;
    CalibrationClient _client;
    AsyncServerStreamingCall<CalibrationVisualizationMessage> _stream;
    CancellationTokenSource _cts;
}
