using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentSkybox<TID> : PersistentBehaviour<TID>
    {
    }
}
