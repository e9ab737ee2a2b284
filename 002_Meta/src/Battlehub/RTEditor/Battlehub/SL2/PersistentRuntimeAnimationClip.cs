using ProtoBuf;

namespace Battlehub.RTEditor.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentRuntimeAnimationClip<TID> : global::UnityEngine.Battlehub.SL2.PersistentObject<TID>
    {
    }
}
