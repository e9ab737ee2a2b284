/*
 * Protobuf surrogate for a four-component float vector with x, y, z and w under tags 256 to 259.
 * The renderer surrogate stores lightmap scale-offset values in it.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentVector4<TID>
    {
        [ProtoMember(256)]
        public float x;

        [ProtoMember(257)]
        public float y;

        [ProtoMember(258)]
        public float z;

        [ProtoMember(259)]
        public float w;
    }
}
