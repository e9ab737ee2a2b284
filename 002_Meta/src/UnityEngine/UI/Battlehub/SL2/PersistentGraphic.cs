using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentGraphic<TID> : global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<TID>
    {
    }
}
