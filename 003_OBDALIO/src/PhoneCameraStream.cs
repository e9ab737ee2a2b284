/*
 * Streams JPEG frames from a phone over gRPC into one shared texture, with the same lifecycle as
 * CVSCameraStream: the constructor starts the read loop, Stop or the caller's token cancels it,
 * and each decode goes through UnityThread.Invoke. The request carries no camera id and sends
 * width and height as MaxWidth and MaxHeight. Nothing but the JPEG is read from a response, so
 * ActualFrameRate echoes the requested rate and UploadedBounds2D is a fixed unit box.
 */
using OBDALIO.GRPC.DGS;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using static OBDALIO.GRPC.DGS.CameraService;

public class PhoneCameraStream : ICameraStream
{
    /// <summary>
    /// Only Stop cancels this source, so the completion handler can tell a local stop from other
    /// endings.
    /// </summary>
    private readonly CancellationTokenSource _cts;
    private readonly CancellationTokenSource _linkedCTS;
    private readonly Task _readLoopTask;

    private Texture2D _frameTexture;

    #region ICameraStream Implementation

    public ICamera Camera { get; private set; }
    public bool IsStreaming { get; private set; }
    public int Width { get; private set; }
    public int Height { get; private set; }
    public int FrameRate { get; private set; }
    public int Quality { get; private set; }
    public Texture Texture =>
        _frameTexture;

    public float ActualFrameRate { get; private set; }
    /// <summary>
    /// Unit-sized bounds centered at the origin, rebuilt on each read.
    /// </summary>
    public Bounds UploadedBounds2D => new Bounds(Vector3.zero, Vector3.one);
    #endregion

    public override string ToString() =>
        $"Camera Feed: {Camera.Id}@{Camera.Endpoint} resolution: {Width}x{Height}@{FrameRate} Quality: {Quality}";

    private async Task ReadLoopAsync(CancellationToken cancellationToken)
    {
        IsStreaming = true;
        this.Log($"Starting {this}");

        // The texture is created before the first await, so Texture is set once the constructor
        // returns; LoadImage grows it to each frame's size.
        _frameTexture = new Texture2D(1, 1);
        var channel = new Channel(Camera.Endpoint, ChannelCredentials.Insecure);
        var client = new CameraServiceClient(channel);
        var request = new CameraFeedRequest
        {
            FrameRate = FrameRate,
            MaxHeight = Height,
            JpgQuality = Quality,
            MaxWidth = Width
        };

        try
        {
            var call = client.StartStreaming(request, cancellationToken: cancellationToken);
            while (await call.ResponseStream.MoveNext(cancellationToken))
            {
                var response = call.ResponseStream.Current;
                var jpg = response.Jpg.ToByteArray();

                await UnityThread.Invoke(() =>
                {
                    _frameTexture.LoadImage(jpg);
                    // This reports the requested rate, not a measured one.
                    ActualFrameRate = FrameRate;
                });
            }
        }
        catch (RpcException ex)
        {
            if (ex.StatusCode == StatusCode.Cancelled)
            {
                // A cancelled token means Stop or the caller ended the stream, logged as info;
                // otherwise the server cancelled it and a warning is logged.
                var context = cancellationToken.IsCancellationRequested ? "client" : "server";
                var message = $"{this} cancelled by {context}";

                if (cancellationToken.IsCancellationRequested)
                {
                    this.Log(message);
                }
                else
                {
                    this.LogWarning(message);
                }
            }
            else
            {
                this.LogError($"{this}, Error: {ex.Message}");
            }
        }
        finally
        {
            // This shuts the channel down on every exit path, including errors that escape the
            // catch.
            await channel.ShutdownAsync();
        }
        this.Log($"Stopping {this}");
        IsStreaming = false;
    }

    public PhoneCameraStream(ICamera camera, int width, int height, int frameRate, int quality, CancellationToken cancellationToken = default)
    {
        Camera = camera;
        Width = width;
        Height = height;
        FrameRate = frameRate;
        Quality = quality;

        _cts = new CancellationTokenSource();
        _linkedCTS = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, cancellationToken);
        _readLoopTask = ReadLoopAsync(_linkedCTS.Token);
        // Resets IsStreaming even when a non-RPC exception bypasses the loop's own reset. Faults
        // after Stop are logged as cancellations and others as errors.
        _readLoopTask.ContinueWith(t =>
        {
            IsStreaming = false;
            if (t.IsFaulted)
            {
                if (t.IsCanceled || _cts.IsCancellationRequested)
                {
                    this.Log($"Stream cancelled on: {this}");
                    return;
                }
                this.LogError($"{this}, Error: {t.Exception.Message}");
            }
        });
    }

    public void Stop()
    {
        // Triggers the linked token passed to the pending MoveNext, which ends the read loop.
        _cts.Cancel();
    }
}
