using ProtoBuf;

namespace Battlehub.RTBuilder.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentMaterialPalette<TID> : global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<TID>
    {
    }
}
