// Stand-in for a camera vision server (CVS): serves the camera feed and calibration services of the cameras a settings file names, and registers them with the registration server it finds by UDP discovery, as long as it runs; on 127.0.0.1 unless told otherwise.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using static Servers.ServerProcess;

namespace Servers
{
    // CvsServer --settings <file> [--address 127.0.0.1] [--port 0] [--discovery-port 60666] [--parent <pid>]
    // --port 0 takes a free port, which the registration names; with --parent it exits when that process does.
    static class CvsServer
    {
        static int Main(string[] args)
        {
            var settingsPath = Option(args, "--settings", null);
            if (settingsPath == null)
            {
                Console.Error.WriteLine("Usage: CvsServer --settings <file> [--address 127.0.0.1] [--port 0] [--discovery-port 60666] [--parent <pid>]");
                return 2;
            }
            var address = IPAddress.Parse(Option(args, "--address", "127.0.0.1"));
            var port = int.Parse(Option(args, "--port", "0"));
            var discoveryPort = int.Parse(Option(args, "--discovery-port", "60666"));
            var parent = Option(args, "--parent", null);

            CvsSettings settings;
            CvsCamera[] cameras;
            try
            {
                settings = CvsSettings.Load(settingsPath);
                cameras = settings.Cameras.Select(c => new CvsCamera(c, settings.FramePaths(c))).ToArray();
            }
            catch (Exception e) when (e is System.IO.IOException || e is System.Text.Json.JsonException || e is InvalidOperationException || e is RpcException)
            {
                Console.Error.WriteLine($"Cannot read the settings {settingsPath}: {e.Message}");
                return 1;
            }

            var stopping = new CancellationTokenSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopping.Cancel(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stopping.Cancel();

            var server = new Server
            {
                Services =
                {
                    CameraFeedService.BindService(new CameraFeedServiceImpl(cameras, new AutoTuner(settings.AutoTuneSteps, settings.AutoTuneStepMs), stopping.Token)),
                    Calibration.BindService(new CalibrationServiceImpl(cameras, settings, stopping.Token)),
                },
                Ports = { new ServerPort(address.ToString(), port, ServerCredentials.Insecure) },
            };
            server.Start();
            var boundPort = server.Ports.First().BoundPort;
            Console.WriteLine($"Camera vision server {settings.Id} on {address}:{boundPort}: {string.Join(", ", cameras.Select(c => $"{c.Id} ({c.FrameCount} frames)"))}.");

            if (parent != null)
            {
                WatchParent(int.Parse(parent), stopping);
            }

            var descriptor = new ComponentDescriptor
            {
                Id = settings.Id,
                Name = settings.Name,
                Ip = address.ToString(),
                Port = boundPort,
                Type = ComponentType.Dvs,
                Services = { "CameraFeedService", "CalibrationService" },
            };
            try
            {
                Registration.KeepRegisteredAsync(descriptor, new IPEndPoint(address, discoveryPort), stopping.Token).Wait();
            }
            catch (AggregateException)
            {
            }
            server.KillAsync().Wait();
            return 0;
        }
    }
}
