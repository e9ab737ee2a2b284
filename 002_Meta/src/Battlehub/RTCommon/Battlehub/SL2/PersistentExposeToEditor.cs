using ProtoBuf;

namespace Battlehub.RTCommon.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentExposeToEditor<TID> : global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<TID>
    {
    }
}
