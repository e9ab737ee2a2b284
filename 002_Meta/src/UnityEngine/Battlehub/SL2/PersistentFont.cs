using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentFont<TID> : PersistentObject<TID>
    {
    }
}
