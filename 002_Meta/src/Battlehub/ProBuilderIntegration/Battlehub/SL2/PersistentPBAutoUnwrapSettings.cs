using ProtoBuf;

namespace Battlehub.ProBuilderIntegration.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentPBAutoUnwrapSettings<TID>
    {
    }
}
