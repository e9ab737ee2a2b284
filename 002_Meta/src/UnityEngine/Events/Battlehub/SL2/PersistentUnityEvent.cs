using ProtoBuf;

namespace UnityEngine.Events.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentUnityEvent<TID> : PersistentUnityEventBase<TID>
    {
    }
}
