/*
 * Implicit conversions between FaceInfo and this surrogate carry no fields. Any surrogate, even
 * null, yields a default FaceInfo, and any FaceInfo yields a new empty surrogate.
 */
using ProtoBuf;

namespace UnityEngine.TextCore.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentFaceInfo<TID>
    {
        public static implicit operator global::UnityEngine.TextCore.FaceInfo(PersistentFaceInfo<TID> surrogate)
        {
            return default(global::UnityEngine.TextCore.FaceInfo);
        }

        public static implicit operator PersistentFaceInfo<TID>(global::UnityEngine.TextCore.FaceInfo obj)
        {
            return new PersistentFaceInfo<TID>();
        }
    }
}
