/*
 * Converts Guid-keyed persistent surrogates for a particle force field, a button and a selectable
 * to and from protobuf streams with protobuf-net's low-level reader and writer. Each Read overload
 * pulls field headers until the current message ends, creates its target only when needed, and
 * hands nested messages to other Read overloads chosen by static type. Each Write overload emits
 * only members that differ from their defaults, each preceded by a field number and wire type. The
 * selectable writer first emits the concrete subtype's payload under its own field number, then
 * the base members. Every nested message is framed by a StartSubItem/EndSubItem pair on the shared
 * reader or writer, and the pairs must nest in the same order they were opened.
 */
using System;
using ProtoBuf;
using ProtoBuf.Meta;
public sealed partial class RTSLTypeModel : TypeModel {
    /// <summary>
    /// Fills an existing force-field surrogate, or a new one, from the current message. A caller
    /// passing a non-null value gets that same instance back with only the fields present in the
    /// stream overwritten. Absent fields keep their prior values.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> Read(UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> value, ProtoReader source) {
        int num;
        // ReadFieldHeader returns the next field number, or zero or less at the end of the current
        // message or sub-item, which ends the loop. Each case ends in continue, so the switch
        // never falls through.
        while ((num = source.ReadFieldHeader()) > 0) {
            switch (num) {
                case 256:
                    // The instance is created lazily on the first field read, so a caller-supplied
                    // object is reused rather than replaced. This null check is repeated in every
                    // case because any field may arrive first.
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        // Registers the fresh object with the reader before its fields are filled
                        // in. This must happen before any nested Read call that could refer back
                        // to it.
                        ProtoReader.NoteObject(obj, source);
                        value = obj;
                    }
                    UnityEngine.ParticleSystemForceFieldShape id256;
                    // The enum travels as a varint Int32 and is cast without range checking, so an
                    // unknown number becomes an undefined enum value rather than an error.
                    id256 = (UnityEngine.ParticleSystemForceFieldShape)source.ReadInt32();
                    value.shape = id256;
                    continue;
                case 257:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj1 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj1, source);
                        value = obj1;
                    }
                    float id257;
                    // Float fields use ReadSingle; the stream's wire type for these fields has to
                    // match what ReadSingle expects.
                    id257 = source.ReadSingle();
                    value.startRange = id257;
                    continue;
                case 258:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj2 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj2, source);
                        value = obj2;
                    }
                    float id258;
                    id258 = source.ReadSingle();
                    value.endRange = id258;
                    continue;
                case 259:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj3 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj3, source);
                        value = obj3;
                    }
                    float id259;
                    id259 = source.ReadSingle();
                    value.length = id259;
                    continue;
                case 260:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj4 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj4, source);
                        value = obj4;
                    }
                    float id260;
                    id260 = source.ReadSingle();
                    value.gravityFocus = id260;
                    continue;
                case 261:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj5 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj5, source);
                        value = obj5;
                    }
                    // Nested message pattern used by every sub-object field: the current member
                    // value is read first so the nested Read can merge into it instead of
                    // allocating.
                    UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> field261;
                    UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> id261;
                    field261 = value.rotationRandomness;
                    // StartSubItem limits the reader to the nested message's length. EndSubItem
                    // must follow with the same token so reading resumes in the outer message.
                    SubItemToken token261 = ProtoReader.StartSubItem(source);
                    // Overload resolution on the static type of field261 picks the
                    // PersistentVector2 reader.
                    id261 = Read(field261, source);
                    ProtoReader.EndSubItem(token261, source);
                    // A null result leaves the existing member untouched rather than clearing it.
                    if (((object)id261) != null) {
                        value.rotationRandomness = id261;
                    }
                    continue;
                case 262:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj6 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj6, source);
                        value = obj6;
                    }
                    bool id262;
                    id262 = source.ReadBoolean();
                    value.multiplyDragByParticleSize = id262;
                    continue;
                case 263:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj7 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj7, source);
                        value = obj7;
                    }
                    bool id263;
                    id263 = source.ReadBoolean();
                    value.multiplyDragByParticleVelocity = id263;
                    continue;
                case 264:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj8 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj8, source);
                        value = obj8;
                    }
                    System.Guid id264;
                    // BclHelpers.ReadGuid decodes a Guid stored as its own nested item, mirroring
                    // BclHelpers.WriteGuid on the writing side.
                    id264 = BclHelpers.ReadGuid(source);
                    value.vectorField = id264;
                    continue;
                case 265:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj9 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj9, source);
                        value = obj9;
                    }
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> field265;
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> id265;
                    field265 = value.directionX;
                    SubItemToken token265 = ProtoReader.StartSubItem(source);
                    // The same merge pattern recurs for each min/max curve field from 265 to 273,
                    // with the existing curve passed in so partial data updates it in place.
                    id265 = Read(field265, source);
                    ProtoReader.EndSubItem(token265, source);
                    if (((object)id265) != null) {
                        value.directionX = id265;
                    }
                    continue;
                case 266:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj10 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj10, source);
                        value = obj10;
                    }
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> field266;
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> id266;
                    field266 = value.directionY;
                    SubItemToken token266 = ProtoReader.StartSubItem(source);
                    id266 = Read(field266, source);
                    ProtoReader.EndSubItem(token266, source);
                    if (((object)id266) != null) {
                        value.directionY = id266;
                    }
                    continue;
                case 267:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj11 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj11, source);
                        value = obj11;
                    }
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> field267;
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> id267;
                    field267 = value.directionZ;
                    SubItemToken token267 = ProtoReader.StartSubItem(source);
                    id267 = Read(field267, source);
                    ProtoReader.EndSubItem(token267, source);
                    if (((object)id267) != null) {
                        value.directionZ = id267;
                    }
                    continue;
                case 268:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj12 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj12, source);
                        value = obj12;
                    }
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> field268;
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> id268;
                    field268 = value.gravity;
                    SubItemToken token268 = ProtoReader.StartSubItem(source);
                    id268 = Read(field268, source);
                    ProtoReader.EndSubItem(token268, source);
                    if (((object)id268) != null) {
                        value.gravity = id268;
                    }
                    continue;
                case 269:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj13 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj13, source);
                        value = obj13;
                    }
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> field269;
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> id269;
                    field269 = value.rotationSpeed;
                    SubItemToken token269 = ProtoReader.StartSubItem(source);
                    id269 = Read(field269, source);
                    ProtoReader.EndSubItem(token269, source);
                    if (((object)id269) != null) {
                        value.rotationSpeed = id269;
                    }
                    continue;
                case 270:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj14 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj14, source);
                        value = obj14;
                    }
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> field270;
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> id270;
                    field270 = value.rotationAttraction;
                    SubItemToken token270 = ProtoReader.StartSubItem(source);
                    id270 = Read(field270, source);
                    ProtoReader.EndSubItem(token270, source);
                    if (((object)id270) != null) {
                        value.rotationAttraction = id270;
                    }
                    continue;
                case 271:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj15 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj15, source);
                        value = obj15;
                    }
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> field271;
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> id271;
                    field271 = value.drag;
                    SubItemToken token271 = ProtoReader.StartSubItem(source);
                    id271 = Read(field271, source);
                    ProtoReader.EndSubItem(token271, source);
                    if (((object)id271) != null) {
                        value.drag = id271;
                    }
                    continue;
                case 272:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj16 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj16, source);
                        value = obj16;
                    }
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> field272;
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> id272;
                    field272 = value.vectorFieldSpeed;
                    SubItemToken token272 = ProtoReader.StartSubItem(source);
                    id272 = Read(field272, source);
                    ProtoReader.EndSubItem(token272, source);
                    if (((object)id272) != null) {
                        value.vectorFieldSpeed = id272;
                    }
                    continue;
                case 273:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj17 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj17, source);
                        value = obj17;
                    }
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> field273;
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<System.Guid> id273;
                    field273 = value.vectorFieldAttraction;
                    SubItemToken token273 = ProtoReader.StartSubItem(source);
                    id273 = Read(field273, source);
                    ProtoReader.EndSubItem(token273, source);
                    if (((object)id273) != null) {
                        value.vectorFieldAttraction = id273;
                    }
                    continue;
                // Field numbers not listed above are skipped with SkipField rather than rejected,
                // so streams carrying extra fields still load. The target is still created first
                // so the method never returns null once any field was seen.
                default:
                    if (((object)value) == null) {
                        UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj18 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
                        ProtoReader.NoteObject(obj18, source);
                        value = obj18;
                    }
                    source.SkipField();
                    continue;
            }
        }
        // Reached when the message had no fields at all, for example an empty sub-item. The caller
        // then gets a default-constructed surrogate rather than null.
        if (((object)value) == null) {
            UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid> obj19 = new UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<System.Guid>();
            ProtoReader.NoteObject(obj19, source);
            value = obj19;
        }
        return value;
    }
    /// <summary>
    /// Writes a button surrogate's own members. value must be non-null, since GetType is called on
    /// it unconditionally.
    /// </summary>
    private static void Write(UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid> value, ProtoWriter dest) {
        // Only the exact PersistentButton type is accepted here; any derived type makes
        // ThrowUnexpectedSubtype raise. Derived data would otherwise be silently dropped, since
        // only button fields are written.
        if (value.GetType() != typeof(UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid>), value.GetType());
        UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<System.Guid> field258;
        field258 = value.onClick;
        // A null onClick writes nothing, so the field is simply absent from the stream.
        if (((object)field258) != null) {
            // WireType.String marks a length-prefixed payload; StartSubItem reserves the length,
            // and EndSubItem fills it in once the nested bytes are written.
            ProtoWriter.WriteFieldHeader(258, WireType.String, dest);
            SubItemToken token258 = ProtoWriter.StartSubItem(field258, dest);
            // The click event is upcast so the shared PersistentUnityEventBase writer handles it.
            // The matching Read overload below uses the same base-type reader.
            Write((UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<System.Guid>)field258, dest);
            ProtoWriter.EndSubItem(token258, dest);
        }
    }
    /// <summary>
    /// Mirrors the button Write: field 258 is the only known member. Like the force-field reader,
    /// it reuses a supplied instance and returns a new one if the message was empty.
    /// </summary>
    private static UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid> Read(UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid> value, ProtoReader source) {
        int num;
        while ((num = source.ReadFieldHeader()) > 0) {
            switch (num) {
                case 258:
                    if (((object)value) == null) {
                        UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid> obj = new UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid>();
                        ProtoReader.NoteObject(obj, source);
                        value = obj;
                    }
                    UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<System.Guid> field258;
                    UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<System.Guid> id258;
                    field258 = value.onClick;
                    SubItemToken token258 = ProtoReader.StartSubItem(source);
                    // The base-type reader is called with the existing event cast to the base
                    // type. Its result is cast back to the nested event type before being stored.
                    id258 = (UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<System.Guid>)Read((UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<System.Guid>)field258, source);
                    ProtoReader.EndSubItem(token258, source);
                    // A null nested result keeps the current onClick value.
                    if (((object)id258) != null) {
                        value.onClick = id258;
                    }
                    continue;
                default:
                    if (((object)value) == null) {
                        UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid> obj1 = new UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid>();
                        ProtoReader.NoteObject(obj1, source);
                        value = obj1;
                    }
                    // Unknown fields are skipped, so any extra data in a button message is
                    // ignored.
                    source.SkipField();
                    continue;
            }
        }
        // Guarantees a non-null button even when the message contained no fields.
        if (((object)value) == null) {
            UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid> obj2 = new UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid>();
            ProtoReader.NoteObject(obj2, source);
            value = obj2;
        }
        return value;
    }
    /// <summary>
    /// Writes a selectable together with whichever known subtype it actually is. The subtype's
    /// fields go in a nested message first, then the selectable's own members follow in the same
    /// outer message.
    /// </summary>
    private static void Write(UnityEngine.UI.Battlehub.SL2.PersistentSelectable<System.Guid> value, ProtoWriter dest) {
        // The is-checks run in a fixed order: button, toggle, dropdown, scrollbar. Each known
        // subtype gets its own field number, from 1025 to 1028, which tells a reader which
        // concrete type to build.
        if (value is UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid>) {
            ProtoWriter.WriteFieldHeader(1025, WireType.String, dest);
            // StartSubItem is given null instead of the object being written, unlike the member
            // sub-items below, which pass their field values.
            SubItemToken token1025 = ProtoWriter.StartSubItem(null, dest);
            Write(((UnityEngine.UI.Battlehub.SL2.PersistentButton<System.Guid>)value), dest);
            ProtoWriter.EndSubItem(token1025, dest);
        }
        else {
            if (value is UnityEngine.UI.Battlehub.SL2.PersistentToggle<System.Guid>) {
                ProtoWriter.WriteFieldHeader(1026, WireType.String, dest);
                SubItemToken token1026 = ProtoWriter.StartSubItem(null, dest);
                // The toggle, dropdown and scrollbar writers called in these branches are other
                // overloads on this class, selected by the cast.
                Write(((UnityEngine.UI.Battlehub.SL2.PersistentToggle<System.Guid>)value), dest);
                ProtoWriter.EndSubItem(token1026, dest);
            }
            else {
                if (value is UnityEngine.UI.Battlehub.SL2.PersistentDropdown<System.Guid>) {
                    ProtoWriter.WriteFieldHeader(1027, WireType.String, dest);
                    SubItemToken token1027 = ProtoWriter.StartSubItem(null, dest);
                    Write(((UnityEngine.UI.Battlehub.SL2.PersistentDropdown<System.Guid>)value), dest);
                    ProtoWriter.EndSubItem(token1027, dest);
                }
                else {
                    if (value is UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<System.Guid>) {
                        ProtoWriter.WriteFieldHeader(1028, WireType.String, dest);
                        SubItemToken token1028 = ProtoWriter.StartSubItem(null, dest);
                        Write(((UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<System.Guid>)value), dest);
                        ProtoWriter.EndSubItem(token1028, dest);
                    }
                    else {
                        // Reached only when no known subtype matched. A plain PersistentSelectable
                        // passes, and any other derived type throws, so unknown subclasses cannot
                        // be written with only their base fields.
                        if (value.GetType() != typeof(UnityEngine.UI.Battlehub.SL2.PersistentSelectable<System.Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.UI.Battlehub.SL2.PersistentSelectable<System.Guid>), value.GetType());
                    }
                }
            }
        }
        // Base members are written after the subtype block regardless of which branch ran. Each
        // reference-type member is written only when non-null.
        UnityEngine.UI.Battlehub.SL2.PersistentNavigation<System.Guid> field271;
        field271 = value.navigation;
        if (((object)field271) != null) {
            ProtoWriter.WriteFieldHeader(271, WireType.String, dest);
            SubItemToken token271 = ProtoWriter.StartSubItem(field271, dest);
            Write(field271, dest);
            ProtoWriter.EndSubItem(token271, dest);
        }
        UnityEngine.UI.Selectable.Transition field272;
        field272 = value.transition;
        // Transition.None is treated as the default and omitted. For example, a selectable with
        // transition None and nothing else set produces no field 272 at all.
        if (field272 != UnityEngine.UI.Selectable.Transition.None) {
            ProtoWriter.WriteFieldHeader(272, WireType.Variant, dest);
            ProtoWriter.WriteInt32(((int)field272), dest);
        }
        UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> field273;
        field273 = value.colors;
        if (((object)field273) != null) {
            ProtoWriter.WriteFieldHeader(273, WireType.String, dest);
            SubItemToken token273 = ProtoWriter.StartSubItem(field273, dest);
            Write(field273, dest);
            ProtoWriter.EndSubItem(token273, dest);
        }
        UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<System.Guid> field274;
        field274 = value.spriteState;
        if (((object)field274) != null) {
            ProtoWriter.WriteFieldHeader(274, WireType.String, dest);
            SubItemToken token274 = ProtoWriter.StartSubItem(field274, dest);
            Write(field274, dest);
            ProtoWriter.EndSubItem(token274, dest);
        }
        UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<System.Guid> field275;
        field275 = value.animationTriggers;
        if (((object)field275) != null) {
            ProtoWriter.WriteFieldHeader(275, WireType.String, dest);
            SubItemToken token275 = ProtoWriter.StartSubItem(field275, dest);
            Write(field275, dest);
            ProtoWriter.EndSubItem(token275, dest);
        }
        System.Guid field276;
        field276 = value.targetGraphic;
        // Guid.Empty means no target graphic and is omitted. Any other Guid is written as a
        // length-delimited item via BclHelpers.
        if (field276 != System.Guid.Empty) {
            ProtoWriter.WriteFieldHeader(276, WireType.String, dest);
            BclHelpers.WriteGuid(field276, dest);
        }
        bool field277;
        field277 = value.interactable;
        // Only true is written. A false interactable produces no field 277, so a reader that
        // starts from a fresh object keeps that object's default rather than an explicit false.
        if (field277) {
            ProtoWriter.WriteFieldHeader(277, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(field277, dest);
        }
        System.Guid field278;
        field278 = value.image;
        // The image reference follows the same rule as targetGraphic: omitted when it equals
        // Guid.Empty.
        if (field278 != System.Guid.Empty) {
            ProtoWriter.WriteFieldHeader(278, WireType.String, dest);
            BclHelpers.WriteGuid(field278, dest);
        }
    }
}
