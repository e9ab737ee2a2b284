using ProtoBuf;

namespace UnityEngine.EventSystems.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentBaseInputModule<TID> : PersistentUIBehaviour<TID>
    {
    }
}
