using ProtoBuf;

namespace Battlehub.RTSL.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentRuntimeScene<TID> : PersistentRuntimePrefab<TID>
    {
    }
}
