using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// A registered camera feed service.
    /// </summary>
    public class CameraFeedClient
    {
        private const int TimeoutSeconds = 5;

        public CameraFeedClient(ComponentDescriptor descriptor)
        {
            Descriptor = descriptor;
        }

        public ComponentDescriptor Descriptor { get; }

        /// <summary>
        /// The service's cameras, less those whose id contains "_" (views derived from a real
        /// camera); none when the service does not answer within 5 s.
        /// </summary>
        public async Task<IEnumerable<CvsCameraInfo>> TryGetRealCameraInfosAsync()
        {
            try
            {
                var client = Descriptor.CreateClient<CameraFeedService.CameraFeedServiceClient>();
                var reply = await client.GetAvailableCamerasAsync(new Empty(), deadline: DateTime.UtcNow.AddSeconds(TimeoutSeconds));
                return reply.CameraInfos.Where(info => !info.Id.Contains("_")).ToArray();
            }
            catch (RpcException e)
            {
                this.LogWarning($"Could not get the cameras of {Descriptor.Name}@{Descriptor.GetEndpoint()}: {e.Status.Detail}");
                return Array.Empty<CvsCameraInfo>();
            }
        }
    }
}
