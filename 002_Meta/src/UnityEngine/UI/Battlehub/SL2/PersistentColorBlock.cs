/*
 * Keeps a UnityEngine.UI.ColorBlock as a protobuf contract. Each colour and the two floats are
 * tagged members, and two implicit operators copy every field between the surrogate and the
 * struct, so either type can be assigned to the other. The colour fields rely on implicit
 * conversions between PersistentColor<TID> and Color.
 */
using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentColorBlock<TID>
    {
        [ProtoMember(256)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> normalColor;

        [ProtoMember(257)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> highlightedColor;

        [ProtoMember(258)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> pressedColor;

        [ProtoMember(259)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> disabledColor;

        [ProtoMember(260)]
        public float colorMultiplier;

        [ProtoMember(261)]
        public float fadeDuration;

        /// <summary>
        /// Protobuf identifies members by tag, so this one stays 269 even though it is declared
        /// last; changing any tag leaves that field unreadable in stored data.
        /// </summary>
        [ProtoMember(269)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> selectedColor;

        public static implicit operator global::UnityEngine.UI.ColorBlock(PersistentColorBlock<TID> surrogate)
        {
            // A null surrogate yields default(ColorBlock): all colours and both floats are zero.
            if (surrogate == null)
            {
                return default(global::UnityEngine.UI.ColorBlock);
            }
            return new global::UnityEngine.UI.ColorBlock
            {
                normalColor = surrogate.normalColor,
                highlightedColor = surrogate.highlightedColor,
                pressedColor = surrogate.pressedColor,
                selectedColor = surrogate.selectedColor,
                disabledColor = surrogate.disabledColor,
                colorMultiplier = surrogate.colorMultiplier,
                fadeDuration = surrogate.fadeDuration,
            };
        }

        /// <summary>
        /// ColorBlock is a struct and is never null, so this always returns a new surrogate with
        /// all seven fields copied.
        /// </summary>
        public static implicit operator PersistentColorBlock<TID>(global::UnityEngine.UI.ColorBlock obj)
        {
            return new PersistentColorBlock<TID>
            {
                normalColor = obj.normalColor,
                highlightedColor = obj.highlightedColor,
                pressedColor = obj.pressedColor,
                selectedColor = obj.selectedColor,
                disabledColor = obj.disabledColor,
                colorMultiplier = obj.colorMultiplier,
                fadeDuration = obj.fadeDuration,
            };
        }
    }
}
