/*
 * Protobuf surrogate for a Color as four float channels, with implicit conversions to and from
 * Color.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentColor<TID>
    {
        [ProtoMember(256)]
        public float r;

        [ProtoMember(257)]
        public float g;

        [ProtoMember(258)]
        public float b;

        [ProtoMember(259)]
        public float a;

        public static implicit operator global::UnityEngine.Color(PersistentColor<TID> surrogate)
        {
            // A null surrogate becomes default Color, which is (0,0,0,0): transparent black, not
            // white.
            if (surrogate == null)
            {
                return default(global::UnityEngine.Color);
            }
            return new global::UnityEngine.Color(surrogate.r, surrogate.g, surrogate.b, surrogate.a);
        }

        public static implicit operator PersistentColor<TID>(global::UnityEngine.Color obj)
        {
            // Color is a struct, so this conversion never returns null, and each call allocates a
            // new surrogate.
            return new PersistentColor<TID> { r = obj.r, g = obj.g, b = obj.b, a = obj.a };
        }
    }
}
