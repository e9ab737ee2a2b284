using OBDALIO.Core;
using OBDALIO.GRPC.OMS;

namespace OMS.Core
{
    public enum ComponentProtocol
    {
        Udp,
    }

    /// <summary>
    /// What a component tells the registration server about itself when it asks for it, and how
    /// and on which port it asks.
    /// </summary>
    public class ComponentPreferences
    {
        public ComponentType Type { get; set; }
        public ComponentProtocol Protocol { get; set; }
        public PlatformType Platform { get; set; }
        public int Port { get; set; }
    }
}
