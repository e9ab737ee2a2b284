/*
 * Builds the camera list by asking ServiceManager for components that offer "CameraFeedService",
 * querying each one's gRPC client for its cameras, and appending phone cameras found under
 * "CameraService". Clients are cached by endpoint and phone cameras by unique id, so both persist
 * across calls. GetCamerasAsync records the ids of the feed components it saw. WaitForUpdate polls
 * until the current ids differ from that record, so it reports changes relative to the last
 * GetCamerasAsync call, or relative to an empty set before the first call.
 */
#pragma warning disable CA2000

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using ComponentDescriptor = OBDALIO.GRPC.OMS.ComponentDescriptor;

public class CVSCameraProvider : ICameraProvider
{
    /// <summary>
    /// Entries are replaced on reconnect but never removed.
    /// </summary>
    private readonly Dictionary<string, CameraFeedClientInfo> _clientByEndpoint = new Dictionary<string, CameraFeedClientInfo>();
    private ComponentDescriptor[] _componentDescriptors = Array.Empty<ComponentDescriptor>();
    /// <summary>
    /// The snapshot WaitForUpdate compares against.
    /// </summary>
    private HashSet<string> _componentIdSet = new HashSet<string>();

    private Dictionary<string, PhoneCamera> _phoneCameraByUniqueId = new Dictionary<string, PhoneCamera>();
    /// <summary>
    /// Scratch set reused by each GetPhoneCameras call.
    /// </summary>
    private HashSet<string> _deletionCandidates = new HashSet<string>();

    private IEnumerable<ICamera> GetPhoneCameras()
    {
        var cameras = new List<ICamera>();

        // Every cached id starts as a candidate for eviction, and each one still discovered is
        // removed from the candidates. With cache {A, B} and discovery {B, C}, C is created, B is
        // kept and A is evicted.
        _deletionCandidates.Clear();
        _deletionCandidates.UnionWith(_phoneCameraByUniqueId.Keys);

        // Only components of type Phone become phone cameras.
        var componentDescriptors = ServiceManager.FindComponentsByService("CameraService").Where(c => c.Type == ComponentType.Phone);
        foreach (var component in componentDescriptors)
        {
            string uniqueId = component.GetUniqueId();
            if (!_phoneCameraByUniqueId.TryGetValue(uniqueId, out var camera))
            {
                camera = new PhoneCamera(component);
                _phoneCameraByUniqueId.Add(uniqueId, camera);
            }
            else
            {
                _deletionCandidates.Remove(uniqueId);
            }
            
            cameras.Add(camera);
        }
        
        foreach (string staleKey in _deletionCandidates)
        {
            _phoneCameraByUniqueId.Remove(staleKey);
        }

        return cameras;
    }

    /// <summary>
    /// The cache is keyed by endpoint. A disconnected client is replaced rather than reused.
    /// </summary>
    public CameraFeedClientInfo GetClient(string endpoint)
    {
        if (!_clientByEndpoint.TryGetValue(endpoint, out var client) || !client.IsConnected)
        {
            _clientByEndpoint[endpoint] = client = new CameraFeedClientInfo(endpoint);
        }

        return client;
    }

    public async Task<ICamera[]> GetCamerasAsync(CancellationToken cancellationToken = default)
    {
        _componentDescriptors = ServiceManager.FindComponentsByService("CameraFeedService");
        // Duplicate ids collapse in the set.
        _componentIdSet = new HashSet<string>(_componentDescriptors.Select(c => c.GetUniqueId()));
        
        var cameras = new List<ICamera>();
        foreach (var component in _componentDescriptors)
        {
            var client = GetClient(component.GetEndpoint());
            var getCamerasCall = client.Client.GetAvailableCamerasAsync(new OBDALIO.Core.Empty()
                , cancellationToken: cancellationToken);
            CvsCameraInfoList getCamerasResponse;
            try
            {
                getCamerasResponse = await getCamerasCall;
            }
            catch (RpcException e) when (e.StatusCode != StatusCode.Cancelled)
            {
                // An unreachable service leaves out only its own cameras.
                this.LogWarning($"Could not get the cameras of {component.Name}@{component.GetEndpoint()}: {e.Status.Detail}");
                continue;
            }

            // Cameras are added only when the call finished with an OK status.
            if (getCamerasCall.GetStatus().StatusCode == StatusCode.OK)
            {
                foreach (var info in getCamerasResponse.CameraInfos)
                {
                    // Camera ids that contain an underscore are left out of the list.
                    if (info.Id.Contains("_"))
                    {
                        continue;
                    }
                    cameras.Add(new CVSCamera(info, component));    
                }
            }
        }

        // Phone cameras come after all feed cameras in the result.
        cameras.AddRange(GetPhoneCameras());

        return cameras.ToArray();
    }

    public async Task<bool> WaitForUpdate(CancellationToken cancellationToken = default, float millisecondsTimeout = float.MaxValue)
    {    
        // The timeout counts from entry, and the default of float.MaxValue sets no practical
        // limit.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (true)
        {
            // A set comparison ignores order, so only components added or removed count as a
            // change.
            var currentIdSet = new HashSet<string>(ServiceManager.FindComponentsByService("CameraFeedService").Select(c=>c.GetUniqueId()));

            if (!currentIdSet.SetEquals(_componentIdSet))
            {
                return true;
            }
            
            // The delay does not take the token, so cancellation is noticed only after each 5 ms
            // wait. A change found on the same pass is returned before the token is checked.
            await Task.Delay(5);
            
            if(cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            
            if (sw.ElapsedMilliseconds >= millisecondsTimeout)
            {
                return false;
            }
            
        }
    }
}
