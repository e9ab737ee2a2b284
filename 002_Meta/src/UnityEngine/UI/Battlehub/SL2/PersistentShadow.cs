/*
 * Persists a shadow effect's colour, offset and alpha flag as protobuf members 262 to 264, added
 * to the data of its mesh effect base.
 */
using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentShadow<TID> : PersistentBaseMeshEffect<TID>
    {
        [ProtoMember(262)]
        public global::UnityEngine.Battlehub.SL2.PersistentColor<TID> effectColor;

        [ProtoMember(263)]
        public global::UnityEngine.Battlehub.SL2.PersistentVector2<TID> effectDistance;

        [ProtoMember(264)]
        public bool useGraphicAlpha;
    }
}
