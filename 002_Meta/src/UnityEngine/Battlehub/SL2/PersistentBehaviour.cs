using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentBehaviour<TID> : PersistentComponent<TID>
    {
    }
}
