/*
 * Protobuf surrogate that adds input repeat timing and the names of the horizontal and vertical
 * axes and the submit and cancel buttons to the pointer input module fields.
 */
using ProtoBuf;

namespace UnityEngine.EventSystems.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentStandaloneInputModule<TID> : PersistentPointerInputModule<TID>
    {
        [ProtoMember(273)]
        public float inputActionsPerSecond;

        [ProtoMember(274)]
        public float repeatDelay;

        [ProtoMember(275)]
        public string horizontalAxis;

        [ProtoMember(276)]
        public string verticalAxis;

        [ProtoMember(277)]
        public string submitButton;

        [ProtoMember(278)]
        public string cancelButton;
    }
}
