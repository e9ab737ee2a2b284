using ProtoBuf;

namespace UnityEngine.EventSystems.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentBaseRaycaster<TID> : PersistentUIBehaviour<TID>
    {
    }
}
