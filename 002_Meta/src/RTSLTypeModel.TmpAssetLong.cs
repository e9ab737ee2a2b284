public sealed partial class RTSLTypeModel : global::ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Writes a PersistentTMP_Asset&lt;long&gt; as a protobuf message. A font or sprite asset
    /// subtype is first emitted as a length-delimited sub-message under field 1025 or 1026, with
    /// its own fields written by the matching Write overload. The three base fields then follow at
    /// this level for every instance. Any other derived type throws through ThrowUnexpectedSubtype
    /// rather than being written as the base. For example, the header for field 1025 with wire type
    /// String is (1025 &lt;&lt; 3) | 2 = 8202, a two-byte varint.
    /// </summary>
    private static void Write(global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long> value, global::ProtoBuf.ProtoWriter writer)
    { if(value is TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long>) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(1025, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer); Write((TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long>)value, writer); global::ProtoBuf.ProtoWriter.EndSubItem(token, writer); } else
        if(value is TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long>) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(1026, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer); Write((TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long>)value, writer); global::ProtoBuf.ProtoWriter.EndSubItem(token, writer); } else
        if(value != null && value.GetType() != typeof(global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long>)) { global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long>), value.GetType()); }
        // Each base field is written only when it differs from its type default, so 0 produces no
        // bytes. On read such a field stays at whatever the new instance holds.
        int num256 = value.hashCode;
        if (num256 != default(int)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(256, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32(num256, writer); }
        // material is a long and goes out as a 64-bit varint; hashCode and materialHashCode use
        // the 32-bit varint path.
        long num257 = value.material;
        if (num257 != default(long)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(257, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt64(num257, writer); }
        int num258 = value.materialHashCode;
        if (num258 != default(int)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(258, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32(num258, writer); }
    }
    /// <summary>
    /// Reads fields until ReadFieldHeader returns 0 or less, building or extending value as they
    /// arrive. Callers must use the returned reference, because value may be null on entry or may
    /// be replaced by a subtype instance partway through. The field numbers match the Write
    /// overload above: 256–258 for the base fields and 1025/1026 for the subtypes.
    /// </summary>
    private static global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long> Read(global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long> value, global::ProtoBuf.ProtoReader reader)
    { int fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            // Shared by both subtype cases so StartSubItem and EndSubItem pair up around the
            // nested Read.
            global::ProtoBuf.SubItemToken token;
            switch (fieldNumber)
            {
                // Every case creates the base instance lazily and registers it with NoteObject
                // before assigning, so the object exists even when only one field is present.
                case 256: if (value is null) { value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long>(); global::ProtoBuf.ProtoReader.NoteObject(value, reader); } value.hashCode = reader.ReadInt32(); break;
                case 257: if (value is null) { value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long>(); global::ProtoBuf.ProtoReader.NoteObject(value, reader); } value.material = reader.ReadInt64(); break;
                case 258: if (value is null) { value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long>(); global::ProtoBuf.ProtoReader.NoteObject(value, reader); } value.materialHashCode = reader.ReadInt32(); break;
                // If base fields came first, value is already a plain base object. The code makes
                // a FontAsset, registers it, and hands both to ProtoReader.Merge, keeping the
                // result as value. If value is still null, the cast passes null and the nested
                // Read creates the instance itself.
                case 1025: if (value != null && !(value is global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long>)) { global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long> fontAsset = new global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long>(); global::ProtoBuf.ProtoReader.NoteObject(fontAsset, reader); value = (global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long>)global::ProtoBuf.ProtoReader.Merge(reader, value, fontAsset); } token = global::ProtoBuf.ProtoReader.StartSubItem(reader); value = Read((global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long>)value, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); break;
                // Same path as 1025 for the sprite subtype. If data carries both 1025 and 1026,
                // the second Merge runs only when value is not already a SpriteAsset.
                case 1026: if (value != null && !(value is global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long>)) { global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long> spriteAsset = new global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long>(); global::ProtoBuf.ProtoReader.NoteObject(spriteAsset, reader); value = (global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long>)global::ProtoBuf.ProtoReader.Merge(reader, value, spriteAsset); } token = global::ProtoBuf.ProtoReader.StartSubItem(reader); value = Read((global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long>)value, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); break;
                // Unknown field numbers are skipped rather than rejected, but they still force
                // creation of a base instance.
                default: if (value is null) { value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long>(); global::ProtoBuf.ProtoReader.NoteObject(value, reader); } reader.SkipField(); break;
            }
        }
        // An empty message with no fields still yields a new base object, so the method never
        // returns null.
        if (value is null) { value = new global::TMPro.Battlehub.SL2.PersistentTMP_Asset<long>(); global::ProtoBuf.ProtoReader.NoteObject(value, reader); }
        return value;
    }
    
    /// <summary>
    /// Writes a PersistentRenderer&lt;long&gt;. The five known renderer subtypes are tested in
    /// order, and the first match is written as a sub-message under field 1025–1029. The shared
    /// renderer fields are then written for every instance. Any other non-base runtime type throws.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentRenderer<long> value, global::ProtoBuf.ProtoWriter writer)
    { if(value is UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(1025, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer); Write((UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>)value, writer); global::ProtoBuf.ProtoWriter.EndSubItem(token, writer); } else
        if(value is UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(1026, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer); Write((UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>)value, writer); global::ProtoBuf.ProtoWriter.EndSubItem(token, writer); } else
        if(value is UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long>) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(1027, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer); Write((UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long>)value, writer); global::ProtoBuf.ProtoWriter.EndSubItem(token, writer); } else
        if(value is UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long>) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(1028, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer); Write((UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long>)value, writer); global::ProtoBuf.ProtoWriter.EndSubItem(token, writer); } else
        if(value is UnityEngine.Battlehub.SL2.PersistentLineRenderer<long>) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(1029, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer); Write((UnityEngine.Battlehub.SL2.PersistentLineRenderer<long>)value, writer); global::ProtoBuf.ProtoWriter.EndSubItem(token, writer); } else
        if(value != null && value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>)) { global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>), value.GetType()); }
        // A false bool is the default and is omitted, so enabled = false produces no field 261.
        bool num261 = value.enabled;
        if (num261 != default(bool)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(261, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteBoolean(num261, writer); }
        // Enum values are cast to int and written as 32-bit varints; a member whose underlying
        // value is 0 is treated as default and omitted.
        global::UnityEngine.Rendering.ShadowCastingMode num262 = value.shadowCastingMode;
        if (num262 != default(global::UnityEngine.Rendering.ShadowCastingMode)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(262, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32((int)num262, writer); }
        bool num263 = value.receiveShadows;
        if (num263 != default(bool)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(263, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteBoolean(num263, writer); }
        global::UnityEngine.MotionVectorGenerationMode num264 = value.motionVectorGenerationMode;
        if (num264 != default(global::UnityEngine.MotionVectorGenerationMode)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(264, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32((int)num264, writer); }
        global::UnityEngine.Rendering.LightProbeUsage num265 = value.lightProbeUsage;
        if (num265 != default(global::UnityEngine.Rendering.LightProbeUsage)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(265, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32((int)num265, writer); }
        global::UnityEngine.Rendering.ReflectionProbeUsage num266 = value.reflectionProbeUsage;
        if (num266 != default(global::UnityEngine.Rendering.ReflectionProbeUsage)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(266, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32((int)num266, writer); }
        // renderingLayerMask goes through WriteUInt32, so high-bit masks are encoded as unsigned
        // varints rather than as negative ten-byte ints.
        uint num267 = value.renderingLayerMask;
        if (num267 != default(uint)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(267, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteUInt32(num267, writer); }
        // Strings are checked only against null, so an empty sortingLayerName is still written
        // with a zero-length payload.
        string num268 = value.sortingLayerName;
        if (num268 != null) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(268, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.ProtoWriter.WriteString(num268, writer); }
        // sortingLayerID and sortingLayerName are written independently; either, both or neither
        // may appear.
        int num269 = value.sortingLayerID;
        if (num269 != default(int)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(269, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32(num269, writer); }
        int num270 = value.sortingOrder;
        if (num270 != default(int)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(270, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32(num270, writer); }
        bool num271 = value.allowOcclusionWhenDynamic;
        if (num271 != default(bool)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(271, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteBoolean(num271, writer); }
        // Both of these long fields follow the default-skipping rule, so a value of 0 is not
        // written.
        long num272 = value.lightProbeProxyVolumeOverride;
        if (num272 != default(long)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(272, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt64(num272, writer); }
        long num273 = value.probeAnchor;
        if (num273 != default(long)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(273, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt64(num273, writer); }
        // lightmapIndex is skipped only when it is exactly 0; negative values are written, and as
        // 32-bit varints they take ten bytes.
        int num274 = value.lightmapIndex;
        if (num274 != default(int)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(274, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32(num274, writer); }
        int num275 = value.realtimeLightmapIndex;
        if (num275 != default(int)) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(275, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt32(num275, writer); }
        // A non-null vector is nested as a length-delimited sub-message through the
        // PersistentVector4<long> Write overload; null omits field 276 entirely.
        global::UnityEngine.Battlehub.SL2.PersistentVector4<long> num276 = value.lightmapScaleOffset;
        if (num276 != null) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(276, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(num276, writer); Write(num276, writer); global::ProtoBuf.ProtoWriter.EndSubItem(token, writer); }
        // Same nesting for the realtime offset under field 277, independent of field 276.
        global::UnityEngine.Battlehub.SL2.PersistentVector4<long> num277 = value.realtimeLightmapScaleOffset;
        if (num277 != null) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(277, global::ProtoBuf.WireType.String, writer); global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(num277, writer); Write(num277, writer); global::ProtoBuf.ProtoWriter.EndSubItem(token, writer); }
        // The array is written as repeated unpacked field 281, with one header and varint per
        // element. Elements equal to 0 are still written, so element positions survive a round
        // trip, while a null or empty array emits nothing. For example, {5, 0} produces two
        // field-281 entries.
        long[] num281 = value.sharedMaterials;
        if (num281 != null) { foreach (long val in num281) { global::ProtoBuf.ProtoWriter.WriteFieldHeader(281, global::ProtoBuf.WireType.Variant, writer); global::ProtoBuf.ProtoWriter.WriteInt64(val, writer); } }
    }
}
