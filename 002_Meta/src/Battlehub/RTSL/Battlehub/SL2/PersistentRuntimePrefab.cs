using ProtoBuf;

namespace Battlehub.RTSL.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentRuntimePrefab<TID> : global::UnityEngine.Battlehub.SL2.PersistentObject<TID>
    {
    }
}
