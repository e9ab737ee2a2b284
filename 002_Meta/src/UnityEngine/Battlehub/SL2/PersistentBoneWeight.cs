/*
 * Protobuf surrogate for a bone weight: four weights and four bone indices, paired by their digit,
 * so weight0 goes with boneIndex0 and so on.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentBoneWeight<TID>
    {
        [ProtoMember(256)]
        public float weight0;

        [ProtoMember(257)]
        public float weight1;

        [ProtoMember(258)]
        public float weight2;

        [ProtoMember(259)]
        public float weight3;

        [ProtoMember(260)]
        public int boneIndex0;

        [ProtoMember(261)]
        public int boneIndex1;

        [ProtoMember(262)]
        public int boneIndex2;

        [ProtoMember(263)]
        public int boneIndex3;
    }
}
