using ProtoBuf;

namespace TMPro.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTMP_SpriteAsset<TID> : PersistentTMP_Asset<TID>
    {
    }
}
