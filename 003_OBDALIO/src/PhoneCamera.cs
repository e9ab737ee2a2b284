/*
 * Describes a phone as a camera with fixed 3840x2160 resolution, 60 fps, identity calibration and
 * constant field-of-view values. Only the name, address and endpoint come from the component
 * descriptor. A streaming request builds a PhoneCameraStream, which begins reading immediately.
 * The rotate and exclude operations complete without changing anything, and exclusion always reads
 * as false.
 */
using OBDALIO.GRPC.OMS;
using OBDALIO.Unity.SDK;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class PhoneCamera : ICamera
{
    public ComponentDescriptor ComponentDescriptor { get; private set; }
    public string Id => ComponentDescriptor.Name;
    public string Ip => ComponentDescriptor.Ip;
    public string Endpoint => ComponentDescriptor.GetEndpoint();


    public CameraTypes Type { get; private set; }
    public int Width => 3840;
    public int Height => 2160;
    public int FrameRate => 60;

    public float AspectRatio { get; private set; }

    public Matrix4x4 Extrinsic => Matrix4x4.identity;
    public Matrix4x4 Intrinsic => Matrix4x4.identity;
    /// <summary>
    /// The inverse of identity is identity, so world and camera coordinates coincide.
    /// </summary>
    public Matrix4x4 LocalToWorld => Extrinsic.inverse;

    public float VerticalFOV => 46.5f;
    public float HorizontalFOV => 77.0f;

    #region DistortionCoefficents
    private bool IsValidDistort(float[] values)
    {
        if (values != null && values.Length == 5)
        {
            return Array.TrueForAll(values, v => Mathf.Abs(v) <= 2.0f);
        }
        return false;
    }

    /// <summary>
    /// This stays as five zeros, since nothing in this class assigns it.
    /// </summary>
    public float[] DistortionCoefficient { get; private set; } = new float[5];
    #endregion

    public PhoneCamera(ComponentDescriptor componentDescriptor)
    {
        ComponentDescriptor = componentDescriptor;
        // The float cast avoids integer division: 3840/2160 gives 1.777… instead of 1.
        AspectRatio = (float)Width / Height;
        Type = CameraTypes.PhoneCamera;
    }

    public async Task Rotate180Async(CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask;
    }

    public async Task SetExcludeAsync(bool exclude, CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask;
    }

    public async Task<bool> GetExcludeAsync(CancellationToken cancellationToken)
    {
        return await Task.FromResult(false);
    }

    public Task<ICameraStream> StartStreamingAsync(int width, int height, int frameRate, int quality, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<ICameraStream>(new PhoneCameraStream(this, width, height, frameRate, quality, cancellationToken));
    }
}
