/*
 * Hosts a gRPC server that exposes the skeleton and object detection services on a free local TCP
 * port, and separately finds and registers with OMS. Start creates the cancellation source, fills
 * in the component descriptor, starts the server, and then launches a background loop. That loop
 * runs discovery, registers, waits on the registration task, and repeats until cancellation.
 * IsConnected is set while a registration is being awaited and cleared when it ends or on
 * shutdown. ShutdownAsync stops both services, cancels the loop, shuts down the registration
 * client and awaits the server shutdown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.Grpc.Utilities;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using OMS.Core;
using SystemInfo = UnityEngine.SystemInfo;

public class PicoCVS
{
    private bool _isRunning;
    private Server _server;
    private CancellationTokenSource _cancellationTokenSource;
    private RegistrationClient _registrationClient;
    /// <summary>
    /// This descriptor is created once and reused on every Start, so StartServices overwrites each
    /// field and clears Services before adding to it.
    /// </summary>
    private ComponentDescriptor _registeredComponent = new ComponentDescriptor();
    private System.Net.IPAddress _localAddress;
    private int _port;
    private string _endpoint;

    /// <summary>
    /// Gets emulator settings.
    /// </summary>
    public IEmulatorSettings Settings { get; private set; }

    /// <summary>
    /// Gets a value indicating if CVS is connected with OMS.
    /// </summary>
    public bool IsConnected { get; private set; }

    public PicoSkeletonService SkeletonService { get; private set; }

    public PicoObjectDetectionService ObjectDetectionService { get; private set; }
    
    /// <summary>
    /// Gets a value indicating if services are running.
    /// </summary>
    public bool IsRunning => _isRunning;

    /// <summary>
    /// Pico GRPC host.
    /// </summary>
    /// <param name="settings">Emulator settings.</param>
    public PicoCVS(IEmulatorSettings settings)
    {
        Settings = settings;
        SkeletonService = new PicoSkeletonService(Settings.SkeletonSettings);
        ObjectDetectionService = new PicoObjectDetectionService(Settings.ObjectDetectionSettings);
    }

    /// <summary>
    /// This waits until a server is found or the token is cancelled; on failure _registrationClient
    /// is null.
    /// </summary>
    private async Task DiscoverOMS()
    {
        var componentPreferences = new ComponentPreferences
        {
            Type = ComponentType.RPC,
            Protocol = ComponentProtocol.Udp,
            Platform = PlatformType.PicoHeadset,
            Port = OmsSettings.DiscoveryPort,
        };
        (bool success, RegistrationClient registrationClient) = await DiscoveryClient.DiscoverOmsAsyncContinous(1000, componentPreferences, _cancellationTokenSource);
        // Discovery also returns when the token is cancelled, so a failed or cancelled search
        // leaves the client null for ConnectToOMS to check.
        _registrationClient = success ? registrationClient : null;
    }

    private async Task RegisterAndKeepAlive()
    {
        this.Log($"Registering component: {_registeredComponent}.");
        // Register's task is taken here but not awaited yet, so IsConnected becomes true as soon
        // as the call returns and stays true while the task is pending.
        var registration = _registrationClient.Register(_registeredComponent);
        this.Log($"Registration completed.");
        IsConnected = true;
        try
        {
            await registration;
        }
        finally
        {
            // Runs whether the registration completes or throws, so a fault never leaves
            // IsConnected stuck at true.
            IsConnected = false;
        }
    }

    private async Task ConnectToOMS()
    {
        await DiscoverOMS();
        
        // Checking cancellation first stops a shutdown that lands during discovery from
        // registering again.
        if (_cancellationTokenSource?.IsCancellationRequested == true || _registrationClient == null)
        {
            return;
        }
        await RegisterAndKeepAlive();
    }

    private void StartConnectToOMSLoop()
    {
        // The loop is fire-and-forget. If ConnectToOMS throws, the loop ends with no further
        // reconnects, and the continuation below only logs the exception.
        Task.Run(async() =>
        {
            // Reads the field each pass, so Start must assign a fresh source before calling this
            // method.
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                await ConnectToOMS();
                this.Log($"Connection to OMS lost, trying to reconnect!");
            }
            this.Log($"Connection to OMS lost!");
        })
        .ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                this.LogError($"Error: {t.Exception.Message}");
            }
        });
    }

    public void StartServices()
    {
        _localAddress = NetworkUtils.GetLocalIPAddress();
        // The port is picked before the server binds. The same value goes into both the ServerPort
        // and the descriptor that OMS receives.
        _port = NetworkUtils.GetFreeTcpPort();
        _endpoint = $"{_localAddress}:{_port}";

        // The Id and Name append a fixed suffix to the Unity device identifier and device name, so
        // they stay the same across restarts on one device.
        _registeredComponent.Id = SystemInfo.deviceUniqueIdentifier + "PicoCVS";
        _registeredComponent.Ip = _localAddress.ToString();
        _registeredComponent.Port = _port;
        _registeredComponent.Name = $"{SystemInfo.deviceName}PicoCVS";
        _registeredComponent.Platform = PlatformType.Unknown;
        // Without this Clear, a second Start would add both service names again.
        _registeredComponent.Services.Clear();
        _registeredComponent.Services.Add("SkeletonService");
        _registeredComponent.Services.Add("6DofService");
        _registeredComponent.MacAddress = NetworkUtils.GetMacAddress();
        _registeredComponent.Type = ComponentType.Dvs;
        
        this.Log($"Starting services on {_endpoint}.");
        SkeletonService.Start();
        ObjectDetectionService.Start();
        _server = new Server
        {
            Services = { 
                OBDALIO.GRPC.CVS.SkeletonService.BindService(SkeletonService), 
                OBDALIO.GRPC.CVS.ObjectDetectionService.BindService(ObjectDetectionService)
            },
            Ports = { new ServerPort(_localAddress.ToString(), _port, ServerCredentials.Insecure) }
        };
        this.Log("Before calling GRPC server start.");
        _server.Start();
        this.Log("Services started.");
    }

    /// <summary>
    /// Starts CVS services.
    /// </summary>
    public void Start()
    {
        if (_isRunning)
        {
            UnityThread.Log.Warning($"{GetType().Name}: Cannot start service. Service is already running.");
            return;
        }
        // Each Start gets a new source, because the one cancelled by a previous shutdown would end
        // the loop at once.
        _cancellationTokenSource = new CancellationTokenSource();
        StartServices();
        // Set only after StartServices returns, so if the server fails to start, the object is not
        // marked as running and no OMS loop begins.
        _isRunning = true;
        StartConnectToOMSLoop();
    }

    /// <summary>
    /// Stops CVS services.
    /// </summary>
    public async Task ShutdownAsync()
    {
        try
        {
            if (!_isRunning)
            {
                this.LogWarning($"Cannot stop service. Service is not running.");
                return;
            }
            
            SkeletonService.Stop();
            ObjectDetectionService.Stop();
            _cancellationTokenSource?.Cancel();
            _registrationClient?.Shutdown();
            
            // Falls back to a completed task when no server was ever created.
            await (_server?.ShutdownAsync() ?? Task.CompletedTask);

            _isRunning = false;
            IsConnected = false;

            this.Log($"Successfully completed.");
        }
        catch (Exception e)
        {
            this.LogError($"Error: {e.Message}. {e.StackTrace}");
        }
    }
}
