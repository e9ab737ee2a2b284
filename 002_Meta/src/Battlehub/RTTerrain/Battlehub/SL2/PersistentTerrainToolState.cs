/*
 * Declares the serialized fields of the terrain tool state surrogate; these ProtoMember numbers
 * are the field numbers both terrain tool state writers in RTSLTypeModel emit, so the two must
 * change together.
 */
using ProtoBuf;

namespace Battlehub.RTTerrain.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTerrainToolState<TID> : global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<TID>
    {
        [ProtoMember(257)]
        public float Height;

        [ProtoMember(258)]
        public float ZSize;

        [ProtoMember(259)]
        public float XSize;

        [ProtoMember(261)]
        public float ZSpacing;

        [ProtoMember(262)]
        public float XSpacing;

        [ProtoMember(264)]
        public float[] Grid;

        [ProtoMember(265)]
        public float[] HeightMap;

        [ProtoMember(266)]
        public TID CutoutTexture;
    }
}
