/*
 * Maps surrogate types to integer keys and routes protobuf-net's serialize and deserialize calls,
 * by key, to the typed Write and Read overloads of RTSLTypeModel. GetKeyImpl looks a type up in
 * knownTypes, and protobuf-net later hands that key back to Serialize or Deserialize together with
 * the value. Most keys name one concrete surrogate or engine value and cast straight to it. Keys
 * 264 and 390 are shared, so the runtime type of the value chooses the overload through a pattern
 * switch. A key or value with no matching case ends in ThrowUnexpectedType.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using TMPro.Battlehub.SL2;
using UnityEngine.Battlehub.SL2;
using UnityEngine.Events.Battlehub.SL2;
using UnityEngine.EventSystems.Battlehub.SL2;
using UnityEngine.TextCore.Battlehub.SL2;
using UnityEngine.UI.Battlehub.SL2;

public sealed partial class RTSLTypeModel : TypeModel
{
    // Type to key, filled by the static constructor. A derived type has its root type's key,
    // so every surrogate of an engine object shares 264 (Guid ids) or 390 (long ids).
    private static readonly Dictionary<Type, int> knownTypes;

    /// <summary>
    /// Called by the protobuf-net TypeModel base to learn whether this model handles a type; the
    /// number returned here is the key later passed to Serialize and Deserialize for values of that
    /// type.
    /// </summary>
    protected override int GetKeyImpl(Type key)
    {
        // The lookup is by exact Type, so a type missing from the table gets -1 even when a base
        // class of it is present; -1 is the answer that tells the base class the type is not
        // handled here.
        return knownTypes.TryGetValue(key, out int value) ? value : -1;
    }

    // Each key goes to the Write of its root type, which writes the subtype blocks itself. The
    // object keys 264 and 390 have no root writer here, so the object's own type picks the
    // least derived writer that covers it (a mesh renderer is written as a renderer, a shadow
    // as a mesh effect); Deserialize picks the reader the same way, so both agree on the layout.
    protected override void Serialize(int key, object value, ProtoWriter dest)
    {
        // Every key GetKeyImpl can return needs a case here, or values of that type fall out of
        // the switch and reach ThrowUnexpectedType at the end.
        switch (key)
        {
            case 264:
                // A C# type-pattern switch takes the first case the value matches, so the order of
                // these cases decides which writer a value gets when it matches more than one;
                // Deserialize lists the same types in the same order for each shared key.
                switch (value)
                {
                    // A selectable stops here; its reader further down expects the button, toggle,
                    // dropdown or scrollbar block under 1025 to 1028 inside the same message.
                    case PersistentSelectable<Guid> v: Write(v, dest); return;
                    case PersistentBaseMeshEffect<Guid> v: Write(v, dest); return;
                    case PersistentPointerInputModule<Guid> v: Write(v, dest); return;
                    case PersistentMonoBehaviour<Guid> v: Write(v, dest); return;
                    case PersistentRenderer<Guid> v: Write(v, dest); return;
                    case PersistentRectTransform<Guid> v: Write(v, dest); return;
                    case PersistentTMP_Asset<Guid> v: Write(v, dest); return;
                    // The Guid list has a style sheet case and no raycaster case, while the long
                    // list below has a raycaster case and no style sheet case, so the two id kinds
                    // do not cover the same set of types.
                    case PersistentTMP_StyleSheet<Guid> v: Write(v, dest); return;
                    case PersistentParticleSystemForceField<Guid> v: Write(v, dest); return;
                    case PersistentRenderTexture<Guid> v: Write(v, dest); return;
                    case PersistentTexture2D<Guid> v: Write(v, dest); return;
                    case PersistentTexture3D<Guid> v: Write(v, dest); return;
                }
                // A value that matches none of the cases leaves the inner switch here and falls
                // through to ThrowUnexpectedType.
                break;
            case 390:
                switch (value)
                {
                    case PersistentSelectable<long> v: Write(v, dest); return;
                    case PersistentBaseMeshEffect<long> v: Write(v, dest); return;
                    case PersistentPointerInputModule<long> v: Write(v, dest); return;
                    // This raycaster case exists only in the long-id list.
                    case PersistentBaseRaycaster<long> v: Write(v, dest); return;
                    case PersistentMonoBehaviour<long> v: Write(v, dest); return;
                    case PersistentRenderer<long> v: Write(v, dest); return;
                    case PersistentRectTransform<long> v: Write(v, dest); return;
                    case PersistentTMP_Asset<long> v: Write(v, dest); return;
                    case PersistentParticleSystemForceField<long> v: Write(v, dest); return;
                    case PersistentRenderTexture<long> v: Write(v, dest); return;
                    case PersistentTexture2D<long> v: Write(v, dest); return;
                    case PersistentTexture3D<long> v: Write(v, dest); return;
                }
                break;
            // VertexGradient, FaceInfo and ColorBlock are structs in their libraries, so these
            // casts unbox the engine value itself rather than a surrogate; a null value here would
            // make the unboxing throw.
            case 268: Write((TMPro.VertexGradient)value, dest); return;
            // Each remaining key names one concrete type, and the cast throws InvalidCastException
            // if a caller pairs a key with a value of another type.
            case 269: Write((PersistentFaceInfo<Guid>)value, dest); return;
            case 270: Write((UnityEngine.TextCore.FaceInfo)value, dest); return;
            case 271: Write((PersistentColorBlock<Guid>)value, dest); return;
            case 272: Write((UnityEngine.UI.ColorBlock)value, dest); return;
            case 273: Write((PersistentUnityEventBase<Guid>)value, dest); return;
            case 274: Write((PersistentVector2<Guid>)value, dest); return;
            case 276: Write((PersistentVector3<Guid>)value, dest); return;
            case 278: Write((PersistentVector4<Guid>)value, dest); return;
            case 280: Write((PersistentColor<Guid>)value, dest); return;
            case 288: Write((PersistentAnimationTriggers<Guid>)value, dest); return;
            case 292: Write((PersistentBounds<Guid>)value, dest); return;
            case 294: Write((PersistentDetailPrototype<Guid>)value, dest); return;
            // DetailPrototype is passed as the engine class itself, alongside its surrogate under
            // 294.
            case 295: Write((UnityEngine.DetailPrototype)value, dest); return;
            case 296: Write((PersistentGradient<Guid>)value, dest); return;
            case 298: Write((PersistentGradientAlphaKey<Guid>)value, dest); return;
            case 300: Write((PersistentGradientColorKey<Guid>)value, dest); return;
            case 308: Write((PersistentNavigation<Guid>)value, dest); return;
            case 332: Write((PersistentParticleSystemNestedMinMaxCurve<Guid>)value, dest); return;
            case 364: Write((PersistentSpriteState<Guid>)value, dest); return;
            // Keys from 395 up are the long-id counterparts of the Guid keys above, for example
            // 273 and 395 for the event base, 274 and 396 for the 2D vector, but 276 and 397 for
            // the 3D vector, so no fixed offset turns one into the other.
            case 395: Write((PersistentUnityEventBase<long>)value, dest); return;
            case 396: Write((PersistentVector2<long>)value, dest); return;
            case 397: Write((PersistentVector3<long>)value, dest); return;
            case 398: Write((PersistentVector4<long>)value, dest); return;
            case 399: Write((PersistentColor<long>)value, dest); return;
            case 403: Write((PersistentAnimationTriggers<long>)value, dest); return;
            // 404 has no Guid counterpart in this switch, just as 268 to 272 and 295 appear only
            // on the Guid side.
            case 404: Write((PersistentBoneWeight<long>)value, dest); return;
            case 405: Write((PersistentBounds<long>)value, dest); return;
            case 406: Write((PersistentDetailPrototype<long>)value, dest); return;
            case 407: Write((PersistentGradient<long>)value, dest); return;
            case 408: Write((PersistentGradientAlphaKey<long>)value, dest); return;
            case 409: Write((PersistentGradientColorKey<long>)value, dest); return;
            case 413: Write((PersistentNavigation<long>)value, dest); return;
            case 425: Write((PersistentParticleSystemNestedMinMaxCurve<long>)value, dest); return;
            case 441: Write((PersistentSpriteState<long>)value, dest); return;
        }
        // A known type this model holds no writer for, such as a game object surrogate.
        ThrowUnexpectedType(value.GetType());
    }

    /// <summary>
    /// Reads one message for the key into value, or into a fresh instance when value is null and
    /// the key names a single type, and returns the object that now holds the data, which can
    /// differ from the one passed in when a reader converts it to a subtype.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoReader source)
    {
        switch (key)
        {
            case 264:
                // Every engine object surrogate shares this key, so only the object passed in
                // tells which reader applies.
                if (value == null)
                {
                    throw new InvalidOperationException("Key 264 is shared by every PersistentObject<Guid> surrogate; pass the object to read into.");
                }
                // Same case order as in Serialize, so a value written through one writer comes
                // back through the reader for the same type, provided the caller passes an
                // instance of the type that was written.
                switch (value)
                {
                    case PersistentSelectable<Guid> v: return Read(v, source);
                    case PersistentBaseMeshEffect<Guid> v: return Read(v, source);
                    case PersistentPointerInputModule<Guid> v: return Read(v, source);
                    case PersistentMonoBehaviour<Guid> v: return Read(v, source);
                    case PersistentRenderer<Guid> v: return Read(v, source);
                    case PersistentRectTransform<Guid> v: return Read(v, source);
                    case PersistentTMP_Asset<Guid> v: return Read(v, source);
                    case PersistentTMP_StyleSheet<Guid> v: return Read(v, source);
                    case PersistentParticleSystemForceField<Guid> v: return Read(v, source);
                    case PersistentRenderTexture<Guid> v: return Read(v, source);
                    case PersistentTexture2D<Guid> v: return Read(v, source);
                    case PersistentTexture3D<Guid> v: return Read(v, source);
                }
                // A passed object of a type not listed falls out here and reaches
                // ThrowUnexpectedType with its own type.
                break;
            case 390:
                if (value == null)
                {
                    throw new InvalidOperationException("Key 390 is shared by every PersistentObject<long> surrogate; pass the object to read into.");
                }
                switch (value)
                {
                    case PersistentSelectable<long> v: return Read(v, source);
                    case PersistentBaseMeshEffect<long> v: return Read(v, source);
                    case PersistentPointerInputModule<long> v: return Read(v, source);
                    case PersistentBaseRaycaster<long> v: return Read(v, source);
                    case PersistentMonoBehaviour<long> v: return Read(v, source);
                    case PersistentRenderer<long> v: return Read(v, source);
                    case PersistentRectTransform<long> v: return Read(v, source);
                    case PersistentTMP_Asset<long> v: return Read(v, source);
                    case PersistentParticleSystemForceField<long> v: return Read(v, source);
                    case PersistentRenderTexture<long> v: return Read(v, source);
                    case PersistentTexture2D<long> v: return Read(v, source);
                    case PersistentTexture3D<long> v: return Read(v, source);
                }
                break;
            // A null value is turned into default(VertexGradient) before the cast, because
            // unboxing null into a struct throws; the result of Read is returned boxed as object.
            case 268: return Read(value == null ? default(TMPro.VertexGradient) : (TMPro.VertexGradient)value, source);
            case 269: return Read((PersistentFaceInfo<Guid>)value, source);
            // FaceInfo and, below, ColorBlock use the same null-to-default step for the same
            // reason.
            case 270: return Read(value == null ? default(UnityEngine.TextCore.FaceInfo) : (UnityEngine.TextCore.FaceInfo)value, source);
            case 271: return Read((PersistentColorBlock<Guid>)value, source);
            case 272: return Read(value == null ? default(UnityEngine.UI.ColorBlock) : (UnityEngine.UI.ColorBlock)value, source);
            case 273: return Read((PersistentUnityEventBase<Guid>)value, source);
            case 274: return Read((PersistentVector2<Guid>)value, source);
            case 276: return Read((PersistentVector3<Guid>)value, source);
            case 278: return Read((PersistentVector4<Guid>)value, source);
            case 280: return Read((PersistentColor<Guid>)value, source);
            case 288: return Read((PersistentAnimationTriggers<Guid>)value, source);
            case 292: return Read((PersistentBounds<Guid>)value, source);
            case 294: return Read((PersistentDetailPrototype<Guid>)value, source);
            // DetailPrototype is a class, so null passes through the cast unchanged and the reader
            // receives no instance.
            case 295: return Read((UnityEngine.DetailPrototype)value, source);
            case 296: return Read((PersistentGradient<Guid>)value, source);
            case 298: return Read((PersistentGradientAlphaKey<Guid>)value, source);
            case 300: return Read((PersistentGradientColorKey<Guid>)value, source);
            case 308: return Read((PersistentNavigation<Guid>)value, source);
            case 332: return Read((PersistentParticleSystemNestedMinMaxCurve<Guid>)value, source);
            case 364: return Read((PersistentSpriteState<Guid>)value, source);
            // The long-id keys pass value through the cast unchanged as well, so a null value
            // reaches the reader, which creates the instance for the readers shown in this model.
            case 395: return Read((PersistentUnityEventBase<long>)value, source);
            case 396: return Read((PersistentVector2<long>)value, source);
            case 397: return Read((PersistentVector3<long>)value, source);
            case 398: return Read((PersistentVector4<long>)value, source);
            case 399: return Read((PersistentColor<long>)value, source);
            case 403: return Read((PersistentAnimationTriggers<long>)value, source);
            case 404: return Read((PersistentBoneWeight<long>)value, source);
            case 405: return Read((PersistentBounds<long>)value, source);
            case 406: return Read((PersistentDetailPrototype<long>)value, source);
            case 407: return Read((PersistentGradient<long>)value, source);
            case 408: return Read((PersistentGradientAlphaKey<long>)value, source);
            case 409: return Read((PersistentGradientColorKey<long>)value, source);
            case 413: return Read((PersistentNavigation<long>)value, source);
            case 425: return Read((PersistentParticleSystemNestedMinMaxCurve<long>)value, source);
            case 441: return Read((PersistentSpriteState<long>)value, source);
        }
        // A known type this model holds no reader for.
        ThrowUnexpectedType(value?.GetType());
        // Reached only if ThrowUnexpectedType returns; the method still needs a return on every
        // path to compile.
        return null;
    }
}
