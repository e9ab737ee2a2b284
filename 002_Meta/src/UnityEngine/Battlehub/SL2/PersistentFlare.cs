using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentFlare<TID> : PersistentObject<TID>
    {
    }
}
