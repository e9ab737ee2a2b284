using System;
using System.Threading.Tasks;
using OBDALIO;
using OBDALIO.Core;
using OBDALIO.GRPC.DGS;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Exporters;

public partial class MobileVideoRecorderController
{
    /// <summary>
    /// Seconds from the start command to the moment every device begins recording, on the devices'
    /// synchronized clocks, so that all takes begin at the same instant.
    /// </summary>
    public float RecordingStartDelay = 1f;

    /// <summary>
    /// Prepares the take "&lt;device name&gt;_&lt;name&gt;" on every mobile device, stopping any
    /// recording it still runs, and starts them all at one moment of the synchronized clock. The file
    /// name each device answers with becomes its latest file, the one that "download latest" and
    /// "delete latest" act on. A device that fails is logged and left out; when none starts, the
    /// recording toggle goes back off.
    /// </summary>
    private async Task StartRecordingAsync(string name, StartRecordingRequest request, ProgressEventHandler onProgress)
    {
        var devices = GetMobileDevices();
        var startTime = HighResTime.PyTime + RecordingStartDelay;
        var started = 0;
        var empty = new Empty();

        for (var i = 0; i < devices.Length; i++)
        {
            var device = devices[i];
            onProgress?.Invoke($"{device.Descriptor.Name}: Starting recording", i / (float)devices.Length);
            try
            {
                var client = device.CameraClient;
                if ((await client.GetIsRecordingAsync(empty, cancellationToken: _cts.Token)).Value ||
                    (await client.GetIsRecordingReadyAsync(empty, cancellationToken: _cts.Token)).Value)
                {
                    await client.StopRecordingAsync(empty, cancellationToken: _cts.Token);
                }

                var deviceRequest = request.Clone();
                deviceRequest.FileName = device.Descriptor.Name + "_" + name;
                var reply = await client.StartRecordingAsync(deviceRequest, cancellationToken: _cts.Token);
                await client.StartMediaRecoderAsync(new StartMediaRecoderRequest { StartTime = startTime }, cancellationToken: _cts.Token);

                _latestFilenameByDevice[device] = reply.FileName;
                started++;
                this.Log($"Recording on {device.Descriptor.Name}@{device.EndPoint} to file: {reply.FileName}");
            }
            catch (Exception ex)
            {
                this.LogError($"StartRecordingAsync: failed to start recording on {device.Descriptor.Name}. {ex.Message}");
            }
        }

        if (started == 0)
        {
            this.LogWarning("StartRecordingAsync: no device started recording.");
            ToggleRecordingButton.GetComponent<ServiceIndicator>().IsOn = false;
        }

        onProgress?.Invoke($"Recording on {started}/{devices.Length} device(s)", 1f);
    }
}
