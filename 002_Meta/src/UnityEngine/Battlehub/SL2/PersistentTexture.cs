using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTexture<TID> : PersistentObject<TID>
    {
    }
}
