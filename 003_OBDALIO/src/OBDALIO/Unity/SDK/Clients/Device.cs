using OBDALIO.Core;
using OBDALIO.Grpc.Utilities;
using OBDALIO.GRPC.DGS;
using OBDALIO.GRPC.OMS;

namespace OBDALIO.Unity.SDK.Clients
{
    /// <summary>
    /// A registered phone or headset, with clients of its camera and clock services.
    /// </summary>
    public class Device
    {
        private static readonly string _localMacAddress = NetworkUtils.GetMacAddress();

        private CameraService.CameraServiceClient _cameraClient;
        private UnityService.UnityServiceClient _unityClient;

        public Device(ComponentDescriptor descriptor)
        {
            Descriptor = descriptor;
        }

        public ComponentDescriptor Descriptor { get; }

        public string EndPoint => Descriptor.GetEndpoint();

        public bool IsMobileDevice => Descriptor.Platform == PlatformType.Android || Descriptor.Platform == PlatformType.AndroidARCore ||
                                      Descriptor.Platform == PlatformType.AndroidDebug || Descriptor.Platform == PlatformType.iOSARKit;

        public bool IsXRDevice => Descriptor.Platform == PlatformType.PicoHeadset;

        /// <summary>
        /// True when the device runs on this machine: it registered this machine's hardware address.
        /// </summary>
        public bool IsLocalDevice => _localMacAddress.Length > 0 && Descriptor.MacAddress == _localMacAddress;

        public CameraService.CameraServiceClient CameraClient => _cameraClient ??= Descriptor.CreateClient<CameraService.CameraServiceClient>();

        public UnityService.UnityServiceClient UnityClient => _unityClient ??= Descriptor.CreateClient<UnityService.UnityServiceClient>();
    }
}
