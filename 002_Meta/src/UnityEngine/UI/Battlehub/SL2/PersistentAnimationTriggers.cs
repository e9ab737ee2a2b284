/*
 * Protobuf surrogate holding four trigger names (normal, highlighted, pressed and disabled) as
 * strings under tags 256 to 259.
 */
using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentAnimationTriggers<TID>
    {
        [ProtoMember(256)]
        public string normalTrigger;

        [ProtoMember(257)]
        public string highlightedTrigger;

        [ProtoMember(258)]
        public string pressedTrigger;

        [ProtoMember(259)]
        public string disabledTrigger;
    }
}
