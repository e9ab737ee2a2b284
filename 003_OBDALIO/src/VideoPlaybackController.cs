/*
 * Acts as the playback provider while any video-file camera is shown, sending play, pause,
 * frame-step and seek commands over gRPC to each such camera's feed service. Each frame, Update
 * checks whether video cameras exist and sets PlaybackController.PlaybackManager to this object or
 * back to the provider saved in Start. On the first frame of video playback it fetches the
 * duration to size the timeline. Queries that need one answer ask the first video camera, while
 * commands go to all of them and are awaited together. Channels are cached per endpoint, and one
 * cancellation source covers every call until OnDestroy cancels it and shuts the channels down.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.Mocap;
using OBDALIO.Mocap.View;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using UnityEngine;

public class VideoPlaybackController : MonoBehaviour, IPlaybackProvider
{
    /// <summary>
    /// Every RPC here passes this token, so the single Cancel in OnDestroy aborts all calls still
    /// pending.
    /// </summary>
    readonly CancellationTokenSource _cts = new CancellationTokenSource();
    /// <summary>
    /// Entries are added on first use of an endpoint and are only removed from use when OnDestroy
    /// shuts them down.
    /// </summary>
    readonly Dictionary<string, Channel> _channelByEndpoint = new Dictionary<string, Channel>();

    /// <summary>
    /// Holds the last value returned by GetCurrentTime, or 0 when no video camera was found.
    /// </summary>
    double _currentTime;
    /// <summary>
    /// Latest requested seek position; SeekInternal reads it when the delayed invoke fires, so only
    /// the last value of a burst is sent.
    /// </summary>
    double _seekTime;
    /// <summary>
    /// True from the start of OnVideoStarted until Update sees no video camera, so the duration is
    /// fetched once per stretch of video playback.
    /// </summary>
    bool _isVideoPlayback;
    /// <summary>
    /// The provider PlaybackController had at Start, put back whenever no video camera is present.
    /// </summary>
    IPlaybackProvider _provider;

    public GameObject VideoPlaybackIndicator;

    public PlaybackController PlaybackController;
    public CameraVisulizationContorller CameraVisulizationContorller;

    #region IPlaybackProvider

    Task<bool> GetIsPlaying()
    {
        /// Always returns true because the playback controller sets the state to Pause on load which prevents the cameras from stream.
        return Task.FromResult(true);
    }
    /// <summary>
    /// Reports not paused when no video camera view exists.
    /// </summary>
    async Task<bool> GetIsPaused()
    {
        bool isPaused = false;
        if (TryGetAnyClient(out var client, out var cameraId))
        {
            var request = new CvsCameraIdRequest { CameraId = cameraId };
            // The awaited call throws if the RPC fails or the token is cancelled, and nothing here
            // catches it.
            isPaused = (await client.VideoControlGetIsPausedAsync(request, cancellationToken: _cts.Token)).Value;
        }
        return isPaused;
    }

    public Task<bool> IsPlaying => GetIsPlaying();
    public Task<bool> IsPaused => GetIsPaused();

    public double MinTime => 0;
    /// <summary>
    /// Duration reported by the first video camera in OnVideoStarted; it stays 0 until then.
    /// </summary>
    public double MaxTime { get; private set; }

    /// <summary>
    /// The setters discard their value, so the range always spans the whole video, from 0 to
    /// MaxTime.
    /// </summary>
    public double MinRange { get => 0; set { } }
    public double MaxRange { get => MaxTime; set { } }

    /// <summary>
    /// Returns false only for a null view; a true result means a client object was built, not that
    /// the endpoint answered. Clients of one endpoint share its channel.
    /// </summary>
    bool TryGetClient(CameraView cameraView, out CameraFeedService.CameraFeedServiceClient client, out string cameraId)
    {
        bool isConnectedClient = false;

        client = null;
        cameraId = null;

        if (cameraView != null)
        {
            cameraId = cameraView.Camera.Id;
            if (!_channelByEndpoint.TryGetValue(cameraView.Camera.Endpoint, out var channel))
            {
                _channelByEndpoint[cameraView.Camera.Endpoint] = channel = new Channel(cameraView.Camera.Endpoint, ChannelCredentials.Insecure);
            }
            client = new CameraFeedService.CameraFeedServiceClient(channel);
            isConnectedClient = true;
        }

        return isConnectedClient;
    }
    /// <summary>
    /// The views of the video-file cameras, the only ones that take video control commands.
    /// </summary>
    IEnumerable<CameraView> VideoCameraViews => CameraVisulizationContorller.CameraViewByCameraId.Values.Where(i => i.Camera.Type == CameraTypes.VideoFile);

    /// <summary>
    /// Uses whichever video camera view comes first as representative for queries that expect one
    /// shared answer, such as duration or current time.
    /// </summary>
    bool TryGetAnyClient(out CameraFeedService.CameraFeedServiceClient client, out string cameraId)
    {
        return TryGetClient(VideoCameraViews.FirstOrDefault(), out client, out cameraId);
    }

    async Task OnVideoStarted()
    {
        // Set before the await so that Update, which runs every frame, does not start a second
        // OnVideoStarted while this one waits for the duration.
        _isVideoPlayback = true;

        if (TryGetAnyClient(out var client, out var cameraId))
        {
            var request = new CvsCameraIdRequest { CameraId = cameraId };
            // Only the first video camera's duration is used; the lengths of other cameras are not
            // compared.
            var response = await client.VideoControlGetDurationAsync(request, cancellationToken: _cts.Token);

            MaxTime = response.Value;

            TimeLineView timelineView = PlaybackController.TimeLineView;

            // The timeline range is the time multiplied by FrameRate, and each line sets both the
            // range and its limit; for example, a duration of 12.5 at frame rate 30 gives 0 to
            // 375.
            timelineView.TimeRange.MinRange = timelineView.TimeRange.MinTime = MinTime * PlaybackController.FrameRate;
            timelineView.TimeRange.MaxRange = timelineView.TimeRange.MaxTime = MaxTime * PlaybackController.FrameRate;
        }
        else
        {
            this.LogError("Could not get a CameraFeedServiceClient.");
        }
    }

    public async Task<double> GetCurrentTime()
    {
        if (!TryGetAnyClient(out var client, out var cameraId))
        {
            Debug.LogWarning("Trying to get current time of video cameras while there are no video cameras connected.");
            // Caches and returns 0 instead of throwing when no video camera exists.
            return _currentTime = 0;
        }

        var request = new CvsCameraIdRequest { CameraId = cameraId };
        var response = await client.VideoControlGetCurrentTimeAsync(request, cancellationToken: _cts.Token);
        return _currentTime = response.Value;
    }
    public Task<double> GetSpeed()
    {
        // Speed is always reported as 1, and SetSpeed ignores its argument.
        return Task.FromResult(1d);
    }
    /// <summary>
    /// Sends the command to every video camera at once and completes only when all calls have
    /// answered; one failing call faults the whole task.
    /// </summary>
    public async Task NextFrame()
    {
        List<Task> trackTasks = new List<Task>();

        foreach (var cameraView in VideoCameraViews)
        {
            // The result is ignored because VideoCameraViews yields only non-null views here, so a
            // client is always built; the request uses the same id directly.
            TryGetClient(cameraView, out var client, out var cameraId);

            var request = new CvsCameraIdRequest { CameraId = cameraView.Camera.Id };
            var call = client.VideoControlNextFrameAsync(request, cancellationToken: _cts.Token);
            trackTasks.Add(call.ResponseAsync);
        }
        // With no video cameras the list is empty, and WhenAll completes at once.
        await Task.WhenAll(trackTasks);
    }
    public async Task Pause()
    {
        List<Task> trackTasks = new List<Task>();

        foreach (var cameraView in VideoCameraViews)
        {
            TryGetClient(cameraView, out var client, out var cameraId);

            var request = new CvsCameraIdRequest { CameraId = cameraView.Camera.Id };
            var call = client.VideoControlPauseAsync(request, cancellationToken: _cts.Token);
            trackTasks.Add(call.ResponseAsync);
        }
        await Task.WhenAll(trackTasks);
    }
    public async Task PreviousFrame()
    {
        List<Task> trackTasks = new List<Task>();

        foreach (var cameraView in VideoCameraViews)
        {
            TryGetClient(cameraView, out var client, out var cameraId);

            var request = new CvsCameraIdRequest { CameraId = cameraView.Camera.Id };
            var call = client.VideoControlPrevFrameAsync(request, cancellationToken: _cts.Token);
            trackTasks.Add(call.ResponseAsync);
        }
        await Task.WhenAll(trackTasks);
    }
    public async Task Resume()
    {
        List<Task> trackTasks = new List<Task>();

        foreach (var cameraView in VideoCameraViews)
        {
            TryGetClient(cameraView, out var client, out var cameraId);

            var request = new CvsCameraIdRequest { CameraId = cameraView.Camera.Id };
            var call = client.VideoControlPlayAsync(request, cancellationToken: _cts.Token);
            trackTasks.Add(call.ResponseAsync);
        }
        await Task.WhenAll(trackTasks);
    }

    async Task SeekInternal()
    {
        List<Task> trackTasks = new List<Task>();

        foreach (var cameraView in VideoCameraViews)
        {
            TryGetClient(cameraView, out var client, out var cameraId);

            var request = new SetCvsCameraField { Id = cameraView.Camera.Id, Value = _seekTime };
            var call = client.VideoControlSeekAsync(request, cancellationToken: _cts.Token);
            trackTasks.Add(call.ResponseAsync);
        }
        await Task.WhenAll(trackTasks);
    }
    public Task Seek(double time)
    {
        // Debounces seeks: each call cancels the pending invoke and schedules a new one 0.1
        // seconds later, so a rapid series of calls sends one seek with the last time. The
        // returned task completes before any seek is sent.
        _seekTime = time;
        CancelInvoke(nameof(SeekInternal));
        Invoke(nameof(SeekInternal), 0.1f);
        return Task.CompletedTask;
    }
    public Task SetSpeed(double speed)
    {
        return Task.CompletedTask;
    }
    public async Task Stop()
    {
        // Stop only pauses the cameras and does not move the position.
        await Pause();
    }

    #endregion

    /// <summary>
    /// Cancels any RPCs still in flight so they do not complete after the object is gone, and
    /// closes the channels.
    /// </summary>
    void OnDestroy()
    {
        _cts?.Cancel();
        foreach (var channel in _channelByEndpoint.Values)
        {
            // ShutdownAsync is not awaited, so OnDestroy returns while the channels are still
            // closing.
            channel.ShutdownAsync();
        }
    }

    void Start()
    {
        // When a required field is unassigned, this returns early and _provider stays unset.
        if (!this.AreFieldsAssigned(nameof(VideoPlaybackIndicator), nameof(PlaybackController), nameof(CameraVisulizationContorller)))
        {
            return;
        }
        // Start runs before the first Update replaces PlaybackManager with this object, so the
        // original provider can be restored later.
        _provider = PlaybackController.PlaybackManager;
    }

    /// <summary>
    /// Update is async void: Unity does not wait for it, so OnVideoStarted finishes on later frames
    /// while _isVideoPlayback already blocks a restart.
    /// </summary>
    async void Update()
    {
        // Comparing with true makes a null dictionary count as no video playback.
        bool isPlayback = CameraVisulizationContorller.CameraViewByCameraId?.Values.Any(i => i.Camera.Type == CameraTypes.VideoFile) == true;

        VideoPlaybackIndicator.SetActive(isPlayback);
        // Assigned every frame, not only when the state changes.
        PlaybackController.PlaybackManager = isPlayback ? this : _provider;

        if (isPlayback)
        {
            if (_isVideoPlayback == false)
            {
                await OnVideoStarted();
            }
        }
        else if (isPlayback == false && _isVideoPlayback)
        {
            // Clearing it makes the next appearance of a video camera fetch the duration again.
            _isVideoPlayback = false;
        }
    }
}
