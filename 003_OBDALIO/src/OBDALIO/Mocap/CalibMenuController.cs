/*
 * Drives a Unity calibration menu by talking to a gRPC calibration service that ServiceManager
 * discovers. While the component is enabled, a coroutine polls every 0.1 s for a change in the
 * discovered service. On each change it refreshes the buttons and pulls the service's capture
 * bounds into SkeletonConsumer, keeping the bounds' visibility as it was. Button states and every
 * start or stop action depend on the service mode, read from the first message of a visualization
 * stream, and each action asks for confirmation in a MessageBox before its RPC is sent. All RPCs
 * share one cached channel and one cancellation source, which OnEnable replaces and OnDisable
 * cancels.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.MocapStudio;
using OBDALIO.PropertyGrid;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static OBDALIO.GRPC.CVS.Calibration;
using Empty = OBDALIO.Core.Empty;
using Vector3 = OBDALIO.Core.Vector3;

namespace OBDALIO.Mocap
{
    public class CalibMenuController : MonoBehaviour
    {
        /// <summary>
        /// Shared by every RPC in this class. OnEnable replaces it, and OnDisable cancels it so
        /// pending calls and stream reads stop when the menu is hidden.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Cached channel, reused while the service address stays the same. GetCalibrationClient
        /// replaces it, and OnDestroy shuts it down.
        /// </summary>
        private Channel _channel;

        /// <summary>
        /// SetCaptureBounds compares this against the full box volume, 8 × the product of the
        /// extents, and the volume must be strictly greater.
        /// </summary>
        [Tooltip("The minimum volume size in sqr meters of the capture area")]
        public float MinimumCaptureBoundsVolume;
        public Button CalibrationMenuItemButton;
        public Button GetCaptureBoundsButton;
        public Button SetCaptureBoundsButton;

        public Button ToggleCameraCalibrationButton;

        public Button StartDeviceCalibrationButton;
        public RectTransform StartDeviceCalibrationContainer;
        public Button StopDeviceCalibrationButton;
        public Button DeviceIdPrefab;

        void Start()
        {
            // When the check fails, no listeners are added, so every button stays inert.
            if (!this.AreAllFieldsAssigned())
            {
                return;
            }

            GetCaptureBoundsButton.onClick.AddListener(GetCaptureBounds);
            SetCaptureBoundsButton.onClick.AddListener(SetCaptureBounds);
            ToggleCameraCalibrationButton.onClick.AddListener(ToggleCameraCalibration);
            // UnityEvent listeners return void, so the lambda wraps the Task-returning method.
            StopDeviceCalibrationButton.onClick.AddListener(async () => await StopDeviceCalibration());
            CalibrationMenuItemButton.onClick.AddListener(OnCalibrationMenuItem_Open);
        }

        private async void OnCalibrationMenuItem_Open()
        {
            // Every button below is enabled only while the calibration service is registered.
            var connected = ServiceManager.Server?.FindService("CalibrationService") != null;
            GetCaptureBoundsButton.interactable = SetCaptureBoundsButton.interactable = 
                ToggleCameraCalibrationButton.interactable = StartDeviceCalibrationButton.interactable = 
                    StopDeviceCalibrationButton.interactable = connected;
            StartDeviceCalibrationButton.interactable = true;
            StartDeviceCalibrationButton.GetComponent<EventTrigger>().enabled = true;

            // Mode lookup failures, such as an unreachable service or cancellation on disable,
            // leave the buttons in the state set above.
            CalibrationModes cvMode;
            try
            {
                cvMode = await GetCalibrationMode();
            }
            catch (RpcException)
            {
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            // Passing true also finds the label when it sits under an inactive child.
            var toggleButtonText = ToggleCameraCalibrationButton.GetComponentInChildren<Text>(true);
            // A mode not listed here leaves the labels and visibility as they were.
            switch (cvMode)
            {
                case CalibrationModes.Idle:
                    toggleButtonText.text = "Start Camera Calibration";
                    StartDeviceCalibrationButton.gameObject.SetActive(true);
                    StopDeviceCalibrationButton.gameObject.SetActive(false);
                    break;
                case CalibrationModes.Tracking:
                    ToggleCameraCalibrationButton.interactable = true;
                    toggleButtonText.text = "Stop Camera Calibration";
                    StartDeviceCalibrationButton.gameObject.SetActive(true);
                    StopDeviceCalibrationButton.gameObject.SetActive(false);
                    break;
                case CalibrationModes.DeviceCalibration:
                    ToggleCameraCalibrationButton.interactable = false;
                    toggleButtonText.text = "Start Camera Calibration";
                    StartDeviceCalibrationButton.gameObject.SetActive(false);
                    StopDeviceCalibrationButton.gameObject.SetActive(true);
                    break;
            }
            
            // The per-device list is rebuilt only when device calibration can actually be started
            // from this menu.
            if (StartDeviceCalibrationButton.gameObject.activeSelf && StartDeviceCalibrationButton.interactable)
            {
                if (ServiceManager.Server?.ConnectedComponents != null)
                {
                    // This method runs on every menu click and every service change, so old
                    // entries are removed first to avoid duplicates.
                    StartDeviceCalibrationContainer.DestroyChildren();
                    foreach (var deviceComponent in ServiceManager.Server?.ConnectedComponents!)
                    {
                        // Only components of type Device get a button, and each one starts
                        // calibration for the device it was created from.
                        if (deviceComponent.Type == ComponentType.Device)
                        {
                            var deviceIdButton = Instantiate(DeviceIdPrefab, StartDeviceCalibrationContainer);
                            var id = deviceIdButton.GetComponentInChildren<Text>();
                            var trimmedId = deviceComponent.Id.TrimMiddle(4, 4);
                            id.text = $"{deviceComponent.Name} [{trimmedId}] @ {deviceComponent.Ip}:{deviceComponent.Port}";
                            deviceIdButton.onClick.AddListener(async () => await StartDeviceCalibration(deviceComponent));
                        }
                    }
                }
            }
        }

        private void OnEnable()
        {
            // Cancelling the previous source before replacing it ends any RPC still tied to it.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            // Restarts the polling loop, which StopAllCoroutines in OnDisable ended.
            StartCoroutine(UpdateCalibrationButtons());
        }

        private void OnDisable()
        {
            _cts?.Cancel();
            StopAllCoroutines();
        }

        private void OnDestroy()
        {
            _channel?.ShutdownAsync();
            _channel = null;
        }

        private ComponentDescriptor GetCalibrationServiceComponent()
        {
            return ServiceManager.Server?.FindService("CalibrationService");
        }

        /// <summary>
        /// Returns null when no calibration service is registered. Otherwise it returns a new
        /// lightweight client on the cached channel, recreating the channel only when the service's
        /// ip:port differs from the current target.
        /// </summary>
        private CalibrationClient GetCalibrationClient()
        {
            var connected = GetCalibrationServiceComponent();
            if (connected == null)
            {
                return null;
            }
            var target = $"{connected.Ip}:{connected.Port}";
            if (_channel == null || _channel.Target != target)
            {
                _channel?.ShutdownAsync();
                // Insecure credentials mean the channel uses plaintext without TLS.
                _channel = new Channel(target, ChannelCredentials.Insecure);
            }
            return new CalibrationClient(_channel);
        }
        
        
        /// <summary>
        /// Runs once straight away, then again only after the service lookup returns a different
        /// descriptor reference. This covers a service appearing, disappearing or being
        /// re-registered.
        /// </summary>
        private IEnumerator UpdateCalibrationButtons()
        {
            while (true)
            {
                var calibrationServiceComponent = GetCalibrationServiceComponent();
                // Fire-and-forget async call: the loop continues without waiting for the mode
                // lookup.
                OnCalibrationMenuItem_Open();
                
                if (calibrationServiceComponent != null)
                {
                    // GetCaptureBoundsCoroutine forces ShowBounds to true, so the user's setting
                    // is saved here and restored after this silent refresh.
                    var isShowBounds = SkeletonConsumer.Instance.ShowBounds;
                    yield return GetCaptureBoundsCoroutine(false);
                    SkeletonConsumer.Instance.ShowBounds = isShowBounds;
                }
                
                do
                {
                    // Polls every 0.1 s and compares by reference against the descriptor captured
                    // at the start of this pass.
                    yield return new WaitForSeconds(0.1f);
                } while (calibrationServiceComponent == GetCalibrationServiceComponent());
            }
        }

        /// <summary>
        /// Runs the async RPC without blocking the main thread. WaitUntil checks completion once
        /// per frame, and the result is applied on the main thread where Unity objects may be
        /// touched.
        /// </summary>
        private IEnumerator GetCaptureBoundsCoroutine(bool showMessage = true)
        {
            var client = GetCalibrationClient();
            // The null arguments are headers and deadline, so only the shared cancellation token
            // can end the call early.
            var response = client.GetCaptureBoundsAsync(new Empty(), null, null, _cts.Token);
            yield return new WaitUntil(() => response.ResponseAsync.IsCompleted);
            if (response.ResponseAsync.IsCompleted)
            {
                // Any non-OK status, including cancellation, leaves the active bounds unchanged
                // and shows nothing.
                if (response.GetStatus().StatusCode == StatusCode.OK)
                {
                    var center = response.ResponseAsync.Result.Center;
                    var extents = response.ResponseAsync.Result.Extents;
                    var message = $"Getting Calibration Bounds - center: {center}, extents: {extents}";
                    Debug.Log(message);

                    // ToUnity converts the service's core vectors into Unity vectors for the
                    // shared Bounds.
                    SkeletonConsumer.Instance.ActiveBounds.extents = extents.ToUnity();
                    SkeletonConsumer.Instance.ActiveBounds.center = center.ToUnity();
                    SkeletonConsumer.Instance.ShowBounds = true;

                    // Refreshes an open property grid so it shows the bounds just fetched.
                    var propertyGrid = FindObjectOfType<PropertyGrid.PropertyGrid>();
                    if (propertyGrid)
                    {
                        propertyGrid.ModelToView();
                    }

                    if (showMessage)
                    {
                        MessageBox.ShowInfo("Get Capture Bounds", message);
                    }
                }
            }
        }

        /// <summary>
        /// Button entry point that shows the result in a message box, unlike the silent refresh
        /// made by the polling loop.
        /// </summary>
        public void GetCaptureBounds()
        {
            StartCoroutine(GetCaptureBoundsCoroutine());
        }

        private void SetCaptureBounds()
        {
            var client = GetCalibrationClient();
            var center = SkeletonConsumer.Instance.ActiveBounds.center.ToCore();
            var extents = SkeletonConsumer.Instance.ActiveBounds.extents.ToCore();
            // Unity extents are half-sizes, so the full volume is 8 × x × y × z. For example,
            // extents (1, 1.5, 1) give 8 × 1 × 1.5 × 1 = 12.
            var volume = 8 * extents.X * extents.Y * extents.Z;

            const string title = "Capture Bounds";
            if (volume > MinimumCaptureBoundsVolume)
            {
                var bounds = new BoundInfo() { Center = center, Extents = extents };
                // The call is not awaited, so the success message below reports the local values
                // before the service replies.
                client.SetCaptureBoundsAsync(bounds, cancellationToken: _cts.Token);
                var message =
                    $"Bounds successfully set to center: {SkeletonConsumer.Instance.ActiveBounds.center}, extents: {SkeletonConsumer.Instance.ActiveBounds.extents}";
                Debug.Log(message.ToColoredString("green"));
                MessageBox.ShowInfo(title, message);
            }
            else
            {
                // The message reports the computed volume rather than the configured minimum.
                var message = "Bounds area is smaller than minimum area of: " + volume;
                Debug.LogError(message.ToColoredString("red"));
                MessageBox.ShowError(title, message);
            }
        }
        
        /// <summary>
        /// Returns Idle when no service is registered or the stream ends with no message.
        /// RpcException and OperationCanceledException pass to the caller.
        /// </summary>
        private async Task<CalibrationModes> GetCalibrationMode()
        {
            var client = GetCalibrationClient();
            if (client == null)
            {
                return CalibrationModes.Idle;
            }

            // Only the first streamed message is read. Disposing the call when the method returns
            // ends the stream.
            using var response = client.GetVisualization(new Empty(), null, null, _cts.Token);
            if (await response.ResponseStream.MoveNext(_cts.Token))
            {
                return response.ResponseStream.Current.Mode;
            }

            return CalibrationModes.Idle;
        }

        public async Task StartDeviceCalibration(ComponentDescriptor device)
        {
            const string title = "Start Device Calibration";
            // Device calibration may start only from Idle, so camera tracking or another device
            // run blocks it.
            if (await GetCalibrationMode() != CalibrationModes.Idle)
            {
                var error = "Other calibration is in progress. Unable to start device calibration.";
                MessageBox.ShowError(title, error);
                this.LogError(error);
                return;
            }

            // The RPC is sent inside the dialog callback, and only after the user confirms.
            MessageBox.Show(title,
                $"Are you sure you want to start the device: {device.Name} calibration process?", async (args) =>
                {
                    if (!args.Ok)
                    {
                        return;
                    }

                    var client = GetCalibrationClient();
                    var deviceData = new OBDALIO.GRPC.CVS.DeviceInfo()
                    {
                        Name = device.Name,
                        IpAddress = device.Ip,
                        Port = device.Port
                    };

                    // The call is not awaited, so the mode logged next may show the service before
                    // it has switched.
                    var response = client.RunCVtoDeviceCalibration(deviceData, cancellationToken: _cts.Token);
                    var cvMode = await GetCalibrationMode();
                    this.Log($"Device calibration started, Mode: {cvMode}");
                }, null, "", false, "Start", "Cancel", "", null, "", MessageBox.Icons.Warning);
        }

        public async Task StopDeviceCalibration()
        {
            const string title = "Stop Device Calibration";
            // Stopping requires the service to be in DeviceCalibration mode.
            if (await GetCalibrationMode() != CalibrationModes.DeviceCalibration)
            {
                var error = "Device calibration is not in progress. Unable to stop device calibration.";
                MessageBox.ShowError(title, error);
                this.LogError(error);
                return;
            }

            MessageBox.Show(title,
                $"Are you sure you want to stop the device calibration process?", async (args) =>
                {
                    if (!args.Ok)
                    {
                        return;
                    }

                    var client = GetCalibrationClient();
                    // Stopping sends an empty DeviceInfo through the same RPC used to start a
                    // device calibration.
                    var response = client.RunCVtoDeviceCalibration(new OBDALIO.GRPC.CVS.DeviceInfo {}, cancellationToken: _cts.Token);
                    var cvMode = await GetCalibrationMode();
                    this.Log($"Device calibration stopped, Mode: {cvMode}");
                }, null, "", false, "Stop", "Cancel", "", null, "", MessageBox.Icons.Warning);
            
        }
        
        public async Task StartCameraCalibration()
        {
            const string title = "Start Camera Calibration";
            // Only Tracking is rejected here. ToggleCameraCalibration already routes away from
            // DeviceCalibration before it calls this method.
            if (await GetCalibrationMode() == CalibrationModes.Tracking)
            {
                var error = "Camera calibration is already in progress. Unable to start a new calibration.";
                MessageBox.ShowError(title, error);
                this.LogError(error);
                return;
            }

            MessageBox.Show(title,
                $"Are you sure you want to start the camera calibration process?", async (args) =>
                {
                    if (!args.Ok)
                    {
                        return;
                    }

                    var client = GetCalibrationClient();
                    // The request is an empty DeviceInfo, identical to the one
                    // StopCameraCalibration sends.
                    var response = client.RunCameraCalibration(new OBDALIO.GRPC.CVS.DeviceInfo {}, cancellationToken: _cts.Token);
                    var cvMode = await GetCalibrationMode();
                    this.Log($"Start camera calibration: {cvMode}");
                }, null, "", false, "Start", "Cancel", "", null, "", MessageBox.Icons.Info);
            
        }
        
        public async Task StopCameraCalibration()
        {
            const string title = "Stop Camera Calibration";
            // Stopping requires the service to be in Tracking mode.
            if (await GetCalibrationMode() != CalibrationModes.Tracking)
            {
                var error = "Cannot stop camera calibration as it is not currently running.";
                MessageBox.ShowError(title, error);
                this.LogError(error);
                return;
            }

            MessageBox.Show(title,
                $"Are you sure you want to stop the camera calibration process?", async (args) =>
                {
                    if (!args.Ok)
                    {
                        return;
                    }

                    var client = GetCalibrationClient();
                    // Sends the same RunCameraCalibration request as the start path. Only the mode
                    // check above separates the two.
                    var response = client.RunCameraCalibration(new OBDALIO.GRPC.CVS.DeviceInfo {}, cancellationToken: _cts.Token);
                    var cvMode = await GetCalibrationMode();
                    this.Log($"Stop camera calibration: {cvMode}");
                }, null, "", false, "Stop", "Cancel", "", null, "", MessageBox.Icons.Info);
            
        }

        /// <summary>
        /// async void because it is a button listener. The mode is read once here and read again
        /// inside whichever start or stop method is chosen.
        /// </summary>
        public async void ToggleCameraCalibration()
        {
            var cvMode = await GetCalibrationMode();
            switch (cvMode)
            {
                case CalibrationModes.Idle:
                    await StartCameraCalibration();
                    break;
                case CalibrationModes.Tracking:
                    await StopCameraCalibration();
                    break;
                case CalibrationModes.DeviceCalibration:
                    this.LogError("Could not toggle camera calibration. Service is performing device calibration.");
                    break;
                // Reached for any enum value this switch does not list, such as one added to the
                // service later.
                default:
                    this.LogError(
                        $"Could not toggle camera calibration. Service is in unknown mode: {cvMode}.");
                    break;
            }
        }
    }
}
