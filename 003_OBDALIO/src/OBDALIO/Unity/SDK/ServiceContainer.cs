using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO.GRPC.OMS;
using OBDALIO.Unity.SDK.Clients;
using OMS.Core;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// The components registered at the registration server, as last sent by it, and what the
    /// studio reaches them with. Changes arrive on a worker thread, where OnRegistrationChanged is
    /// raised.
    /// </summary>
    public class ServiceContainer
    {
        private readonly object _lock = new object();
        private ComponentDescriptor[] _components = Array.Empty<ComponentDescriptor>();
        private Dictionary<string, Device> _deviceById = new Dictionary<string, Device>();
        private Dictionary<string, CameraFeedClient> _cameraFeedClientById = new Dictionary<string, CameraFeedClient>();

        public ServiceContainer()
        {
            SkeletonClient = new SkeletonClient(this);
        }

        public event EventHandler OnRegistrationChanged;

        /// <summary>
        /// The registration server's endpoint, once one was found.
        /// </summary>
        public IPEndPoint RegistrationServiceEndpoint { get; private set; }

        /// <summary>
        /// True from the server's first list until the connection ends.
        /// </summary>
        public bool IsConnected { get; private set; }

        public IEnumerable<ComponentDescriptor> ConnectedComponents => _components;

        /// <summary>
        /// The registered phones and other devices. A device keeps its instance while it stays
        /// registered.
        /// </summary>
        public IEnumerable<Device> Devices { get; private set; } = Array.Empty<Device>();

        /// <summary>
        /// One client per registered camera feed service.
        /// </summary>
        public IEnumerable<CameraFeedClient> CameraFeedClients { get; private set; } = Array.Empty<CameraFeedClient>();

        public SkeletonClient SkeletonClient { get; }

        /// <summary>
        /// The first registered component that offers the service; null when none does.
        /// </summary>
        public ComponentDescriptor FindService(string service)
        {
            return _components.FirstOrDefault(c => c.Services.Contains(service));
        }

        /// <summary>
        /// Follows the server's lists until the connection ends or the token is cancelled, then
        /// empties the container.
        /// </summary>
        internal async Task FollowAsync(RegistrationClient client, CancellationToken cancellationToken)
        {
            RegistrationServiceEndpoint = client.Endpoint;
            try
            {
                await client.WatchComponents(components => SetComponents(components, true), cancellationToken);
            }
            finally
            {
                SetComponents(Array.Empty<ComponentDescriptor>(), false);
            }
        }

        private void SetComponents(ComponentDescriptor[] components, bool isConnected)
        {
            lock (_lock)
            {
                var devices = new Dictionary<string, Device>();
                var cameraFeedClients = new Dictionary<string, CameraFeedClient>();
                foreach (var component in components)
                {
                    var id = component.GetUniqueId();
                    if (component.Type == ComponentType.Phone || component.Type == ComponentType.Device)
                    {
                        devices[id] = _deviceById.TryGetValue(id, out var device) ? device : new Device(component);
                    }
                    if (component.Services.Contains("CameraFeedService"))
                    {
                        cameraFeedClients[id] = _cameraFeedClientById.TryGetValue(id, out var client) ? client : new CameraFeedClient(component);
                    }
                }
                _deviceById = devices;
                _cameraFeedClientById = cameraFeedClients;
                Devices = devices.Values.ToArray();
                CameraFeedClients = cameraFeedClients.Values.ToArray();
                _components = components;
                IsConnected = isConnected;
            }
            OnRegistrationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
