/*
 * Hand-written protobuf-net read and write routines for a family of long-keyed persistent wrapper
 * types that mirror Unity components and their subclasses. Each Write first checks the runtime
 * type. A known subtype is written as a length-delimited nested message under a reserved field
 * number (1025 and up), the type's own fields follow, and any other subclass raises an
 * unexpected-subtype error. Each Read loops over field headers. A subtype field swaps the instance
 * for that subtype, merges state already read into it, and recurses into the subtype's Read inside
 * a sub-item. Every Read/Write pair must agree on field numbers and wire types, because each side
 * only recognises what the other emits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ProtoBuf;
using ProtoBuf.Meta;
using Battlehub.RTCommon;
using Battlehub.RTTerrain;
using Battlehub.RTBuilder;
using Battlehub.RTSL;
using Battlehub.ProBuilderIntegration;
using TMPro;

public sealed partial class RTSLTypeModel : TypeModel
{
    /// <summary>
    /// Rebuilds a PersistentMonoBehaviour&lt;long&gt; or one of ten known subtypes, chosen by the
    /// field number of the nested payload. For example, header 1043 makes value a
    /// PersistentPBMesh&lt;long&gt; and hands the nested bytes to that type's Read. Every other
    /// field is skipped, so this base type contributes no data fields of its own here.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long> Read(global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long> value, global::ProtoBuf.ProtoReader source)
    {
        int num;
        // ReadFieldHeader returns 0 once the current message or enclosing sub-item is exhausted,
        // which ends the loop.
        while ((num = source.ReadFieldHeader()) > 0)
        {
            global::ProtoBuf.SubItemToken token;
            switch (num)
            {
                // Each subtype case follows the same steps: make sure the instance is of the
                // subtype, cast it, read the nested message into it, then adopt whatever instance
                // the nested Read returns.
                case 1026:
                {
                    // Comparing through object checks the reference itself and bypasses any
                    // overloaded equality operator. A replacement is made only when an instance
                    // exists with a different type. When value is null, the cast below yields null
                    // and the subtype's Read receives null.
                    if ((object)value != null && !(value is global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long>))
                    {
                        global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long> created = new global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long>();
                        // The replacement is registered with the reader before it is populated, so
                        // the reader associates this new object, not the old one, with the current
                        // point in the stream.
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        // Merge moves whatever was already read into the old instance over to the
                        // new subtype instance, so base data that arrived before this subtype
                        // field is kept. The merged result replaces value.
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    // This cast cannot fail for a non-null value, since the block above guarantees
                    // the subtype.
                    global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long> tmp = (global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long>)value;
                    // StartSubItem confines the nested Read to the length-delimited payload of
                    // this field. EndSubItem then returns the reader to the outer message, so the
                    // loop continues with the next sibling field.
                    token = ProtoReader.StartSubItem(source);
                    global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long> tmp1 = RTSLTypeModel.Read(tmp, source);
                    ProtoReader.EndSubItem(token, source);
                    // The nested Read may return a different instance than it was given, for
                    // example one it created from null, so value is reassigned rather than assumed
                    // unchanged.
                    value = tmp1;
                    continue;
                }
                case 1028:
                {
                    if ((object)value != null && !(value is global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long>))
                    {
                        global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long> created = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long> tmp3 = (global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long> tmp4 = RTSLTypeModel.Read(tmp3, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp4;
                    continue;
                }
                case 1039:
                {
                    if ((object)value != null && !(value is global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long>))
                    {
                        global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long> created = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long> tmp6 = (global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long> tmp7 = RTSLTypeModel.Read(tmp6, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp7;
                    continue;
                }
                case 1040:
                {
                    if ((object)value != null && !(value is global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long>))
                    {
                        global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long> created = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long> tmp9 = (global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long> tmp10 = RTSLTypeModel.Read(tmp9, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp10;
                    continue;
                }
                case 1041:
                {
                    if ((object)value != null && !(value is global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long>))
                    {
                        global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long> created = new global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long> tmp12 = (global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long> tmp13 = RTSLTypeModel.Read(tmp12, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp13;
                    continue;
                }
                case 1042:
                {
                    if ((object)value != null && !(value is global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long>))
                    {
                        global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long> created = new global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long> tmp15 = (global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long> tmp16 = RTSLTypeModel.Read(tmp15, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp16;
                    continue;
                }
                case 1043:
                {
                    if ((object)value != null && !(value is global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long>))
                    {
                        global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long> created = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long> tmp18 = (global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long> tmp19 = RTSLTypeModel.Read(tmp18, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp19;
                    continue;
                }
                case 1044:
                {
                    if ((object)value != null && !(value is global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long>))
                    {
                        global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long> created = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long> tmp21 = (global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long> tmp22 = RTSLTypeModel.Read(tmp21, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp22;
                    continue;
                }
                case 1045:
                {
                    if ((object)value != null && !(value is global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long>))
                    {
                        global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long> created = new global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long> tmp24 = (global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long> tmp25 = RTSLTypeModel.Read(tmp24, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp25;
                    continue;
                }
                case 1046:
                {
                    if ((object)value != null && !(value is global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>))
                    {
                        global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> created = new global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp27 = (global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp28 = RTSLTypeModel.Read(tmp27, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp28;
                    continue;
                }
                // An unrecognised field still forces an instance into existence, then its payload
                // is discarded.
                default:
                {
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(value, source);
                    }
                    // SkipField consumes the payload according to its wire type, which keeps the
                    // reader aligned on the next header.
                    source.SkipField();
                    continue;
                }
            }
        }
        // An empty message still produces a fresh base instance, registered with the reader like
        // every instance created above.
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>();
            global::ProtoBuf.ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Subtype dispatch for pointer input modules. A PersistentStandaloneInputModule&lt;long&gt; is
    /// written whole as a nested message in field 1025. An exact
    /// PersistentPointerInputModule&lt;long&gt; writes no bytes. Any other subclass throws, because
    /// it would have no field number to travel under.
    /// </summary>
    private static void Write(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<long> value, global::ProtoBuf.ProtoWriter dest)
    {
        global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> derived = value as global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>;
        if (value is global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>)
        {
            ProtoWriter.WriteFieldHeader(1025, WireType.String, dest);
            // Passing null opens the nested, length-delimited message without an associated
            // instance. The field writes further down pass the field value itself instead.
            global::ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> typedValue = derived;
            RTSLTypeModel.Write(typedValue, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value.GetType() != typeof(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<long>)) TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<long>), value.GetType());
    }

    /// <summary>
    /// Mirror of the Write above. Field 1025 switches the instance to
    /// PersistentStandaloneInputModule&lt;long&gt; and reads its payload. Every other field is
    /// skipped. An empty message yields a plain PersistentPointerInputModule&lt;long&gt;.
    /// </summary>
    private static global::UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<long> Read(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<long> value, global::ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            global::ProtoBuf.SubItemToken token;
            switch (num)
            {
                case 1025:
                {
                    // If a plain pointer module already exists, its state is merged into the new
                    // standalone module before the nested fields are read into it.
                    if ((object)value != null && !(value is global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>))
                    {
                        global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> created = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp = (global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp1 = RTSLTypeModel.Read(tmp, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp1;
                    continue;
                }
                default:
                {
                    if (value == null)
                    {
                        value = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    continue;
                }
            }
        }
        // Guarantees a non-null result even when the message had no fields.
        if (value == null)
        {
            value = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<long>();
            global::ProtoBuf.ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Subtype dispatch for mesh effects. Any PersistentShadow&lt;long&gt;, including an Outline,
    /// goes into field 1025 through the Shadow overload, which handles the next level itself. An
    /// Outline is therefore written as BaseMeshEffect{1025: Shadow{1025: Outline{...}, 262, 263,
    /// 264}}.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<long> value, global::ProtoBuf.ProtoWriter dest)
    {
        global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long> derived = value as global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>;
        // The is-test also matches subclasses of PersistentShadow<long>. The exact-type check in
        // the else branch therefore only rejects types outside that branch.
        if (value is global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>)
        {
            ProtoWriter.WriteFieldHeader(1025, WireType.String, dest);
            global::ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long> typedValue = derived;
            RTSLTypeModel.Write(typedValue, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<long>)) TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<long>), value.GetType());
    }

    /// <summary>
    /// Reads a base mesh effect. A 1025 field upgrades it to PersistentShadow&lt;long&gt;, whose
    /// own Read handles the Outline level, so an Outline comes back through two nested sub-items.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<long> value, global::ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            global::ProtoBuf.SubItemToken token;
            switch (num)
            {
                case 1025:
                {
                    // A base instance already holding skipped-field state is merged into a new
                    // Shadow before the nested Shadow fields are applied.
                    if ((object)value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long> tmp = (global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long> tmp1 = RTSLTypeModel.Read(tmp, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp1;
                    continue;
                }
                default:
                {
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    continue;
                }
            }
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<long>();
            global::ProtoBuf.ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Writes a PersistentShadow&lt;long&gt;. An Outline's subtype payload comes first as a nested
    /// message in field 1025. Then the fields declared on Shadow itself follow in the same outer
    /// message: 262 color, 263 distance, 264 alpha flag.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long> value, global::ProtoBuf.ProtoWriter dest)
    {
        global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> derived = value as global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long>;
        global::ProtoBuf.SubItemToken token;
        // Unlike the base-type writers, this method does not return after the subtype branch. Both
        // an exact Shadow and an Outline go on to write the shared Shadow fields.
        if (value is global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long>)
        {
            ProtoWriter.WriteFieldHeader(1025, WireType.String, dest);
            token = ProtoWriter.StartSubItem(null, dest);
            global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> typedValue = derived;
            RTSLTypeModel.Write(typedValue, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>)) TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>), value.GetType());
        // Reference-typed fields are nested messages. A null reference is omitted entirely rather
        // than encoded as empty.
        global::UnityEngine.Battlehub.SL2.PersistentColor<long> fld = value.effectColor;
        if ((object)fld != null)
        {
            ProtoWriter.WriteFieldHeader(262, WireType.String, dest);
            // Here the field object itself is handed to StartSubItem, unlike the null used for
            // subtype payloads.
            token = ProtoWriter.StartSubItem(fld, dest);
            RTSLTypeModel.Write(fld, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        global::UnityEngine.Battlehub.SL2.PersistentVector2<long> fld1 = value.effectDistance;
        if ((object)fld1 != null)
        {
            ProtoWriter.WriteFieldHeader(263, WireType.String, dest);
            token = ProtoWriter.StartSubItem(fld1, dest);
            RTSLTypeModel.Write(fld1, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        // A boolean is written only when true. A false value produces no bytes, and the reader
        // then leaves useGraphicAlpha untouched.
        bool fld2 = value.useGraphicAlpha;
        if (fld2) { ProtoWriter.WriteFieldHeader(264, WireType.Variant, dest); ProtoWriter.WriteBoolean(fld2, dest); }
    }

    /// <summary>
    /// Reads Shadow fields and the Outline subtype in any order. Each of 262–264 creates a Shadow
    /// if nothing exists yet. If 1025 arrives after them, Merge moves those values into the new
    /// Outline. If 1025 arrives first, which is the order Write produces, the later fields land
    /// directly on the Outline.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long> value, global::ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            global::ProtoBuf.SubItemToken token;
            switch (num)
            {
                case 262:
                {
                    // The same lazy creation repeats in every case, so whichever field comes first
                    // creates the instance and registers it with the reader.
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(value, source);
                    }
                    // The existing effectColor is passed in so the nested Read can fill it in
                    // place; it may also return a different object.
                    global::UnityEngine.Battlehub.SL2.PersistentColor<long> tmp = value.effectColor;
                    token = ProtoReader.StartSubItem(source);
                    global::UnityEngine.Battlehub.SL2.PersistentColor<long> tmp1 = RTSLTypeModel.Read(tmp, source);
                    ProtoReader.EndSubItem(token, source);
                    global::UnityEngine.Battlehub.SL2.PersistentColor<long> val = tmp1;
                    // Only a non-null result replaces the property, so a read that yields null
                    // keeps the existing color.
                    if ((object)val != null) value.effectColor = val;
                    continue;
                }
                case 263:
                {
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(value, source);
                    }
                    global::UnityEngine.Battlehub.SL2.PersistentVector2<long> tmp3 = value.effectDistance;
                    token = ProtoReader.StartSubItem(source);
                    global::UnityEngine.Battlehub.SL2.PersistentVector2<long> tmp4 = RTSLTypeModel.Read(tmp3, source);
                    ProtoReader.EndSubItem(token, source);
                    global::UnityEngine.Battlehub.SL2.PersistentVector2<long> val1 = tmp4;
                    if ((object)val1 != null) value.effectDistance = val1;
                    continue;
                }
                case 264:
                {
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(value, source);
                    }
                    // Read as a varint, which matches the Variant wire type used when writing
                    // field 264.
                    bool tmp6 = source.ReadBoolean();
                    value.useGraphicAlpha = tmp6;
                    continue;
                }
                case 1025:
                {
                    // A Shadow built from earlier 262–264 fields is replaced by an Outline
                    // carrying the same merged values.
                    if ((object)value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> tmp8 = (global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> tmp9 = RTSLTypeModel.Read(tmp8, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp9;
                    continue;
                }
                default:
                {
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    continue;
                }
            }
        }
        // Reached for an empty Shadow message, which is what Write emits for an exact Shadow with
        // null color and distance and a false alpha flag.
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<long>();
            global::ProtoBuf.ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Subtype dispatch for raycasters. A PersistentGraphicRaycaster&lt;long&gt; is nested under
    /// field 1025. An exact PersistentBaseRaycaster&lt;long&gt; writes no bytes, and any other
    /// subclass throws.
    /// </summary>
    private static void Write(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentBaseRaycaster<long> value, global::ProtoBuf.ProtoWriter dest)
    {
        global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long> derived = value as global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long>;
        if (value is global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long>)
        {
            ProtoWriter.WriteFieldHeader(1025, WireType.String, dest);
            global::ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long> typedValue = derived;
            RTSLTypeModel.Write(typedValue, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value.GetType() != typeof(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentBaseRaycaster<long>)) TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentBaseRaycaster<long>), value.GetType());
    }

    /// <summary>
    /// Mirror of the raycaster Write. Field 1025 switches to
    /// PersistentGraphicRaycaster&lt;long&gt;, and everything else is skipped.
    /// </summary>
    private static global::UnityEngine.EventSystems.Battlehub.SL2.PersistentBaseRaycaster<long> Read(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentBaseRaycaster<long> value, global::ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            global::ProtoBuf.SubItemToken token;
            switch (num)
            {
                case 1025:
                {
                    // Existing base-raycaster state is merged into the new graphic raycaster so it
                    // survives the type change.
                    if ((object)value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.EventSystems.Battlehub.SL2.PersistentBaseRaycaster<long>)global::ProtoBuf.ProtoReader.Merge(source, value, created);
                    }
                    global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long> tmp = (global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long>)value;
                    token = ProtoReader.StartSubItem(source);
                    global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long> tmp1 = RTSLTypeModel.Read(tmp, source);
                    ProtoReader.EndSubItem(token, source);
                    value = tmp1;
                    continue;
                }
                default:
                {
                    if (value == null)
                    {
                        value = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentBaseRaycaster<long>();
                        global::ProtoBuf.ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    continue;
                }
            }
        }
        if (value == null)
        {
            value = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentBaseRaycaster<long>();
            global::ProtoBuf.ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Writer for a type with no registered subtypes. Any subclass at all is rejected before fields
    /// 261 and 262 are written.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long> value, global::ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long>)) TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long>), value.GetType());
        bool fld = value.ignoreReversedGraphics;
        // ignoreReversedGraphics is emitted only when true, following the same omit-false rule as
        // the Shadow flag.
        if (fld) { ProtoWriter.WriteFieldHeader(261, WireType.Variant, dest); ProtoWriter.WriteBoolean(fld, dest); }
        UnityEngine.UI.GraphicRaycaster.BlockingObjects fld1 = value.blockingObjects;
        // The enum travels as its underlying int in a varint and is skipped when it equals None.
        // Setting BlockingObjects to None therefore adds no bytes for field 262.
        if (fld1 != UnityEngine.UI.GraphicRaycaster.BlockingObjects.None) { ProtoWriter.WriteFieldHeader(262, WireType.Variant, dest); ProtoWriter.WriteInt32((int)fld1, dest); }
    }
}
