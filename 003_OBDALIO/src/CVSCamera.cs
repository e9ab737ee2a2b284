/*
 * Wraps one camera reported by a camera feed service, taking its size, frame rate, calibration
 * matrices and field of view from the info record and its network address from the component
 * descriptor. The three field methods each open a gRPC channel to the descriptor's endpoint and
 * read or write a named numeric field of this camera on that service, logging when a response is
 * null. Rotate180Async reads the current value and then writes its opposite, so each call toggles
 * it. Streaming is handed to CVSCameraStream, which receives this camera and the requested
 * settings.
 */
#pragma warning disable CA2000

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO.GRPC.CVS;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using UnityEngine;

public class CVSCamera : ICamera
{
    /// <summary>
    /// Every expression-bodied property below reads this record again on each access.
    /// </summary>
    public CvsCameraInfo Info { get; private set; }
    public OBDALIO.GRPC.OMS.ComponentDescriptor ComponentDescriptor { get; private set; }

    public string Id => Info.Id;
    public string Ip => ComponentDescriptor.Ip;
    public string Endpoint => ComponentDescriptor.GetEndpoint();
    public CameraTypes Type { get; private set; } = CameraTypes.Unknown;

    public int Width => Info.Width;
    public int Height => Info.Height;
    public int FrameRate => Info.FrameRate;
    /// <summary>
    /// Fixed at construction: 1920 by 1080 gives about 1.778, and a height of zero gives 1 instead
    /// of dividing by zero.
    /// </summary>
    public float AspectRatio { get; private set; }

    public Matrix4x4 Extrinsic => Info.GetExtrinsic();
    public Matrix4x4 Intrinsic => Info.GetIntrisic();

    /// <summary>
    /// Computed again on every read, because Extrinsic is rebuilt from Info each time.
    /// </summary>
    public Matrix4x4 LocalToWorld => Extrinsic.inverse;
    
    public float VerticalFOV => Info.GetVerticalFOV();

    public float HorizontalFOV => Info.GetHorizontalFOV();

    /// <summary>
    /// Always holds exactly five values after construction.
    /// </summary>
    public float[] DistortionCoefficient { get; private set; }

    /// <summary>
    /// The camera's kind comes from the info's type name; an unnamed or unknown kind stays Unknown.
    /// Coefficients that fail IsValidDistort are replaced by five zeros (no distortion).
    /// </summary>
    public CVSCamera(CvsCameraInfo info, OBDALIO.GRPC.OMS.ComponentDescriptor componentDescriptor)
    {
        Info = info;
        ComponentDescriptor = componentDescriptor;
        AspectRatio = info.Height > 0 ? (float)info.Width / info.Height : 1f;
        var distortion = info.DistortionCoefficients.ToArray();
        DistortionCoefficient = IsValidDistort(distortion) ? distortion : new float[5];
        // IsDefined rejects numeric strings such as "7", which TryParse accepts even when no
        // member has that value, so Type stays Unknown for them.
        if (Enum.TryParse(info.Type, out CameraTypes type) && Enum.IsDefined(typeof(CameraTypes), type))
        {
            Type = type;
        }
    }

    /// <summary>
    /// Passes only five values that each lie within -2 to 2: {0.1, -0.3, 0, 0, 2.5} fails on 2.5,
    /// and a null array or one of any other length fails at once.
    /// </summary>
    private bool IsValidDistort(float[] values)
    {
        if (values == null || values.Length != 5)
        {
            return false ;
        }

        return values.All(v => Mathf.Abs(v) <= 2);
    }

    public async Task Rotate180Async(CancellationToken cancellationToken = default)
    {
        // Used only in log messages.
        string cameraId = $"{Id}@{Endpoint}";
        string fieldName = "Rotate180";
        
        var client = new CameraFeedService.CameraFeedServiceClient(new Channel(Endpoint, ChannelCredentials.Insecure));
        OBDALIO.Core.Float64Message response = await client.GetFieldValueAsync(new GetCvsCameraField() {Id = Id, FieldName = fieldName}, cancellationToken: cancellationToken);
        if (response == null)
        {
            this.LogError($"Get Field Response is null for camera: {cameraId}.");
            return;
        }

        // Any non-zero value counts as on, so 0 writes 1, while 1 or 0.5 writes 0.
        int value = response.Value == 0 ? 1 : 0;
        response = await client.SetFieldValueAsync(new SetCvsCameraField(){Id = Id, FieldName = fieldName, Value = value}, cancellationToken: cancellationToken);

        if (response != null)
        {
            Debug.Log($"Successfully changed {fieldName} field to {value} for camera: {cameraId}.");
        }
        else
        {
            this.LogError($"Set Field Response is null for camera: {cameraId}.");
        }
    }

    public async Task SetExcludeAsync(bool exclude, CancellationToken cancellationToken = default)
    {
        string cameraId = $"{Id}@{Endpoint}";
        string fieldName = "Exclude";

        var client = new CameraFeedService.CameraFeedServiceClient(new Channel(Endpoint, ChannelCredentials.Insecure));
        // The field holds a double, so the flag is sent as 1 or 0.
        double value = exclude ? 1 : 0;
        var response = await client.SetFieldValueAsync(new SetCvsCameraField(){Id = Id, FieldName = fieldName, Value = value}, cancellationToken: cancellationToken);

        if (response != null)
        {
            Debug.Log($"Successfully changed {fieldName} field to {value} for camera: {cameraId}.");
        }
        else
        {
            this.LogError($"Set Field Response is null for camera: {cameraId}.");
        }
    }
    
    public async Task<bool> GetExcludeAsync(CancellationToken cancellationToken)
    {
        // Stays false when the response is null, so that case reads as not excluded.
        bool result = false;
        
        string cameraId = $"{Id}@{Endpoint}";
        string fieldName = "Exclude";

        var client = new CameraFeedService.CameraFeedServiceClient(new Channel(Endpoint, ChannelCredentials.Insecure));
        var response = await client.GetFieldValueAsync(new GetCvsCameraField(){Id = Id, FieldName = fieldName}, cancellationToken: cancellationToken);

        if (response == null)
        {
            this.LogError($"Get Field Response is null for camera: {cameraId}.");
        }
        else
        {
            result = response.Value != 0;
        }
        return result;
    }

    public Task<ICameraStream> StartStreamingAsync(int width, int height, int frameRate, int quality, CancellationToken cancellationToken = default)
    {
        // The stream object is built synchronously, so the returned task has already completed.
        var camStream = new CVSCameraStream(this, width, height, frameRate, quality, cancellationToken);

        return Task.FromResult((ICameraStream)camStream);
    }
}
