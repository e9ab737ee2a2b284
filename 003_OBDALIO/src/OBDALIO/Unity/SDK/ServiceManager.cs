using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO.GRPC.OMS;
using OMS.Core;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Finds the registration server (OMS) and follows who is registered there, and starts or stops
    /// a local registration server on request. The search starts in Start and goes on in the
    /// background until Disconnect; a lost server is searched for again.
    /// </summary>
    public class ServiceManager : Singleton<ServiceManager>
    {
        /// <summary>
        /// The local registration server's program, found next to the application.
        /// </summary>
        public const string OmsServerName = "OmsServer";

        [Tooltip("Milliseconds between discovery requests while no registration server answers.")]
        public int DiscoveryInterval = 1000;

        private ServiceContainer _server;
        private CancellationTokenSource _cts;
        private Process _omsProcess;

        /// <summary>
        /// The registered components; null until the manager has started.
        /// </summary>
        public static ServiceContainer Server { get; private set; }

        public static bool IsConnected => Server?.IsConnected == true;

        /// <summary>
        /// True when a camera vision server is registered.
        /// </summary>
        public static bool IsCvsConnected => GetMainServerComponents().Any();

        public event EventHandler OnStarted;

        public event EventHandler OnRegistrationChanged;

        /// <summary>
        /// Starts a registration server on this machine, at OmsSettings.Address and DiscoveryPort,
        /// or stops the one it started. True while that server runs.
        /// </summary>
        public bool RunOMS
        {
            get => _omsProcess != null && !_omsProcess.HasExited;
            set
            {
                if (value)
                {
                    StartOms();
                }
                else
                {
                    StopOms();
                }
            }
        }

        /// <summary>
        /// The registered camera vision servers.
        /// </summary>
        public static IEnumerable<ComponentDescriptor> GetMainServerComponents()
        {
            return Server?.ConnectedComponents.Where(c => c.Type == ComponentType.Dvs).ToArray() ?? Array.Empty<ComponentDescriptor>();
        }

        public static ComponentDescriptor[] FindComponentsByService(string service)
        {
            return Server?.ConnectedComponents.Where(c => c.Services.Contains(service)).ToArray() ?? Array.Empty<ComponentDescriptor>();
        }

        public static ComponentDescriptor FindComponentByService(string service)
        {
            return FindComponentsByService(service).FirstOrDefault();
        }

        /// <summary>
        /// Completes with the components that offer the service, once at least one does.
        /// </summary>
        public static async Task<IEnumerable<ComponentDescriptor>> WaitForService(string service)
        {
            ComponentDescriptor[] components;
            while ((components = FindComponentsByService(service)).Length == 0)
            {
                await Task.Delay(100);
            }
            return components;
        }

        /// <summary>
        /// Stops following the registration server until Reconnect.
        /// </summary>
        public void Disconnect()
        {
            _cts?.Cancel();
            _cts = null;
        }

        public void Reconnect()
        {
            Disconnect();
            Connect();
        }

        private void Start()
        {
            Server = _server = new ServiceContainer();
            _server.OnRegistrationChanged += (sender, e) => OnRegistrationChanged?.Invoke(this, e);
            Connect();
            OnStarted?.Invoke(this, EventArgs.Empty);
        }

        private void OnDestroy()
        {
            Disconnect();
            StopOms();
            if (Server == _server)
            {
                Server = null;
            }
        }

        private void Connect()
        {
            if (_server == null)
            {
                return;
            }
            var cts = _cts = new CancellationTokenSource();
            var server = _server;
            var interval = DiscoveryInterval;
            Task.Run(() => FollowLoop(server, interval, cts));
        }

        private async Task FollowLoop(ServiceContainer server, int interval, CancellationTokenSource cts)
        {
            var preferences = new ComponentPreferences { Protocol = ComponentProtocol.Udp, Port = OmsSettings.DiscoveryPort };
            while (!cts.IsCancellationRequested)
            {
                var (success, client) = await DiscoveryClient.DiscoverOmsAsyncContinous(interval, preferences, cts);
                if (!success)
                {
                    break;
                }
                Logger.Info(this, $"Found the registration server at {client.Endpoint}.");
                try
                {
                    await server.FollowAsync(client, cts.Token);
                }
                finally
                {
                    client.Shutdown();
                }

                // A server that answers discovery but not its calls is asked again only after a pause.
                try
                {
                    await Task.Delay(interval, cts.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private void StartOms()
        {
            if (RunOMS)
            {
                return;
            }
            StopOms();

            var info = GetOmsStartInfo();
            if (info == null)
            {
                this.LogError($"Cannot run a local registration server: {OmsServerName} is not next to the application ({AppContext.BaseDirectory}).");
                return;
            }
            info.ArgumentList.Add("--address");
            info.ArgumentList.Add(OmsSettings.Address);
            info.ArgumentList.Add("--discovery-port");
            info.ArgumentList.Add(OmsSettings.DiscoveryPort.ToString());
            info.ArgumentList.Add("--parent");
            info.ArgumentList.Add(Environment.ProcessId.ToString());
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;

            var process = new Process { StartInfo = info };
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) Logger.Info(this, e.Data); };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) Logger.Warning(this, e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            _omsProcess = process;
            this.Log($"Started a local registration server (process {process.Id}) on {OmsSettings.Address}, discovery port {OmsSettings.DiscoveryPort}.");
        }

        private void StopOms()
        {
            if (_omsProcess == null)
            {
                return;
            }
            if (!_omsProcess.HasExited)
            {
                _omsProcess.Kill();
                _omsProcess.WaitForExit(5000);
                this.Log("Stopped the local registration server.");
            }
            _omsProcess.Dispose();
            _omsProcess = null;
        }

        /// <summary>
        /// The program itself where it was built with one (OmsServer, or OmsServer.exe on Windows),
        /// else its assembly run by the dotnet host.
        /// </summary>
        private static ProcessStartInfo GetOmsStartInfo()
        {
            var folder = AppContext.BaseDirectory;
            var program = Path.Combine(folder, OperatingSystem.IsWindows() ? OmsServerName + ".exe" : OmsServerName);
            if (File.Exists(program))
            {
                return new ProcessStartInfo(program);
            }
            var assembly = Path.Combine(folder, OmsServerName + ".dll");
            if (!File.Exists(assembly))
            {
                return null;
            }
            var host = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH");
            var info = new ProcessStartInfo(string.IsNullOrEmpty(host) ? "dotnet" : host);
            info.ArgumentList.Add(assembly);
            return info;
        }
    }
}
