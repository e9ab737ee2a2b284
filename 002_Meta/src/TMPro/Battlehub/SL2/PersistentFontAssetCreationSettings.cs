using ProtoBuf;

namespace TMPro.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentFontAssetCreationSettings<TID>
    {
    }
}
