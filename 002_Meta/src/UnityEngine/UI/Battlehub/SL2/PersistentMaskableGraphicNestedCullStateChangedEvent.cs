using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentMaskableGraphicNestedCullStateChangedEvent<TID> : global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<TID>
    {
    }
}
