using ProtoBuf;

namespace UnityEngine.Events.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentUnityEventBase<TID>
    {
    }
}
