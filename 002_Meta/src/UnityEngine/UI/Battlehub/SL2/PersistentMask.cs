using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentMask<TID> : global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<TID>
    {
    }
}
