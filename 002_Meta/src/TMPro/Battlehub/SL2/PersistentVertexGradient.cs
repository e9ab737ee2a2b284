/*
 * Protobuf surrogate for a four-corner VertexGradient, with implicit conversions each way so
 * either type can be assigned to the other. Each corner passes through the PersistentColor
 * conversions.
 */
using ProtoBuf;

namespace TMPro.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentVertexGradient<TID>
    {
        [ProtoMember(256)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> topLeft;

        [ProtoMember(257)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> topRight;

        [ProtoMember(258)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> bottomLeft;

        [ProtoMember(259)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> bottomRight;

        public static implicit operator global::TMPro.VertexGradient(PersistentVertexGradient<TID> surrogate)
        {
            // A null surrogate yields a default gradient whose four corners are Color(0,0,0,0),
            // which is transparent black.
            if (surrogate == null)
            {
                return default(global::TMPro.VertexGradient);
            }
            return new global::TMPro.VertexGradient
            {
                // Each assignment converts a PersistentColor to Color. A null corner surrogate
                // therefore becomes Color(0,0,0,0), while the other corners keep their values.
                topLeft = surrogate.topLeft,
                topRight = surrogate.topRight,
                bottomLeft = surrogate.bottomLeft,
                bottomRight = surrogate.bottomRight,
            };
        }

        public static implicit operator PersistentVertexGradient<TID>(global::TMPro.VertexGradient obj)
        {
            // VertexGradient is a struct, so no null check is needed here, and each corner becomes
            // a new PersistentColor instance.
            return new PersistentVertexGradient<TID>
            {
                topLeft = obj.topLeft,
                topRight = obj.topRight,
                bottomLeft = obj.bottomLeft,
                bottomRight = obj.bottomRight,
            };
        }
    }
}
