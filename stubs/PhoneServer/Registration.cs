// Part of the servers' stand-ins (camera vision server, phone, watchdog): finds the registration server by UDP discovery and keeps a component registered there, and lets its programs stop with the process that started them.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using OBDALIO.GRPC.OMS;

namespace Servers
{
    static class Registration
    {
        // Cancels the source when the process with that id exits (or is gone already).
        public static void WatchParent(string pid, CancellationTokenSource stopping)
        {
            if (pid == null)
            {
                return;
            }
            ServerProcess.WatchParent(int.Parse(pid), stopping);
        }

        // Registers the component and registers it again whenever the registration ends, until the token is cancelled.
        public static async Task KeepRegisteredAsync(ComponentDescriptor component, IPEndPoint discovery, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                var endpoint = await DiscoverAsync(component, discovery, token);
                if (endpoint == null)
                {
                    return;
                }
                var channel = new Channel(endpoint, ChannelCredentials.Insecure);
                try
                {
                    var client = new RegistrationService.RegistrationServiceClient(channel);
                    using var call = client.Register(component, cancellationToken: token);
                    while (await call.ResponseStream.MoveNext(token))
                    {
                        var reply = call.ResponseStream.Current;
                        Console.WriteLine(reply.Accepted ? $"Registered {component.Name} at {endpoint}." : $"Registration refused: {reply.Message}");
                    }
                }
                catch (Exception e) when (e is RpcException || e is OperationCanceledException)
                {
                }
                finally
                {
                    await channel.ShutdownAsync();
                }
                try
                {
                    await Task.Delay(1000, token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        // Asks the discovery port once a second until a reply names the registration endpoint ("ip:port"); null when cancelled.
        static async Task<string> DiscoverAsync(ComponentDescriptor component, IPEndPoint discovery, CancellationToken token)
        {
            var request = new DiscoveryRequest { Type = component.Type, PlatformId = component.PlatformId }.ToByteArray();
            using var udp = new UdpClient(discovery.AddressFamily);
            while (!token.IsCancellationRequested)
            {
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(token);
                wait.CancelAfter(1000);
                try
                {
                    await udp.SendAsync(request, request.Length, discovery);
                    var result = await udp.ReceiveAsync(wait.Token);
                    var reply = DiscoveryReply.Parser.ParseFrom(result.Buffer);
                    var ip = string.IsNullOrEmpty(reply.Ip) ? result.RemoteEndPoint.Address.ToString() : reply.Ip;
                    return $"{ip}:{reply.Port}";
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e) when (e is SocketException || e is InvalidProtocolBufferException)
                {
                    try
                    {
                        await Task.Delay(1000, token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }
            return null;
        }
    }
}
