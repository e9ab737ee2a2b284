/*
 * Protobuf surrogate for the renderer state shared by the mesh, skinned, line, sprite and particle
 * renderer surrogates: enable flag, shadow, probe and motion modes, sorting, lightmap data, and
 * material ids.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentRenderer<TID> : PersistentComponent<TID>
    {
        [ProtoMember(261)]
        public bool enabled;

        [ProtoMember(262)]
        public global::UnityEngine.Rendering.ShadowCastingMode shadowCastingMode;

        [ProtoMember(263)]
        public bool receiveShadows;

        [ProtoMember(264)]
        public global::UnityEngine.MotionVectorGenerationMode motionVectorGenerationMode;

        [ProtoMember(265)]
        public global::UnityEngine.Rendering.LightProbeUsage lightProbeUsage;

        [ProtoMember(266)]
        public global::UnityEngine.Rendering.ReflectionProbeUsage reflectionProbeUsage;

        /// <summary>
        /// An unsigned 32-bit mask with one bit per rendering layer.
        /// </summary>
        [ProtoMember(267)]
        public uint renderingLayerMask;

        /// <summary>
        /// The sorting layer is stored both by name and by id.
        /// </summary>
        [ProtoMember(268)]
        public string sortingLayerName;

        [ProtoMember(269)]
        public int sortingLayerID;

        [ProtoMember(270)]
        public int sortingOrder;

        [ProtoMember(271)]
        public bool allowOcclusionWhenDynamic;

        /// <summary>
        /// This field and probeAnchor hold ids of referenced objects, not the objects themselves.
        /// </summary>
        [ProtoMember(272)]
        public TID lightProbeProxyVolumeOverride;

        [ProtoMember(273)]
        public TID probeAnchor;

        [ProtoMember(274)]
        public int lightmapIndex;

        [ProtoMember(275)]
        public int realtimeLightmapIndex;

        [ProtoMember(276)]
        public PersistentVector4<TID> lightmapScaleOffset;

        [ProtoMember(277)]
        public PersistentVector4<TID> realtimeLightmapScaleOffset;

        /// <summary>
        /// Material ids in slot order. Tag 281 follows after the lightmap fields.
        /// </summary>
        [ProtoMember(281)]
        public TID[] sharedMaterials;
    }
}
