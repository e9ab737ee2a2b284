using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentScrollRectNestedScrollRectEvent<TID> : global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<TID>
    {
    }
}
