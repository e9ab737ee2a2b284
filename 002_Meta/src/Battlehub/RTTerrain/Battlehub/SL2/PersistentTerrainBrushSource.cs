using ProtoBuf;

namespace Battlehub.RTTerrain.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTerrainBrushSource<TID> : global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<TID>
    {
    }
}
