using ProtoBuf;

namespace UnityEngine.Audio.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentAudioMixer<TID> : global::UnityEngine.Battlehub.SL2.PersistentObject<TID>
    {
    }
}
