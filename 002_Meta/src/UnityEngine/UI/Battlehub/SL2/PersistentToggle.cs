using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentToggle<TID> : PersistentSelectable<TID>
    {
    }
}
