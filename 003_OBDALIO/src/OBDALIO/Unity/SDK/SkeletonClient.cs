/*
 * Starts and stops recording on whatever component registers the skeleton service, looking it up
 * in the container at each call and creating a gRPC client for it.
 */
using System.Threading.Tasks;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Records takes on the registered skeleton service, whichever component offers it at the
    /// time of the call.
    /// </summary>
    public class SkeletonClient
    {
        private readonly ServiceContainer _services;

        public SkeletonClient(ServiceContainer services)
        {
            _services = services;
        }

        public Task StartRecordingAsync(string takeName)
        {
            var client = GetClient();
            // With no service the warning is logged and a completed task returned, so awaiting
            // callers do not fail.
            return client == null ? Task.CompletedTask : client.StartRecordingAsync(new StringMessage { Value = takeName }).ResponseAsync;
        }

        public Task StopRecordingAsync()
        {
            var client = GetClient();
            return client == null ? Task.CompletedTask : client.StopRecordingAsync(new Empty()).ResponseAsync;
        }

        private SkeletonService.SkeletonServiceClient GetClient()
        {
            // Looked up per call, so a service registered or replaced later is used without
            // rebuilding this object.
            var component = _services.FindService("SkeletonService");
            if (component == null)
            {
                this.LogWarning("No skeleton service is registered.");
                return null;
            }
            return component.CreateClient<SkeletonService.SkeletonServiceClient>();
        }
    }
}
