/*
 * Serializes and deserializes Guid-keyed persistent asset, style sheet and renderer types through
 * protobuf-net's low-level reader and writer. Inheritance is encoded as nesting: a writer first
 * emits the concrete subtype under its own field number (1025 and up) as a length-prefixed
 * sub-message, then writes the base fields in the outer message. Readers loop over field headers
 * and create the instance lazily, registering it with NoteObject. When a subtype field appears,
 * the reader swaps the instance for that subtype. Fields equal to their default value are never
 * written, so on read they keep whatever the instance already holds.
 */
#nullable disable
#pragma warning disable CS1591
#pragma warning disable CS0612, CS1522

public sealed partial class RTSLTypeModel : global::ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Has no known fields, so the result is either the passed-in instance or a newly created empty
    /// one.
    /// </summary>
    private static global::TMPro.Battlehub.SL2.PersistentTMP_StyleSheet<global::System.Guid> Read(global::TMPro.Battlehub.SL2.PersistentTMP_StyleSheet<global::System.Guid> value, global::ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        // ReadFieldHeader returns 0 at the end of the current message or sub-item, which ends the
        // loop.
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            // The instance is created only when the first field arrives and is registered with the
            // reader before anything else is read.
            if (value is null)
            {
                var __typed_value = new global::TMPro.Battlehub.SL2.PersistentTMP_StyleSheet<global::System.Guid>();
                global::ProtoBuf.ProtoReader.NoteObject(__typed_value, source);
                value = __typed_value;
            }
            
            // Every field number is discarded, whatever its wire type.
            source.SkipField();
        }
        // An empty message still yields an instance, so callers never get null back from this
        // method.
        if (value is null)
        {
            var __typed_value = new global::TMPro.Battlehub.SL2.PersistentTMP_StyleSheet<global::System.Guid>();
            global::ProtoBuf.ProtoReader.NoteObject(__typed_value, source);
            value = __typed_value;
        }
        
        return value;
    }
    /// <summary>
    /// Writes the subtype wrapper before the base fields. For example, a font asset with hashCode 5
    /// and no material produces field 1025 wrapping the font asset's own fields, followed by field
    /// 256 as varint 5.
    /// </summary>
    private static void Write(global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid> value, global::ProtoBuf.ProtoWriter dest)
    {
        global::ProtoBuf.SubItemToken token;
        if (value is global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid> tmpfontasset)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1025, global::ProtoBuf.WireType.String, dest);
            // Opens a length-prefixed sub-message. The token must go back to EndSubItem, or the
            // length prefix is never completed.
            token = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
            // The call binds to the overload taking the font asset type, because overload
            // resolution picks the most specific parameter type rather than recursing into this
            // method.
            Write(tmpfontasset, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid> tmpspriteasset)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1026, global::ProtoBuf.WireType.String, dest);
            token = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
            Write(tmpspriteasset, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        else if (value.GetType() != typeof(global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid>)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid>), value.GetType());
        
        // A zero hashCode is skipped, so reading the stream back leaves the field at whatever
        // value the instance already had.
        var __tmp_hashCode = value.hashCode;
        if (__tmp_hashCode != default(int))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(256, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_hashCode, dest);
        }
        
        var __tmp_material = value.material;
        // Guid.Empty is treated as the default and omitted.
        if (__tmp_material != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(257, global::ProtoBuf.WireType.String, dest);
            // BclHelpers writes a Guid as a small nested message, which is why the header uses
            // WireType.String rather than a fixed width.
            global::ProtoBuf.BclHelpers.WriteGuid(__tmp_material, dest);
        }
        
        var __tmp_materialHashCode = value.materialHashCode;
        if (__tmp_materialHashCode != default(int))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(258, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_materialHashCode, dest);
        }
        
    }
    /// <summary>
    /// The value parameter may be null, a base instance or a subtype instance. A subtype field can
    /// turn the result into a different object than the one passed in.
    /// </summary>
    private static global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid> Read(global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid> value, global::ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 256:
                    // A base field that arrives before any subtype field creates a plain base
                    // instance, which a later subtype field may replace.
                    if (value is null)
                    {
                        var __typed_value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid>();
                        global::ProtoBuf.ProtoReader.NoteObject(__typed_value, source);
                        value = __typed_value;
                    }
                    value.hashCode = source.ReadInt32();
                    break;
                case 257:
                    if (value is null)
                    {
                        var __typed_value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid>();
                        global::ProtoBuf.ProtoReader.NoteObject(__typed_value, source);
                        value = __typed_value;
                    }
                    value.material = global::ProtoBuf.BclHelpers.ReadGuid(source);
                    break;
                case 258:
                    if (value is null)
                    {
                        var __typed_value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid>();
                        global::ProtoBuf.ProtoReader.NoteObject(__typed_value, source);
                        value = __typed_value;
                    }
                    value.materialHashCode = source.ReadInt32();
                    break;
                case 1025:
                    // If a base field (for example 256) was read first, value is a plain base
                    // instance. A new font asset is then built, and ProtoReader.Merge carries the
                    // already-read values into it. A null value stays null and is handed on as the
                    // nested read's starting value.
                    if (value is not (null or global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid>))
                    {
                        var __typed_value = new global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid>();
                        global::ProtoBuf.ProtoReader.NoteObject(__typed_value, source);
                        value = (global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid>)global::ProtoBuf.ProtoReader.Merge(source, value, __typed_value);
                    }
                    
                    // After the check above, value is either null or a font asset, so this cast
                    // cannot fail.
                    global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid> tmpfontasset = (global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid>)value;
                    // StartSubItem limits the reader to the nested length, so the inner loop ends
                    // at the sub-message boundary. EndSubItem then resumes the outer message.
                    global::ProtoBuf.SubItemToken tokentmpfontasset = global::ProtoBuf.ProtoReader.StartSubItem(source);
                    var newValuetmpfontasset = Read(tmpfontasset, source);
                    global::ProtoBuf.ProtoReader.EndSubItem(tokentmpfontasset, source);
                    // The nested read may return a different object, so its result becomes the
                    // current value.
                    value = newValuetmpfontasset;
                    break;
                case 1026:
                    // Same replace-and-merge rule as field 1025. If a font asset was read earlier,
                    // it is also replaced, because it is not a sprite asset.
                    if (value is not (null or global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid>))
                    {
                        var __typed_value = new global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid>();
                        global::ProtoBuf.ProtoReader.NoteObject(__typed_value, source);
                        value = (global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid>)global::ProtoBuf.ProtoReader.Merge(source, value, __typed_value);
                    }
                    
                    global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid> tmpspriteasset = (global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid>)value;
                    global::ProtoBuf.SubItemToken tokentmpspriteasset = global::ProtoBuf.ProtoReader.StartSubItem(source);
                    var newValuetmpspriteasset = Read(tmpspriteasset, source);
                    global::ProtoBuf.ProtoReader.EndSubItem(tokentmpspriteasset, source);
                    value = newValuetmpspriteasset;
                    break;
                // Unknown fields are skipped, but an instance is still created, so a message
                // holding only unknown fields yields a base asset.
                default:
                    if (value is null)
                    {
                        var __typed_value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid>();
                        global::ProtoBuf.ProtoReader.NoteObject(__typed_value, source);
                        value = __typed_value;
                    }
                    source.SkipField();
                    break;
            }
        }
        // An empty message or sub-item produces a fresh base instance instead of null.
        if (value is null)
        {
            var __typed_value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<global::System.Guid>();
            global::ProtoBuf.ProtoReader.NoteObject(__typed_value, source);
            value = __typed_value;
        }
        
        return value;
    }
    /// <summary>
    /// Dispatches to five subtypes under fields 1025 to 1029, then writes the shared base fields.
    /// The is-checks run in order and the first match wins. An exact PersistentRenderer skips all
    /// wrappers, and any other runtime type throws through ThrowUnexpectedSubtype.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentRenderer<global::System.Guid> value, global::ProtoBuf.ProtoWriter dest)
    {
        global::ProtoBuf.SubItemToken token;
        if (value is global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<global::System.Guid> persistentmeshrenderer)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1025, global::ProtoBuf.WireType.String, dest);
            token = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
            Write(persistentmeshrenderer, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<global::System.Guid> persistentskinnedmeshrenderer)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1026, global::ProtoBuf.WireType.String, dest);
            token = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
            Write(persistentskinnedmeshrenderer, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<global::System.Guid> persistentparticlesystemrenderer)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1027, global::ProtoBuf.WireType.String, dest);
            token = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
            Write(persistentparticlesystemrenderer, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<global::System.Guid> persistentspriterenderer)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1028, global::ProtoBuf.WireType.String, dest);
            token = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
            Write(persistentspriterenderer, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<global::System.Guid> persistentlinerenderer)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1029, global::ProtoBuf.WireType.String, dest);
            token = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
            Write(persistentlinerenderer, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        else if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentRenderer<global::System.Guid>)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentRenderer<global::System.Guid>), value.GetType());
        
        // A false flag is omitted, so only true values of these booleans appear in the stream.
        var __tmp_enabled = value.enabled;
        if (__tmp_enabled != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(261, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(__tmp_enabled, dest);
        }
        
        // Enum values are cast to int and written as varints. A member whose numeric value is 0 is
        // never written.
        var __tmp_shadowCastingMode = (int)value.shadowCastingMode;
        if (__tmp_shadowCastingMode != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(262, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_shadowCastingMode, dest);
        }
        
        var __tmp_receiveShadows = value.receiveShadows;
        if (__tmp_receiveShadows != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(263, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(__tmp_receiveShadows, dest);
        }
        
        var __tmp_motionVectorGenerationMode = (int)value.motionVectorGenerationMode;
        if (__tmp_motionVectorGenerationMode != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(264, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_motionVectorGenerationMode, dest);
        }
        
        var __tmp_lightProbeUsage = (int)value.lightProbeUsage;
        if (__tmp_lightProbeUsage != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(265, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_lightProbeUsage, dest);
        }
        
        var __tmp_reflectionProbeUsage = (int)value.reflectionProbeUsage;
        if (__tmp_reflectionProbeUsage != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(266, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_reflectionProbeUsage, dest);
        }
        
        // The mask is unsigned and goes through WriteUInt32, so high bits do not produce a
        // negative varint.
        var __tmp_renderingLayerMask = value.renderingLayerMask;
        if (__tmp_renderingLayerMask != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(267, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteUInt32(__tmp_renderingLayerMask, dest);
        }
        
        // Only null is omitted here; any non-null string, including an empty one, is written.
        var __tmp_sortingLayerName = value.sortingLayerName;
        if (__tmp_sortingLayerName is not null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(268, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(__tmp_sortingLayerName, dest);
        }
        
        // Both the layer ID and the layer name are written independently. Nothing here keeps them
        // consistent with each other.
        var __tmp_sortingLayerID = value.sortingLayerID;
        if (__tmp_sortingLayerID != default(int))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(269, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_sortingLayerID, dest);
        }
        
        var __tmp_sortingOrder = value.sortingOrder;
        if (__tmp_sortingOrder != default(int))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(270, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_sortingOrder, dest);
        }
        
        var __tmp_allowOcclusionWhenDynamic = value.allowOcclusionWhenDynamic;
        if (__tmp_allowOcclusionWhenDynamic != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(271, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(__tmp_allowOcclusionWhenDynamic, dest);
        }
        
        // These two references are stored as Guids, and Guid.Empty means the field is left out.
        var __tmp_lightProbeProxyVolumeOverride = value.lightProbeProxyVolumeOverride;
        if (__tmp_lightProbeProxyVolumeOverride != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(272, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.BclHelpers.WriteGuid(__tmp_lightProbeProxyVolumeOverride, dest);
        }
        
        var __tmp_probeAnchor = value.probeAnchor;
        if (__tmp_probeAnchor != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(273, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.BclHelpers.WriteGuid(__tmp_probeAnchor, dest);
        }
        
        // Negative int32 values written as varints take ten bytes each. A lightmapIndex of -1, for
        // example, costs ten bytes plus its header, while 0 is omitted entirely.
        var __tmp_lightmapIndex = value.lightmapIndex;
        if (__tmp_lightmapIndex != default(int))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(274, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_lightmapIndex, dest);
        }
        
        var __tmp_realtimeLightmapIndex = value.realtimeLightmapIndex;
        if (__tmp_realtimeLightmapIndex != default(int))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(275, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(__tmp_realtimeLightmapIndex, dest);
        }
        
        // Unlike the subtype wrappers, this StartSubItem receives the object itself. The Write
        // call binds to the overload for this field's own type.
        var __tmp_lightmapScaleOffset = value.lightmapScaleOffset;
        if (__tmp_lightmapScaleOffset is not null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(276, global::ProtoBuf.WireType.String, dest);
            token = global::ProtoBuf.ProtoWriter.StartSubItem(__tmp_lightmapScaleOffset, dest);
            Write(__tmp_lightmapScaleOffset, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        
        var __tmp_realtimeLightmapScaleOffset = value.realtimeLightmapScaleOffset;
        if (__tmp_realtimeLightmapScaleOffset is not null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(277, global::ProtoBuf.WireType.String, dest);
            token = global::ProtoBuf.ProtoWriter.StartSubItem(__tmp_realtimeLightmapScaleOffset, dest);
            Write(__tmp_realtimeLightmapScaleOffset, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        
        // Each element becomes its own field 281 entry, unpacked. For example, three materials
        // give three consecutive 281 headers, each followed by a Guid. Elements equal to
        // Guid.Empty are still written because there is no per-item check, while a null or empty
        // collection writes nothing.
        var __tmp_sharedMaterials = value.sharedMaterials;
        if (__tmp_sharedMaterials is not null)
        {
            foreach (var item in __tmp_sharedMaterials)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(281, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.BclHelpers.WriteGuid(item, dest);
            }
        }
        
    }
    #pragma warning restore CS0612, CS1522
    #pragma warning restore CS1591
}
