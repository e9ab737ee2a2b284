using ProtoBuf;

namespace TMPro.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTMP_Text<TID> : global::UnityEngine.UI.Battlehub.SL2.PersistentMaskableGraphic<TID>
    {
    }
}
