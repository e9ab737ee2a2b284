using System;
using System.Net;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.OMS;
using OBDALIO.Unity.SDK;

namespace OMS.Core
{
    /// <summary>
    /// The registration server's client, on one channel to the endpoint discovery found.
    /// </summary>
    public class RegistrationClient
    {
        private readonly Channel _channel;
        private readonly RegistrationService.RegistrationServiceClient _client;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public IPEndPoint Endpoint { get; }

        public RegistrationClient(IPEndPoint endpoint)
        {
            Endpoint = endpoint;
            // The channel keeps its connection to itself: gRPC otherwise shares one among the channels
            // to the endpoint, and a channel to a server gone from that port, waiting out its reconnect
            // backoff (up to two minutes), would hold the calls to a new server there until then.
            _channel = new Channel(endpoint.ToString(), ChannelCredentials.Insecure,
                new[] { new ChannelOption("grpc.use_local_subchannel_pool", 1) });
            _client = new RegistrationService.RegistrationServiceClient(_channel);
        }

        /// <summary>
        /// Registers the component. The registration lasts while the call is open, so the task
        /// completes when it ends: the server refused or dropped it, the server is gone, or
        /// Shutdown was called.
        /// </summary>
        public async Task Register(ComponentDescriptor component)
        {
            try
            {
                using var call = _client.Register(component, cancellationToken: _cts.Token);
                while (await call.ResponseStream.MoveNext())
                {
                    var reply = call.ResponseStream.Current;
                    if (!reply.Accepted)
                    {
                        this.LogWarning($"Registration of {component.Id} refused: {reply.Message}");
                    }
                }
            }
            catch (RpcException e) when (!_cts.IsCancellationRequested)
            {
                this.LogWarning($"Registration of {component.Id} ended: {e.Status.Detail}");
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Hands every list of registered components the server sends to onChanged, until the
        /// server is gone, the token is cancelled or Shutdown was called.
        /// </summary>
        public async Task WatchComponents(Action<ComponentDescriptor[]> onChanged, CancellationToken cancellationToken)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, cancellationToken);
            try
            {
                using var call = _client.WatchComponents(new Empty(), cancellationToken: linked.Token);
                while (await call.ResponseStream.MoveNext())
                {
                    onChanged(call.ResponseStream.Current.Components.ToArray());
                }
            }
            catch (RpcException e) when (!linked.IsCancellationRequested)
            {
                this.LogWarning($"Lost the registration server at {Endpoint}: {e.Status.Detail}");
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Ends the calls in progress and closes the channel.
        /// </summary>
        public void Shutdown()
        {
            _cts.Cancel();
            _channel.ShutdownAsync();
        }
    }
}
