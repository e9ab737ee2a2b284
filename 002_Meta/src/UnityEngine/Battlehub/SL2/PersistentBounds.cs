/*
 * Protobuf surrogate storing a bounds box as a center vector and an extents vector, each a nested
 * vector surrogate.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentBounds<TID>
    {
        [ProtoMember(256)]
        public PersistentVector3<TID> center;

        [ProtoMember(258)]
        public PersistentVector3<TID> extents;
    }
}
