/*
 * Protobuf surrogate for a two-component float vector, with x and y under tags 256 and 257.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentVector2<TID>
    {
        [ProtoMember(256)]
        public float x;

        [ProtoMember(257)]
        public float y;
    }
}
