using ProtoBuf;

namespace Battlehub.ProBuilderIntegration.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentPBPolyShape<TID> : global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<TID>
    {
    }
}
