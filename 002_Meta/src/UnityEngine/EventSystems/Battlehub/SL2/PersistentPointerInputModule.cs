using ProtoBuf;

namespace UnityEngine.EventSystems.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentPointerInputModule<TID> : PersistentBaseInputModule<TID>
    {
    }
}
