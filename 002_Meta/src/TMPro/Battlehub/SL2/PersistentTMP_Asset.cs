/*
 * Protobuf surrogate that adds three fields to the base persistent object fields: a hash code, the
 * id of a referenced material, and that material's hash code.
 */
using ProtoBuf;

namespace TMPro.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTMP_Asset<TID> : global::UnityEngine.Battlehub.SL2.PersistentObject<TID>
    {
        [ProtoMember(256)]
        public int hashCode;

        [ProtoMember(257)]
        public TID material;

        [ProtoMember(258)]
        public int materialHashCode;
    }
}
