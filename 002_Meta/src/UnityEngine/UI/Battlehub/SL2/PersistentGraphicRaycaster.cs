/*
 * Adds two GraphicRaycaster settings, under protobuf tags 261 and 262, to the data its base
 * raycaster surrogate persists.
 */
using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentGraphicRaycaster<TID> : global::UnityEngine.EventSystems.Battlehub.SL2.PersistentBaseRaycaster<TID>
    {
        [ProtoMember(261)]
        public bool ignoreReversedGraphics;

        [ProtoMember(262)]
        public global::UnityEngine.UI.GraphicRaycaster.BlockingObjects blockingObjects;
    }
}
