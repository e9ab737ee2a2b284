using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using OBDALIO.GRPC.OMS;

namespace OMS.Core
{
    /// <summary>
    /// Finds the registration server over UDP: a DiscoveryRequest goes to the discovery port at
    /// OmsSettings.Address, and the server's DiscoveryReply names its registration endpoint.
    /// </summary>
    public static class DiscoveryClient
    {
        /// <summary>
        /// Asks again every intervalMs until a server answers, or gives up with (false, null) once
        /// the token is cancelled.
        /// </summary>
        public static async Task<(bool success, RegistrationClient client)> DiscoverOmsAsyncContinous(int intervalMs, ComponentPreferences preferences, CancellationTokenSource cancellationTokenSource)
        {
            if (preferences.Protocol != ComponentProtocol.Udp)
            {
                throw new NotSupportedException($"Discovery over {preferences.Protocol} is not supported.");
            }

            var token = cancellationTokenSource.Token;
            var target = new IPEndPoint(IPAddress.Parse(OmsSettings.Address), preferences.Port);
            var request = new DiscoveryRequest { Type = preferences.Type, PlatformId = (int)preferences.Platform }.ToByteArray();

            using var udp = new UdpClient(target.AddressFamily);
            while (!token.IsCancellationRequested)
            {
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(token);
                wait.CancelAfter(intervalMs);
                try
                {
                    await udp.SendAsync(request, request.Length, target);
                    var result = await udp.ReceiveAsync(wait.Token);
                    var reply = DiscoveryReply.Parser.ParseFrom(result.Buffer);
                    // A reply without an address means the server's own address.
                    var address = string.IsNullOrEmpty(reply.Ip) ? result.RemoteEndPoint.Address : IPAddress.Parse(reply.Ip);
                    return (true, new RegistrationClient(new IPEndPoint(address, reply.Port)));
                }
                catch (OperationCanceledException)
                {
                    // No answer within the interval: ask again.
                }
                catch (Exception e) when (e is SocketException || e is InvalidProtocolBufferException || e is FormatException)
                {
                    // Nothing listens there (some systems report it on the next receive), or the
                    // answer is not a reply: wait out the interval and ask again.
                    try
                    {
                        await Task.Delay(intervalMs, token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }
            return (false, null);
        }
    }
}
