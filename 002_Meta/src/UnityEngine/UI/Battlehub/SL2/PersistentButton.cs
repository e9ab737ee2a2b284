/*
 * Adds the click event, as a nested event surrogate under tag 258, to the selectable fields.
 */
using ProtoBuf;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentButton<TID> : PersistentSelectable<TID>
    {
        [ProtoMember(258)]
        public PersistentButtonNestedButtonClickedEvent<TID> onClick;
    }
}
