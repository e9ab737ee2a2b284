using ProtoBuf;

namespace TMPro.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTMP_ColorGradient<TID> : global::UnityEngine.Battlehub.SL2.PersistentObject<TID>
    {
    }
}
