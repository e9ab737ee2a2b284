public sealed partial class RTSLTypeModel : ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Writes only which concrete subtype obj is. A matching subtype gets its own length-prefixed
    /// sub-message under that subtype's field number. No fields of PersistentMonoBehaviour itself
    /// are written here. The type tests run in a fixed order and the first that passes wins, so
    /// each object produces at most one subtype block. The Read overload below maps the same
    /// numbers back to the same types, so a number changed on one side must be changed on the
    /// other.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid> obj, ProtoBuf.ProtoWriter writer)
    {
        // The typed local decides overload resolution. Write(exposeToEditor, writer) binds at
        // compile time to the PersistentExposeToEditor overload, whereas passing obj would bind
        // back to this method and recurse without end.
        Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<System.Guid> exposeToEditor = (object)obj as Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<System.Guid>;
        if ((object)obj is Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<System.Guid>)
        {
            // WireType.String marks the block as length-delimited. That is the form StartSubItem
            // and EndSubItem produce, and the form Read expects when it meets field 1026 and calls
            // ProtoReader.StartSubItem.
            ProtoBuf.ProtoWriter.WriteFieldHeader((int)1026, ProtoBuf.WireType.String, writer);
            // The token must be handed back to EndSubItem after the nested Write finishes, so
            // these three calls stay in this order. Null is passed here instead of the instance,
            // unlike the effectColor field in the PersistentShadow overload.
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
            Write(exposeToEditor, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        else
        {
            // Reached only when obj is not a PersistentExposeToEditor. Each nested else repeats
            // the same test-and-wrap pattern with the next candidate type and its own field
            // number, 1028 here.
            Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<System.Guid> gameViewCamera = (object)obj as Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<System.Guid>;
            if ((object)obj is Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<System.Guid>)
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader((int)1028, ProtoBuf.WireType.String, writer);
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                Write(gameViewCamera, writer);
                ProtoBuf.ProtoWriter.EndSubItem(token, writer);
            }
            else
            {
                UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<System.Guid> uiBehaviour = (object)obj as UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<System.Guid>;
                if ((object)obj is UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<System.Guid>)
                {
                    // Field numbers here skip from 1028 to 1039. They only need to be unique
                    // within this message and to agree with the numbers Read checks.
                    ProtoBuf.ProtoWriter.WriteFieldHeader((int)1039, ProtoBuf.WireType.String, writer);
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                    Write(uiBehaviour, writer);
                    ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }
                else
                {
                    Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<System.Guid> runtimeAnimation = (object)obj as Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<System.Guid>;
                    if ((object)obj is Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<System.Guid>)
                    {
                        ProtoBuf.ProtoWriter.WriteFieldHeader((int)1040, ProtoBuf.WireType.String, writer);
                        ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                        Write(runtimeAnimation, writer);
                        ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                    }
                    else
                    {
                        Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<System.Guid> rtslInclude = (object)obj as Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<System.Guid>;
                        if ((object)obj is Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<System.Guid>)
                        {
                            ProtoBuf.ProtoWriter.WriteFieldHeader((int)1041, ProtoBuf.WireType.String, writer);
                            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                            Write(rtslInclude, writer);
                            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                        }
                        else
                        {
                            // The remaining candidates use 1042 to 1046. Since the first passing
                            // test wins, the order of these tests only matters if one listed type
                            // derives from another.
                            Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<System.Guid> materialPalette = (object)obj as Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<System.Guid>;
                            if ((object)obj is Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<System.Guid>)
                            {
                                ProtoBuf.ProtoWriter.WriteFieldHeader((int)1042, ProtoBuf.WireType.String, writer);
                                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                                Write(materialPalette, writer);
                                ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                            }
                            else
                            {
                                Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<System.Guid> pbMesh = (object)obj as Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<System.Guid>;
                                if ((object)obj is Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<System.Guid>)
                                {
                                    ProtoBuf.ProtoWriter.WriteFieldHeader((int)1043, ProtoBuf.WireType.String, writer);
                                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                                    Write(pbMesh, writer);
                                    ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                                }
                                else
                                {
                                    Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<System.Guid> pbPolyShape = (object)obj as Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<System.Guid>;
                                    if ((object)obj is Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<System.Guid>)
                                    {
                                        ProtoBuf.ProtoWriter.WriteFieldHeader((int)1044, ProtoBuf.WireType.String, writer);
                                        ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                                        Write(pbPolyShape, writer);
                                        ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                                    }
                                    else
                                    {
                                        Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<System.Guid> terrainBrushSource = (object)obj as Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<System.Guid>;
                                        if ((object)obj is Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<System.Guid>)
                                        {
                                            ProtoBuf.ProtoWriter.WriteFieldHeader((int)1045, ProtoBuf.WireType.String, writer);
                                            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                                            Write(terrainBrushSource, writer);
                                            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                                        }
                                        else
                                        {
                                            // This is the last candidate in the chain. With it,
                                            // all ten subtype numbers that Read recognises are
                                            // also produced here.
                                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> terrainToolState = (object)obj as Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>;
                                            if ((object)obj is Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>)
                                            {
                                                ProtoBuf.ProtoWriter.WriteFieldHeader((int)1046, ProtoBuf.WireType.String, writer);
                                                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                                                Write(terrainToolState, writer);
                                                ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                                            }
                                            else
                                            {
                                                // No listed subtype matched. An object whose runtime
                                                // type is exactly PersistentMonoBehaviour passes and
                                                // writes nothing, leaving an empty message. Any
                                                // other derived type reaches ThrowUnexpectedSubtype,
                                                // so an unlisted subclass fails instead of being
                                                // written as its base.
                                                if (((object)obj).GetType() != (object)typeof(UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>))
                                                {
                                                    // Given the expected base type and the actual
                                                    // runtime type, this throws, which aborts the write.
                                                    ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>), ((object)obj).GetType());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Reads a PersistentMonoBehaviour message. When a subtype field appears, obj is upgraded to
    /// the concrete subtype named by that field. The method returns whichever instance ends up
    /// holding the data, which may differ from the obj passed in, so callers must use the return
    /// value. obj may be null on entry.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid> Read(UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid> obj, ProtoBuf.ProtoReader reader)
    {
        int field;
        // ReadFieldHeader returns 0 once the current message has no more fields, which ends the
        // loop; a positive value is the field number of the next entry.
        while ((field = reader.ReadFieldHeader()) > 0)
        {
            // Field 1026 carries a PersistentExposeToEditor block, the same number Write emits for
            // that type.
            if (field == 1026)
            {
                // A subtype instance is needed before the nested data can be read into it. If obj
                // already is a PersistentExposeToEditor it is reused as is. If obj is null nothing
                // is built here, and null flows on into the nested Read.
                if (obj != null && !((object)obj is Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<System.Guid>))
                {
                    // Example: obj is a plain PersistentMonoBehaviour filled from earlier fields.
                    // A fresh PersistentExposeToEditor is created and noted with the reader, and
                    // Merge carries obj's state over to it. obj then refers to the new instance
                    // and the old one is no longer referenced here.
                    Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<System.Guid> target = new Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<System.Guid>();
                    // Registers the new instance with the reader's object tracking before any of
                    // its contents are read.
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    // Merge returns the target holding obj's existing values. The cast keeps obj's
                    // declared base type while its runtime type is now the subtype.
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                // This cast cannot fail here: obj is either null, already the subtype, or was just
                // replaced by one.
                Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<System.Guid> exposeToEditor = (Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<System.Guid>)(object)obj;
                // StartSubItem bounds the reader to the length-prefixed block, so the nested Read
                // stops at its end. EndSubItem with the same token must follow, to move past the
                // block and restore the outer limit.
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                // The returned instance replaces obj, so whatever the nested Read returns is what
                // this method eventually returns.
                obj = Read(exposeToEditor, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else if (field == 1028)
            {
                // Same upgrade pattern as field 1026, for PersistentGameViewCamera. Each subtype
                // field re-checks obj's current type, so a second, different subtype field would
                // trigger another Merge into another new instance.
                if (obj != null && !((object)obj is Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<System.Guid>))
                {
                    Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<System.Guid> target = new Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<System.Guid> gameViewCamera = (Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(gameViewCamera, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else if (field == 1039)
            {
                // Field 1039 restores a PersistentUIBehaviour, matching the number Write uses for
                // it.
                if (obj != null && !((object)obj is UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<System.Guid>))
                {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<System.Guid> target = new UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<System.Guid> uiBehaviour = (UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(uiBehaviour, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else if (field == 1040)
            {
                if (obj != null && !((object)obj is Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<System.Guid>))
                {
                    Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<System.Guid> target = new Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<System.Guid> runtimeAnimation = (Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(runtimeAnimation, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else if (field == 1041)
            {
                if (obj != null && !((object)obj is Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<System.Guid>))
                {
                    Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<System.Guid> target = new Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<System.Guid> rtslInclude = (Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(rtslInclude, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else if (field == 1042)
            {
                if (obj != null && !((object)obj is Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<System.Guid>))
                {
                    Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<System.Guid> target = new Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<System.Guid> materialPalette = (Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(materialPalette, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else if (field == 1043)
            {
                if (obj != null && !((object)obj is Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<System.Guid>))
                {
                    Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<System.Guid> target = new Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<System.Guid> pbMesh = (Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(pbMesh, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else if (field == 1044)
            {
                if (obj != null && !((object)obj is Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<System.Guid>))
                {
                    Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<System.Guid> target = new Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<System.Guid> pbPolyShape = (Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(pbPolyShape, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else if (field == 1045)
            {
                if (obj != null && !((object)obj is Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<System.Guid>))
                {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<System.Guid> target = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<System.Guid> terrainBrushSource = (Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(terrainBrushSource, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else if (field == 1046)
            {
                // Field 1046, for PersistentTerrainToolState, is the last subtype handled. Like
                // the others it runs create-if-needed, note, merge, then reads the nested block.
                if (obj != null && !((object)obj is Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>))
                {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> target = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> terrainToolState = (Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(terrainToolState, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else
            {
                // Any other field number is not handled by this overload. The base instance is
                // still created at the first such field, so any subtype field that arrives later
                // finds a non-null obj and merges from it.
                if (obj == null)
                {
                    UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid> created = new UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)created, reader);
                    obj = created;
                }
                // SkipField moves past the field's value according to its wire type, so
                // unrecognised data is ignored instead of stopping the read.
                reader.SkipField();
            }
        }
        // This covers a message with no fields at all. The loop exits at once, and a fresh
        // PersistentMonoBehaviour is created and noted, so a null obj never comes back as null.
        if (obj == null)
        {
            UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid> created = new UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<System.Guid>();
            ProtoBuf.ProtoReader.NoteObject((object)created, reader);
            obj = created;
        }
        return obj;
    }
    /// <summary>
    /// Uses the same subtype-wrapping scheme with a single known subtype,
    /// PersistentStandaloneInputModule, under field 1025. As with PersistentMonoBehaviour, no
    /// fields of the base type itself are written here.
    /// </summary>
    private static void Write(UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid> obj, ProtoBuf.ProtoWriter writer)
    {
        UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> standaloneInputModule = (object)obj as UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>;
        if ((object)obj is UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>)
        {
            // The number 1025 is also used by the other hierarchies below. Field numbers are
            // scoped to the message being written, so the same number under a different base type
            // does not clash.
            ProtoBuf.ProtoWriter.WriteFieldHeader((int)1025, ProtoBuf.WireType.String, writer);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
            Write(standaloneInputModule, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        else
        {
            // An object that is exactly PersistentPointerInputModule writes an empty message; any
            // other unlisted derived type is rejected.
            if (((object)obj).GetType() != (object)typeof(UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid>))
            {
                ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid>), ((object)obj).GetType());
            }
        }
    }
    /// <summary>
    /// Mirrors the PersistentMonoBehaviour Read with one subtype field. Field 1025 upgrades obj to
    /// PersistentStandaloneInputModule via Merge, and other fields are skipped. An input with no
    /// fields still yields a new base instance registered with the reader.
    /// </summary>
    private static UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid> Read(UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid> obj, ProtoBuf.ProtoReader reader)
    {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0)
        {
            if (field == 1025)
            {
                // obj is reused when it already is a standalone input module; a null obj reaches
                // the nested Read as null.
                if (obj != null && !((object)obj is UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>))
                {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> target = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> standaloneInputModule = (UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(standaloneInputModule, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else
            {
                if (obj == null)
                {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid> created = new UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)created, reader);
                    obj = created;
                }
                reader.SkipField();
            }
        }
        // Example: for an empty block, ReadFieldHeader returns 0 immediately and a new
        // PersistentPointerInputModule is returned.
        if (obj == null)
        {
            UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid> created = new UnityEngine.EventSystems.Battlehub.SL2.PersistentPointerInputModule<System.Guid>();
            ProtoBuf.ProtoReader.NoteObject((object)created, reader);
            obj = created;
        }
        return obj;
    }
    /// <summary>
    /// Wraps a PersistentShadow in field 1025. PersistentBaseMeshEffect writes no fields of its own
    /// here, so an object of exactly that type produces an empty message.
    /// </summary>
    private static void Write(UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid> obj, ProtoBuf.ProtoWriter writer)
    {
        UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid> shadow = (object)obj as UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid>;
        if ((object)obj is UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid>)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader((int)1025, ProtoBuf.WireType.String, writer);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
            Write(shadow, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        else
        {
            if (((object)obj).GetType() != (object)typeof(UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid>))
            {
                ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid>), ((object)obj).GetType());
            }
        }
    }
    /// <summary>
    /// Reads the matching format. Field 1025 turns obj into a PersistentShadow, merging anything
    /// read so far, and the data is then read by the PersistentShadow overload. Every other field
    /// is skipped.
    /// </summary>
    private static UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid> Read(UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid> obj, ProtoBuf.ProtoReader reader)
    {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0)
        {
            if (field == 1025)
            {
                if (obj != null && !((object)obj is UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid>))
                {
                    UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid> target = new UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)target, reader);
                    obj = (UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid>)(object)ProtoBuf.ProtoReader.Merge(reader, (object)obj, (object)target);
                }
                UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid> shadow = (UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid>)(object)obj;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
                obj = Read(shadow, reader);
                ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            else
            {
                if (obj == null)
                {
                    UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid> created = new UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject((object)created, reader);
                    obj = created;
                }
                reader.SkipField();
            }
        }
        if (obj == null)
        {
            UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid> created = new UnityEngine.UI.Battlehub.SL2.PersistentBaseMeshEffect<System.Guid>();
            ProtoBuf.ProtoReader.NoteObject((object)created, reader);
            obj = created;
        }
        return obj;
    }
    /// <summary>
    /// Unlike the overloads above, this one also writes its own fields after the subtype step. An
    /// Outline's own data goes inside field 1025, then the shadow fields 262 to 264 follow at this
    /// level, so one object spans two nesting levels. Example: an Outline with every field set
    /// yields 1025{outline data}, 262{color}, 263{distance}, 264 true, in that order.
    /// </summary>
    private static void Write(UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid> obj, ProtoBuf.ProtoWriter writer)
    {
        UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid> outline = (object)obj as UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid>;
        if ((object)obj is UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid>)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader((int)1025, ProtoBuf.WireType.String, writer);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
            Write(outline, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        else
        {
            // The exact-type check sits inside the else branch. An object that is exactly
            // PersistentShadow passes with no subtype block and still has its fields written
            // below.
            if (((object)obj).GetType() != (object)typeof(UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid>))
            {
                ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.UI.Battlehub.SL2.PersistentShadow<System.Guid>), ((object)obj).GetType());
            }
        }
        // A null effectColor is left out entirely, so no field 262 appears in the output.
        UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> effectColor = obj.effectColor;
        if ((object)effectColor != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader((int)262, ProtoBuf.WireType.String, writer);
            // Here the instance itself is passed to StartSubItem, unlike the null passed for
            // subtype blocks. The PersistentColor overload then fills the length-prefixed block.
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem((object)effectColor, writer);
            Write(effectColor, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        // effectDistance follows the same null-skip rule as effectColor, under field 263.
        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> effectDistance = obj.effectDistance;
        if ((object)effectDistance != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader((int)263, ProtoBuf.WireType.String, writer);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem((object)effectDistance, writer);
            Write(effectDistance, writer);
            ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        // Only true is written. A false value produces no field 264, so the output does not tell
        // false apart from an absent value.
        bool useGraphicAlpha = obj.useGraphicAlpha;
        if (useGraphicAlpha)
        {
            // Variant is the varint wire type protobuf uses for booleans; the value written here
            // is always true.
            ProtoBuf.ProtoWriter.WriteFieldHeader((int)264, ProtoBuf.WireType.Variant, writer);
            ProtoBuf.ProtoWriter.WriteBoolean(useGraphicAlpha, writer);
        }
    }
}
