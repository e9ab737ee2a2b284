using ProtoBuf;

namespace Battlehub.RTEditor.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentRuntimeAnimation<TID> : global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<TID>
    {
    }
}
