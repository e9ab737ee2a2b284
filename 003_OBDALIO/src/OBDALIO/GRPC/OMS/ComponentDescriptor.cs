/*
 * Reads and writes PlatformId as a PlatformType by plain casts, so ids that no member names pass
 * through unchanged.
 */
using OBDALIO.Core;

namespace OBDALIO.GRPC.OMS
{
    public sealed partial class ComponentDescriptor
    {
        public PlatformType Platform
        {
            get => (PlatformType)PlatformId;
            set => PlatformId = (int)value;
        }
    }
}
