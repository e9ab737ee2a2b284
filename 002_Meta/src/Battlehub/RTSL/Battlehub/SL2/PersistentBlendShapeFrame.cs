using ProtoBuf;

namespace Battlehub.RTSL.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentBlendShapeFrame<TID>
    {
    }
}
