/*
 * Adds, to the base renderer fields, the id of the object referenced as additional vertex streams.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentMeshRenderer<TID> : PersistentRenderer<TID>
    {
        [ProtoMember(256)]
        public TID additionalVertexStreams;
    }
}
