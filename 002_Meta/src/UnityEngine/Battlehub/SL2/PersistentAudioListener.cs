using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentAudioListener<TID> : PersistentBehaviour<TID>
    {
    }
}
