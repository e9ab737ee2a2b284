/*
 * Protobuf surrogate that adds rect layout fields to the persistent transform: anchors, anchored
 * position in 2D and 3D, size delta, pivot and edge offsets, each as a nested vector surrogate.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentRectTransform<TID> : PersistentTransform<TID>
    {
        [ProtoMember(256)]
        public PersistentVector2<TID> anchorMin;

        [ProtoMember(257)]
        public PersistentVector2<TID> anchorMax;

        [ProtoMember(258)]
        public PersistentVector2<TID> anchoredPosition;

        [ProtoMember(259)]
        public PersistentVector2<TID> sizeDelta;

        [ProtoMember(260)]
        public PersistentVector2<TID> pivot;

        /// <summary>
        /// The 3D anchored position is stored alongside the 2D anchoredPosition, under its own tag.
        /// </summary>
        [ProtoMember(261)]
        public PersistentVector3<TID> anchoredPosition3D;

        [ProtoMember(262)]
        public PersistentVector2<TID> offsetMin;

        [ProtoMember(263)]
        public PersistentVector2<TID> offsetMax;
    }
}
