using ProtoBuf;

namespace TMPro.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTMP_StyleSheet<TID> : global::UnityEngine.Battlehub.SL2.PersistentObject<TID>
    {
    }
}
