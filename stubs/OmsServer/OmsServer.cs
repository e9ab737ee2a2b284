// Stand-in for the registration server (OMS): answers UDP discovery, keeps each component's registration while its call stays open, and serves the registered components; plain state-keeping, on 127.0.0.1 unless told otherwise.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.OMS;
using static Servers.ServerProcess;

namespace Servers
{
    // OmsServer [--address 127.0.0.1] [--port 0] [--discovery-port 60666] [--parent <pid>]
    // --port 0 takes a free port, which discovery announces; with --parent it exits when that process does.
    static class OmsServer
    {
        static int Main(string[] args)
        {
            var address = IPAddress.Parse(Option(args, "--address", "127.0.0.1"));
            var port = int.Parse(Option(args, "--port", "0"));
            var discoveryPort = int.Parse(Option(args, "--discovery-port", "60666"));
            var parent = Option(args, "--parent", null);

            var stopping = new CancellationTokenSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopping.Cancel(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stopping.Cancel();

            var registry = new Registry();
            var server = new Server
            {
                Services = { RegistrationService.BindService(new RegistrationServiceImpl(registry, stopping.Token)) },
                Ports = { new ServerPort(address.ToString(), port, ServerCredentials.Insecure) },
            };
            server.Start();
            var boundPort = server.Ports.First().BoundPort;

            using var udp = new UdpClient(new IPEndPoint(address, discoveryPort));
            var discovery = AnswerDiscoveryAsync(udp, new DiscoveryReply { Ip = address.ToString(), Port = boundPort }, stopping.Token);
            Console.WriteLine($"Registration server on {address}:{boundPort}, discovery on UDP port {discoveryPort}.");

            if (parent != null)
            {
                WatchParent(int.Parse(parent), stopping);
            }

            try
            {
                discovery.Wait();
            }
            catch (AggregateException)
            {
            }
            server.KillAsync().Wait();
            return 0;
        }

        // Every datagram is taken as a request and answered with the registration endpoint.
        static async Task AnswerDiscoveryAsync(UdpClient udp, DiscoveryReply reply, CancellationToken token)
        {
            var bytes = reply.ToByteArray();
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var received = await udp.ReceiveAsync(token);
                    var request = DiscoveryRequest.Parser.ParseFrom(received.Buffer);
                    Console.WriteLine($"Discovery from {received.RemoteEndPoint} ({request.Type}, platform {request.PlatformId}).");
                    await udp.SendAsync(bytes, bytes.Length, received.RemoteEndPoint);
                }
                catch (InvalidProtocolBufferException)
                {
                }
                catch (SocketException)
                {
                    // The asker went away before the answer (reported on the next receive on some systems).
                }
            }
        }
    }

    // The registered components by Id; a second registration under an Id ends the first.
    sealed class Registry
    {
        public sealed class Entry
        {
            public ComponentDescriptor Component;
            public readonly CancellationTokenSource Ended = new CancellationTokenSource();
        }

        readonly object _lock = new object();
        readonly Dictionary<string, Entry> _entryById = new Dictionary<string, Entry>();
        TaskCompletionSource _changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        public Entry Add(ComponentDescriptor component)
        {
            var entry = new Entry { Component = component };
            lock (_lock)
            {
                if (_entryById.TryGetValue(component.Id, out var previous))
                {
                    previous.Ended.Cancel();
                }
                _entryById[component.Id] = entry;
                Signal();
            }
            return entry;
        }

        public void Remove(Entry entry)
        {
            lock (_lock)
            {
                if (_entryById.TryGetValue(entry.Component.Id, out var current) && current == entry)
                {
                    _entryById.Remove(entry.Component.Id);
                    Signal();
                }
            }
        }

        // The components now, and a task that completes at the next change.
        public (ComponentDescriptor[] components, Task changed) Snapshot()
        {
            lock (_lock)
            {
                return (_entryById.Values.Select(e => e.Component).ToArray(), _changed.Task);
            }
        }

        void Signal()
        {
            var changed = _changed;
            _changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            changed.SetResult();
        }
    }

    sealed class RegistrationServiceImpl : RegistrationService.RegistrationServiceBase
    {
        readonly Registry _registry;
        readonly CancellationToken _stopping;

        public RegistrationServiceImpl(Registry registry, CancellationToken stopping)
        {
            _registry = registry;
            _stopping = stopping;
        }

        public override async Task Register(ComponentDescriptor request, IServerStreamWriter<RegistrationReply> responseStream, ServerCallContext context)
        {
            if (string.IsNullOrEmpty(request.Id))
            {
                await responseStream.WriteAsync(new RegistrationReply { Accepted = false, Message = "A component needs an Id." });
                return;
            }

            var entry = _registry.Add(request);
            Console.WriteLine($"Registered {request.Name} ({request.Id}) at {request.Ip}:{request.Port}: {string.Join(", ", request.Services)}.");
            try
            {
                await responseStream.WriteAsync(new RegistrationReply { Accepted = true });
                using var ended = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken, entry.Ended.Token, _stopping);
                await Task.Delay(Timeout.Infinite, ended.Token);
            }
            catch (Exception e) when (e is OperationCanceledException || e is InvalidOperationException || e is RpcException)
            {
            }
            finally
            {
                _registry.Remove(entry);
                Console.WriteLine($"Unregistered {request.Name} ({request.Id}).");
            }
        }

        public override async Task WatchComponents(Empty request, IServerStreamWriter<ComponentList> responseStream, ServerCallContext context)
        {
            using var ended = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken, _stopping);
            try
            {
                while (!ended.IsCancellationRequested)
                {
                    var (components, changed) = _registry.Snapshot();
                    var list = new ComponentList();
                    list.Components.Add(components);
                    await responseStream.WriteAsync(list);
                    await changed.WaitAsync(ended.Token);
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is InvalidOperationException || e is RpcException)
            {
            }
        }
    }
}
