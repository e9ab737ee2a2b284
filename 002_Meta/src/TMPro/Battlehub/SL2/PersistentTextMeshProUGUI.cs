using ProtoBuf;

namespace TMPro.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTextMeshProUGUI<TID> : PersistentTMP_Text<TID>
    {
    }
}
