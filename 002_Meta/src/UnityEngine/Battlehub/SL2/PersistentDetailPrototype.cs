/*
 * Protobuf surrogate for a terrain detail prototype, with implicit conversions to and from
 * DetailPrototype. The colors pass through the PersistentColor conversions, and the remaining
 * listed fields are copied one by one.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentDetailPrototype<TID>
    {
        [ProtoMember(256)]
        public TID prototype;

        [ProtoMember(257)]
        public TID prototypeTexture;

        /// <summary>
        /// Width and height ranges are kept as separate min and max floats.
        /// </summary>
        [ProtoMember(258)]
        public float minWidth;

        [ProtoMember(259)]
        public float maxWidth;

        [ProtoMember(260)]
        public float minHeight;

        [ProtoMember(261)]
        public float maxHeight;

        [ProtoMember(262)]
        public float noiseSpread;

        /// <summary>
        /// Both colors are nested surrogates, and a null one converts to Color(0,0,0,0).
        /// </summary>
        [ProtoMember(264)]
        public PersistentColor<TID> healthyColor;

        [ProtoMember(265)]
        public PersistentColor<TID> dryColor;

        [ProtoMember(266)]
        public global::UnityEngine.DetailRenderMode renderMode;

        [ProtoMember(267)]
        public bool usePrototypeMesh;

        // The prototype object and texture are references to other objects; they stay at their
        // default id here, since no id map is at hand for a plain conversion.
        public static implicit operator global::UnityEngine.DetailPrototype(PersistentDetailPrototype<TID> surrogate)
        {
            // DetailPrototype is a class, so a null surrogate maps to null rather than to a
            // default instance.
            if (surrogate == null)
            {
                return null;
            }
            return new global::UnityEngine.DetailPrototype
            {
                // Each color goes through the PersistentColor conversion. For example, a surrogate
                // with r=1, g=0.5, b=0, a=1 becomes Color(1,0.5,0,1).
                minWidth = surrogate.minWidth,
                maxWidth = surrogate.maxWidth,
                minHeight = surrogate.minHeight,
                maxHeight = surrogate.maxHeight,
                noiseSpread = surrogate.noiseSpread,
                healthyColor = surrogate.healthyColor,
                dryColor = surrogate.dryColor,
                renderMode = surrogate.renderMode,
                usePrototypeMesh = surrogate.usePrototypeMesh,
            };
        }

        public static implicit operator PersistentDetailPrototype<TID>(global::UnityEngine.DetailPrototype obj)
        {
            // A null prototype maps to a null surrogate, so null round-trips in both directions.
            if (obj == null)
            {
                return null;
            }
            // Each color is wrapped in a new PersistentColor, so the surrogate shares no color
            // object with the source prototype.
            return new PersistentDetailPrototype<TID>
            {
                minWidth = obj.minWidth,
                maxWidth = obj.maxWidth,
                minHeight = obj.minHeight,
                maxHeight = obj.maxHeight,
                noiseSpread = obj.noiseSpread,
                healthyColor = obj.healthyColor,
                dryColor = obj.dryColor,
                renderMode = obj.renderMode,
                usePrototypeMesh = obj.usePrototypeMesh,
            };
        }
    }
}
