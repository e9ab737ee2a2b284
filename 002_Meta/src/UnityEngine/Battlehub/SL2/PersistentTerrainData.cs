using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTerrainData<TID> : PersistentObject<TID>
    {
    }
}
