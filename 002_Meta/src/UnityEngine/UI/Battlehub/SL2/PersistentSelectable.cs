/*
 * Holds a Selectable's state as protobuf members 271 to 278, on top of the persisted UIBehaviour
 * data. Nested structs use their own surrogate types, and targetGraphic and image are stored as
 * TID values.
 */
using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentSelectable<TID> : global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<TID>
    {
        [ProtoMember(271)]
        public PersistentNavigation<TID> navigation;

        [ProtoMember(272)]
        public global::UnityEngine.UI.Selectable.Transition transition;

        [ProtoMember(273)]
        public PersistentColorBlock<TID> colors;

        [ProtoMember(274)]
        public PersistentSpriteState<TID> spriteState;

        [ProtoMember(275)]
        public PersistentAnimationTriggers<TID> animationTriggers;

        [ProtoMember(276)]
        public TID targetGraphic;

        [ProtoMember(277)]
        public bool interactable;

        [ProtoMember(278)]
        public TID image;
    }
}
