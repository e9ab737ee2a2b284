/*
 * Declares an empty protobuf-serializable generic subclass of PersistentUIBehaviour that adds no
 * members.
 */
using ProtoBuf;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Battlehub.RTCommon;

namespace UnityEngine.UI.Battlehub.SL2
{
    [ProtoContract]
    public class PersistentBaseMeshEffect<TID> : EventSystems.Battlehub.SL2.PersistentUIBehaviour<TID>
    { 
    }
}
