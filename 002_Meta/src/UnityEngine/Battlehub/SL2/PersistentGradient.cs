/*
 * Protobuf surrogate for a gradient: an array of color keys, an array of alpha keys, and the
 * gradient mode, stored under tags 1, 2 and 258.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentGradient<TID>
    {
        [ProtoMember(1)]
        public PersistentGradientColorKey<TID>[] colorKeys;

        [ProtoMember(2)]
        public PersistentGradientAlphaKey<TID>[] alphaKeys;

        [ProtoMember(258)]
        public global::UnityEngine.GradientMode mode;
    }
}
