/*
 * Streams JPEG frames for one camera over a gRPC server stream and decodes each frame into one
 * shared texture. The constructor stores the requested settings and starts the read loop at once,
 * so there is no separate start call. Stop or the caller's token ends the loop through a linked
 * token source. Each frame's decode, reported frame rate and bounds are applied through
 * UnityThread.Invoke, and that call is awaited before the next frame is read.
 */
using OBDALIO.GRPC.CVS;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using static OBDALIO.GRPC.CVS.CameraFeedService;

public class CVSCameraStream : ICameraStream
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
    public Bounds UploadedBounds2D { get; private set; }
    #endregion

    public override string ToString() =>
        $"Camera Feed: {Camera.Id}@{Camera.Endpoint} resolution: {Width}x{Height}@{FrameRate} Quality: {Quality}";

    private async Task ReadLoopAsync(CancellationToken cancellationToken)
    {
        IsStreaming = true;
        this.Log($"Starting {this}");

        // The texture is created before the first await, so Texture is set once the constructor
        // returns; LoadImage resizes this 1x1 texture to each decoded frame's size.
        _frameTexture = new Texture2D(1, 1);
        var channel = new Channel(Camera.Endpoint, ChannelCredentials.Insecure);
        var client = new CameraFeedServiceClient(channel);
        var request = new CvsCameraFeedRequest
        {
            CameraId = Camera.Id,
            FrameRate = FrameRate,
            Height = Height,
            JpgQuality = Quality,
            Width = Width
        };

        try
        {
            // The call is disposed when the loop ends or throws; MoveNext returns false when the
            // server completes the stream.
            using (var call = client.GetCameraFeed(request, cancellationToken: cancellationToken))
            while (await call.ResponseStream.MoveNext(cancellationToken))
            {
                var response = call.ResponseStream.Current;
                var jpg = response.Jpg.ToByteArray();

                await UnityThread.Invoke(() =>
                {
                    _frameTexture.LoadImage(jpg);
                    ActualFrameRate = response.ActualFPS;
                    // A response without bounds yields default Bounds, with zero center and zero
                    // size.
                    UploadedBounds2D = response.UploadedBounds2D?.ToUnity() ?? default;
                });
            }
        }
        catch (RpcException ex)
        {
            if (ex.StatusCode == StatusCode.Cancelled)
            {
                // A cancelled token means Stop or the caller ended the stream, which is logged as
                // info; otherwise the server cancelled it and a warning is logged.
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
            // This runs on every exit path, including exceptions that escape the RpcException
            // catch.
            await channel.ShutdownAsync();
        }
        this.Log($"Stopping {this}");
        IsStreaming = false;
    }

    public CVSCameraStream(ICamera camera, int width, int height, int frameRate, int quality, CancellationToken cancellationToken = default)
    {
        Camera = camera;
        Width = width;
        Height = height;
        FrameRate = frameRate;
        Quality = quality;

        _cts = new CancellationTokenSource();
        _linkedCTS = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, cancellationToken);
        _readLoopTask = ReadLoopAsync(_linkedCTS.Token);
        // Clears IsStreaming however the loop ends, because a non-RPC exception skips the loop's
        // own reset. A fault after Stop is logged as a cancellation and any other fault as an
        // error.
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
        _cts.Cancel();
    }
}
