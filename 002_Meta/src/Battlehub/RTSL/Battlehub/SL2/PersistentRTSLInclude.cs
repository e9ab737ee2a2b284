using ProtoBuf;

namespace Battlehub.RTSL.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentRTSLInclude<TID> : global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<TID>
    {
    }
}
