/*
 * Adds skinning state to the base renderer fields: quality, offscreen-update and motion-vector
 * flags, local bounds, and ids for the root bone, the bone list and the shared mesh.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentSkinnedMeshRenderer<TID> : PersistentRenderer<TID>
    {
        [ProtoMember(256)]
        public global::UnityEngine.SkinQuality quality;

        [ProtoMember(257)]
        public bool updateWhenOffscreen;

        [ProtoMember(258)]
        public TID rootBone;

        [ProtoMember(259)]
        public TID[] bones;

        [ProtoMember(260)]
        public TID sharedMesh;

        [ProtoMember(261)]
        public bool skinnedMotionVectors;

        [ProtoMember(262)]
        public PersistentBounds<TID> localBounds;
    }
}
