/*
 * Protobuf surrogate that adds a texture's raw byte payload, a readable flag and a mip-chain flag,
 * under tags 1 to 3.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentTexture2D<TID> : PersistentTexture<TID>
    {
        [ProtoMember(1)]
        public byte[] m_bytes;

        [ProtoMember(2)]
        public bool m_isReadable;

        [ProtoMember(3)]
        public bool m_mipChain;
    }
}
