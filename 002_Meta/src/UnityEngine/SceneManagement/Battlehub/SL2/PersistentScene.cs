using ProtoBuf;

namespace UnityEngine.SceneManagement.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentScene<TID>
    {
    }
}
