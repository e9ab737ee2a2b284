using ProtoBuf;

namespace Battlehub.RTCommon.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentExposeToEditorUnityEvent<TID> : global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<TID>
    {
    }
}
