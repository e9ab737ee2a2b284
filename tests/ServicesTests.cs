/*
 * Runs the main scene and drives the ServiceManager: setting RunOMS starts or stops a local
 * registration server, and the tests step frames until IsConnected follows. The constructor gives
 * each test its own free discovery port before any scene is built. Components registered through a
 * RegistrationClient count toward the registration counters and FindComponentsByService. After
 * Shutdown closes the client they disappear again. Discovery with no server and TryWriteAsync on a
 * stream writer are tested on their own, without the scene.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.Grpc.Utilities;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.CameraAdapters;
using OMS.Core;
using UnityEngine.UI;
using Xunit;
using static World;

// The services bar's registry side (the registration server found, run locally, lost and found again), the
// device counters and the camera adapters, run in the main scene against the registration server's
// stand-in, which the manager starts on 127.0.0.1 on a discovery port of each test's own.
public class ServicesTests : IDisposable
{
    public ServicesTests()
    {
        // xUnit makes a new instance for each test, so every test sets a fresh port here before
        // Start builds the scene.
        OmsSettings.DiscoveryPort = StandInServer.FreeUdpPort();
    }

    // The manager lets go of the registration server and stops the one it started, and the frames run
    // the work its last change queued, so that none is left for the next test's world.
    public void Dispose()
    {
        World.StopServices();
    }

    /// <summary>
    /// Starts from a fresh world and a main scene with no takes, with two frames to set it up.
    /// </summary>
    static void Start()
    {
        World.Reset();
        MainScene.Build(new string[0]);
        World.Step(2);
    }

    /// <summary>
    /// This reads ServiceManager.Server, so it is only called after IsConnected is true.
    /// </summary>
    static RegistrationClient Registrar() => new RegistrationClient(ServiceManager.Server.RegistrationServiceEndpoint);

    // ---- service status bar ----

    [Fact]
    public void RunOmsStartsALocalRegistrationServerThatTheManagerFindsAndFollows()
    {
        Start();
        // Thirty frames without RunOMS show that no server turns up by itself.
        World.Step(30);
        Assert.False(ServiceManager.IsConnected);

        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);
        Assert.Equal("127.0.0.1", ServiceManager.Server.RegistrationServiceEndpoint.Address.ToString());
        Assert.Empty(ServiceManager.Server.ConnectedComponents);

        MainScene.ServiceManager.RunOMS = false;
        StepUntil(() => !ServiceManager.IsConnected);

        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);
        Assert.Empty(World.Errors);
    }

    // ---- device counters and XR tracking ----

    class CameraFeed : CameraFeedService.CameraFeedServiceBase
    {
        /// <summary>
        /// Three cameras are returned, one of them an undistorted copy, and the counter is expected
        /// to show 2.
        /// </summary>
        public override Task<CvsCameraInfoList> GetAvailableCameras(Empty request, ServerCallContext context)
        {
            var list = new CvsCameraInfoList();
            list.CameraInfos.Add(new[] { "cam0", "cam1", "cam1_undistorted" }.Select(id => new CvsCameraInfo { Id = id, Width = 1920, Height = 1080, FrameRate = 60 }));
            return Task.FromResult(list);
        }
    }

    [Fact]
    public void TheCountersShowTheRealCvsCamerasAndTheRemotePhonesAndHeadsetsAndTheButtonSwitchesTracking()
    {
        Start();
        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);

        // Port 0 lets gRPC pick a free port, and the descriptor below reads that port back from
        // BoundPort.
        var feed = new Server { Services = { CameraFeedService.BindService(new CameraFeed()) }, Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) } };
        feed.Start();
        var registrar = Registrar();
        try
        {
            var cvs = new ComponentDescriptor { Id = "cvs", Type = ComponentType.Dvs, Ip = "127.0.0.1", Port = feed.Ports.First().BoundPort, Services = { "CameraFeedService" } };
            var phone = new ComponentDescriptor { Id = "phone", Type = ComponentType.Phone, Platform = PlatformType.Android, MacAddress = "0A0000000001", Ip = "127.0.0.1", Port = 1 };
            // This phone carries this machine's MAC address. Two phones are registered, but the
            // mobile counter is expected to show 1, so only the remote phone counts.
            var localPhone = new ComponentDescriptor { Id = "local phone", Type = ComponentType.Phone, Platform = PlatformType.AndroidDebug, MacAddress = NetworkUtils.GetMacAddress(), Ip = "127.0.0.1", Port = 2 };
            var headset = new ComponentDescriptor { Id = "headset", Type = ComponentType.Device, Platform = PlatformType.PicoHeadset, MacAddress = "0A0000000002", Ip = "127.0.0.1", Port = 3 };
            foreach (var component in new[] { cvs, phone, localPhone, headset })
            {
                // The Register call is left running. A registration counts while its call is open,
                // as the last registry test shows.
                _ = registrar.Register(component);
            }

            var registration = MainScene.Registration;
            // The expected counts are 2 CVS cameras, the one remote phone and the one headset.
            StepUntil(() => Counts(registration) == "2 1 1");

            Assert.False(MainScene.HeadsetTracker.enabled);
            registration.ToggleXRHeadsetTracking.onClick.Invoke();
            Assert.True(MainScene.HeadsetTracker.enabled);

            // Closing the client ends every registration, so all three counters go back to 0.
            registrar.Shutdown();
            StepUntil(() => Counts(registration) == "0 0 0");
            Assert.True(World.Errors.Count == 0, string.Join(" | ", World.Errors));
        }
        finally
        {
            // This runs on every path, so a failed assert still closes the client and stops the
            // feed server.
            registrar.Shutdown();
            var killed = feed.KillAsync();
            // The kill is waited for by stepping frames until it completes.
            StepUntil(() => killed.IsCompleted);
        }
    }

    /// <summary>
    /// Joins the CVS, mobile and XR counter texts with spaces, for example "2 1 1".
    /// </summary>
    static string Counts(OBDALIO.Mocap.RegistrationController r) => $"{r.CvsCameraCounter.text} {r.MobileCounter.text} {r.XRCounter.text}";

    // ---- platform camera adapters ----

    [Fact]
    public void EachPlatformGetsItsCameraAdapterFromTheStart()
    {
        Start();

        Assert.IsType<AndroidCameraAdapter>(CameraAdapterFactory.Create(PlatformType.Android));
        Assert.IsType<AndroidCameraAdapter>(CameraAdapterFactory.Create(PlatformType.iOSARKit));
        Assert.IsType<DesktopCameraAdapter>(CameraAdapterFactory.Create(PlatformType.AndroidDebug));
        Assert.IsType<DesktopCameraAdapter>(CameraAdapterFactory.Create(PlatformType.WindowsPlayer));
        // A headset platform gets no camera adapter at all.
        Assert.Null(CameraAdapterFactory.Create(PlatformType.PicoHeadset));
    }

    // ---- rules of the registry ----

    [Fact]
    public void ARegistrationCountsWhileItsCallIsOpenAndAServiceWaitedForArrivesWithIt()
    {
        Start();
        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);

        // The wait starts before any component offers the service, so it can only complete when
        // the registration arrives.
        var waiting = ServiceManager.WaitForService("6DofService");
        var registrar = Registrar();
        var registration = registrar.Register(new ComponentDescriptor { Id = "cvs", Type = ComponentType.Dvs, Ip = "127.0.0.1", Port = 1, Services = { "6DofService" } });
        StepUntil(() => waiting.IsCompleted);
        Assert.Equal("cvs", Assert.Single(ServiceManager.FindComponentsByService("6DofService")).Id);
        Assert.True(ServiceManager.IsCvsConnected);
        // The Register call stays open as long as the component is registered.
        Assert.False(registration.IsCompleted);

        registrar.Shutdown();
        StepUntil(() => registration.IsCompleted, 5);
        StepUntil(() => ServiceManager.FindComponentByService("6DofService") == null);
        Assert.False(ServiceManager.IsCvsConnected);
    }

    [Fact]
    public void AfterDisconnectTheManagerStaysAwayUntilReconnect()
    {
        Start();
        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);

        MainScene.ServiceManager.Disconnect();
        StepUntil(() => !ServiceManager.IsConnected);
        // Thirty more frames show that the manager does not reconnect on its own after Disconnect.
        World.Step(30);
        Assert.False(ServiceManager.IsConnected);

        MainScene.ServiceManager.Reconnect();
        StepUntil(() => ServiceManager.IsConnected);
    }

    [Fact]
    public async Task DiscoveryWithNoServerGivesUpWhenCancelled()
    {
        var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        // Nothing listens on this fresh UDP port, so discovery can only end through the 300 ms
        // cancellation.
        var preferences = new ComponentPreferences { Protocol = ComponentProtocol.Udp, Port = StandInServer.FreeUdpPort() };

        // When cancelled, discovery returns false and a null client rather than throwing.
        var (success, client) = await DiscoveryClient.DiscoverOmsAsyncContinous(50, preferences, cts);

        Assert.False(success);
        Assert.Null(client);
    }

    class StuckWriter : IServerStreamWriter<Empty>
    {
        /// <summary>
        /// A TaskCompletionSource that is never set gives a task that never completes, so every
        /// write hangs.
        /// </summary>
        public Task Written = new TaskCompletionSource().Task;
        public WriteOptions WriteOptions { get; set; }
        public Task WriteAsync(Empty message) => Written;
    }

    [Fact]
    public async Task AStreamWriteGivesUpAfterItsTimeoutOrWhenCancelled()
    {
        var stuck = new StuckWriter();
        // With no cancellation, the 50 ms timeout alone makes the write return false.
        Assert.False(await stuck.TryWriteAsync(new Empty(), 50f, CancellationToken.None));

        var cancelled = new CancellationTokenSource(50);
        // Cancelling before the 3000 ms timeout throws OperationCanceledException instead of
        // returning false.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => stuck.TryWriteAsync(new Empty(), 3000f, cancelled.Token));

        var done = new StuckWriter { Written = Task.CompletedTask };
        Assert.True(await done.TryWriteAsync(new Empty(), 50f, CancellationToken.None));
    }
}
