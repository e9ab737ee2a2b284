using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTerrainCollider<TID> : PersistentCollider<TID>
    {
    }
}
