/*
 * Describes one camera: its identity and network address, source type, image size and frame rate,
 * calibration matrices, fields of view and lens distortion. It also has async operations that
 * rotate the camera, mark it excluded or included, read that flag back, or start a video stream.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public interface ICamera
{
    string Id { get; }
    string Ip { get; }
    string Endpoint { get; }
    CameraTypes Type { get; }

    int Width { get; }
    int Height { get; }
    float AspectRatio { get; }
    int FrameRate { get; }

    Matrix4x4 Extrinsic { get; }
    Matrix4x4 Intrinsic { get; }
    Matrix4x4 LocalToWorld { get; }

    float VerticalFOV { get; }
    float HorizontalFOV { get; }

    float[] DistortionCoefficient { get; }

    /// <summary>
    /// Each async operation takes an optional cancellation token, which defaults to none.
    /// </summary>
    Task Rotate180Async(CancellationToken cancellationToken = default);
    Task SetExcludeAsync(bool exclude, CancellationToken cancellationToken = default);
    Task<bool> GetExcludeAsync(CancellationToken cancellationToken = default);
    Task<ICameraStream> StartStreamingAsync(int width, int height, int frameRate, int quality, CancellationToken cancellationToken = default);
}
