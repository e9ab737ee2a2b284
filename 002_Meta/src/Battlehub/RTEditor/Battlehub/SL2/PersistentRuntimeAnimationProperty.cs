using ProtoBuf;

namespace Battlehub.RTEditor.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentRuntimeAnimationProperty<TID>
    {
    }
}
