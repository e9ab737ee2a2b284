using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentLineRenderer<TID> : PersistentRenderer<TID>
    {
    }
}
