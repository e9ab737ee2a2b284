// Stand-in for a machine's watchdog: registers as an observer client and keeps the state of the process it watches and of the system that process runs, which Kill, Revive, Start, Stop and Restart change (starting up and shutting down take a set time); it commands no real process.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using OBDALIO.GRPC.OMS;
using OBDALIO.GRPC.Watchdog;

namespace Servers
{
    // WatchdogServer [--name Watchdog] [--id <name>] [--address 127.0.0.1] [--port 0] [--oms-address 127.0.0.1]
    //                [--discovery-port 60666] [--state Off|Error|Running|Dead] [--startup-seconds 1] [--shutdown-seconds 1] [--parent <pid>]
    // With --parent it exits when that process does.
    static class WatchdogServer
    {
        static int Main(string[] args)
        {
            string Option(string name, string fallback) => ServerProcess.Option(args, name, fallback);
            double Seconds(string name) => double.Parse(Option(name, "1"), CultureInfo.InvariantCulture);

            var name = Option("--name", "Watchdog");
            var address = Option("--address", "127.0.0.1");
            var state = Option("--state", "Off");
            if (!new[] { "Off", "Error", "Running", "Dead" }.Contains(state))
            {
                Console.Error.WriteLine("--state is Off, Error, Running or Dead.");
                return 2;
            }

            var stopping = new CancellationTokenSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopping.Cancel(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stopping.Cancel();

            var watchdog = new Watchdog(state, TimeSpan.FromSeconds(Seconds("--startup-seconds")), TimeSpan.FromSeconds(Seconds("--shutdown-seconds")));
            var server = new Server
            {
                Services = { WatchdogService.BindService(watchdog) },
                Ports = { new ServerPort(address, int.Parse(Option("--port", "0")), ServerCredentials.Insecure) },
            };
            server.Start();
            var port = server.Ports.First().BoundPort;
            Console.WriteLine($"Watchdog {name} on {address}:{port}, {state}.");

            var component = new ComponentDescriptor
            {
                Id = Option("--id", name),
                Name = name,
                Ip = address,
                Port = port,
                Type = ComponentType.ObserverClient,
                Services = { "WatchdogService" },
            };
            Registration.WatchParent(Option("--parent", null), stopping);
            var discovery = new IPEndPoint(IPAddress.Parse(Option("--oms-address", "127.0.0.1")), int.Parse(Option("--discovery-port", "60666")));
            var registration = Registration.KeepRegisteredAsync(component, discovery, stopping.Token);

            stopping.Token.WaitHandle.WaitOne();
            registration.Wait(2000);
            server.KillAsync().Wait();
            return 0;
        }
    }

    // The watched process (alive or dead) and its system (off, in error, starting up, running, shutting down). Starting up
    // turns into running, and shutting down into off, once their time has passed.
    sealed class Watchdog : WatchdogService.WatchdogServiceBase
    {
        readonly object _lock = new object();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly TimeSpan _startup, _shutdown;
        ProcessState _process;
        SystemState _system;
        TimeSpan _settlesAt;

        public Watchdog(string state, TimeSpan startup, TimeSpan shutdown)
        {
            _startup = startup;
            _shutdown = shutdown;
            _process = state == "Dead" ? ProcessState.Dead : ProcessState.Alive;
            _system = state == "Running" ? SystemState.Running : state == "Error" ? SystemState.Error : SystemState.Off;
        }

        void Settle()
        {
            if (_clock.Elapsed < _settlesAt)
            {
                return;
            }
            if (_system == SystemState.StartingUp)
            {
                _system = SystemState.Running;
            }
            else if (_system == SystemState.ShuttingDown)
            {
                _system = SystemState.Off;
            }
        }

        void Begin(SystemState transition, TimeSpan duration)
        {
            _system = transition;
            _settlesAt = _clock.Elapsed + duration;
            Settle();
        }

        // Runs the command on the settled state; it returns the refusal, or null when it did what it was asked.
        Task<CommandResponse> Command(string done, Func<string> command)
        {
            lock (_lock)
            {
                Settle();
                var refusal = command();
                Console.WriteLine($"{done}: {refusal ?? "done"} ({_process}, {_system}).");
                return Task.FromResult(new CommandResponse { Success = refusal == null, Message = refusal ?? done });
            }
        }

        string RefuseWhenDead() => _process == ProcessState.Dead ? "The process is dead; revive it first." : null;

        public override Task<GetStatusResponse> GetStatus(GetStatusRequest request, ServerCallContext context)
        {
            lock (_lock)
            {
                Settle();
                return Task.FromResult(new GetStatusResponse { ProcessState = _process, SystemState = _system });
            }
        }

        // Without Force, a running system is not killed.
        public override Task<CommandResponse> KillProcess(KillProcessRequest request, ServerCallContext context) => Command("Killed", () =>
        {
            if (_process == ProcessState.Dead)
            {
                return "The process is dead already.";
            }
            if (!request.Force && (_system == SystemState.Running || _system == SystemState.StartingUp))
            {
                return "The system is running; stop it first or kill with force.";
            }
            _process = ProcessState.Dead;
            _system = SystemState.Off;
            return null;
        });

        public override Task<CommandResponse> ReviveProcess(ReviveProcessRequest request, ServerCallContext context) => Command("Revived", () =>
        {
            if (_process == ProcessState.Alive)
            {
                return "The process is alive.";
            }
            _process = ProcessState.Alive;
            _system = SystemState.Off;
            return null;
        });

        public override Task<CommandResponse> StartSystem(StartSystemRequest request, ServerCallContext context) => Command("Started", () =>
        {
            var refusal = RefuseWhenDead();
            if (refusal != null)
            {
                return refusal;
            }
            if (_system != SystemState.Off && _system != SystemState.Error)
            {
                return $"The system is not off ({_system}).";
            }
            Begin(SystemState.StartingUp, _startup);
            return null;
        });

        public override Task<CommandResponse> StopSystem(StopSystemRequest request, ServerCallContext context) => Command("Stopped", () =>
        {
            var refusal = RefuseWhenDead();
            if (refusal != null)
            {
                return refusal;
            }
            if (_system != SystemState.Running && _system != SystemState.StartingUp)
            {
                return $"The system is not running ({_system}).";
            }
            Begin(SystemState.ShuttingDown, _shutdown);
            return null;
        });

        // Stops what runs and starts again: starting up takes both times.
        public override Task<CommandResponse> RestartSystem(RestartSystemRequest request, ServerCallContext context) => Command("Restarted", () =>
        {
            var refusal = RefuseWhenDead();
            if (refusal != null)
            {
                return refusal;
            }
            if (_system == SystemState.ShuttingDown)
            {
                return "The system is shutting down.";
            }
            Begin(SystemState.StartingUp, _system == SystemState.Running || _system == SystemState.StartingUp ? _shutdown + _startup : _startup);
            return null;
        });
    }
}
