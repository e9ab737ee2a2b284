using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentButtonNestedButtonClickedEvent<TID> : global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<TID>
    {
    }
}
