/*
 * Reads and writes the protobuf wire form of PersistentRenderer<long> and two of its subtypes, as
 * methods of the RTSLTypeModel type model. Each Read overload loops over field headers and creates
 * its target on first need. It fills members by field number and skips unknown numbers, so the
 * same method either builds a fresh object or merges into one passed in. The base renderer reader
 * treats field numbers 1025 to 1029 as nested sub-messages holding subtype data. For these it
 * switches the object to that subtype and hands off to the subtype's Read. The Write overloads
 * emit only non-default scalars and throw when given an instance whose runtime type is not exactly
 * the declared one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine.Battlehub.SL2;
using ProtoBuf;

public sealed partial class RTSLTypeModel : global::ProtoBuf.Meta.TypeModel {
    /// <summary>
    /// Returns obj updated in place, or a new instance when obj is null. A subtype case can instead
    /// return a different, subtype instance that replaces obj, so callers must use the return
    /// value.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentRenderer<long> Read(global::UnityEngine.Battlehub.SL2.PersistentRenderer<long> obj, global::ProtoBuf.ProtoReader reader)
    {
        // ReadFieldHeader returns 0 at the end of the current message or sub-item, which ends the
        // loop. Fields may arrive in any order, and a repeated scalar field simply overwrites the
        // earlier value.
        while(reader.ReadFieldHeader() > 0)
        {
            switch(reader.FieldNumber) {
                case 261: // 'enabled'
                    // Every case creates obj lazily the same way, so a caller passing null gets an
                    // instance only once a field is seen. The new instance is registered with the
                    // reader through NoteObject before any of its members are set.
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.enabled = reader.ReadBoolean();
                    break;
                case 262: // 'shadowCastingMode'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    // Enum fields travel as Int32 and are cast without a range check, so an
                    // integer with no named member, say 7, is stored as is.
                    obj.shadowCastingMode = (global::UnityEngine.Rendering.ShadowCastingMode)reader.ReadInt32();
                    break;
                case 263: // 'receiveShadows'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.receiveShadows = reader.ReadBoolean();
                    break;
                case 264: // 'motionVectorGenerationMode'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.motionVectorGenerationMode = (global::UnityEngine.MotionVectorGenerationMode)reader.ReadInt32();
                    break;
                case 265: // 'lightProbeUsage'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.lightProbeUsage = (global::UnityEngine.Rendering.LightProbeUsage)reader.ReadInt32();
                    break;
                case 266: // 'reflectionProbeUsage'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.reflectionProbeUsage = (global::UnityEngine.Rendering.ReflectionProbeUsage)reader.ReadInt32();
                    break;
                case 267: // 'renderingLayerMask'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    // Read as unsigned, so a mask with bit 31 set comes back as 2147483648 rather
                    // than a negative number.
                    obj.renderingLayerMask = reader.ReadUInt32();
                    break;
                // A null from ReadString leaves the previous sortingLayerName untouched instead of
                // clearing it.
                case 268: // 'sortingLayerName'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    {var __t = reader.ReadString(); if (__t != null) obj.sortingLayerName = __t;}
                    break;
                case 269: // 'sortingLayerID'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.sortingLayerID = reader.ReadInt32();
                    break;
                case 270: // 'sortingOrder'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.sortingOrder = reader.ReadInt32();
                    break;
                case 271: // 'allowOcclusionWhenDynamic'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.allowOcclusionWhenDynamic = reader.ReadBoolean();
                    break;
                case 272: // 'lightProbeProxyVolumeOverride'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    // Read as a plain Int64 varint into the long field; no lookup or resolution of
                    // the value happens here.
                    obj.lightProbeProxyVolumeOverride = reader.ReadInt64();
                    break;
                case 273: // 'probeAnchor'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.probeAnchor = reader.ReadInt64();
                    break;
                case 274: // 'lightmapIndex'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.lightmapIndex = reader.ReadInt32();
                    break;
                case 275: // 'realtimeLightmapIndex'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    obj.realtimeLightmapIndex = reader.ReadInt32();
                    break;
                // The Vector4 is a length-delimited sub-item. StartSubItem limits the reader to
                // its bytes, and the PersistentVector4<long> Read overload merges into the
                // existing lightmapScaleOffset or creates one when it is null. EndSubItem must
                // follow so the outer loop resumes after the sub-message. A null result never
                // overwrites the field.
                case 276: // 'lightmapScaleOffset'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    {var __t = obj.lightmapScaleOffset; var token = global::ProtoBuf.ProtoReader.StartSubItem(reader); global::UnityEngine.Battlehub.SL2.PersistentVector4<long> value = Read(__t, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); {var __assign = value; if (__assign != null) obj.lightmapScaleOffset = __assign; } }
                    break;
                // Same sub-item pattern as lightmapScaleOffset, merging into the existing
                // realtimeLightmapScaleOffset.
                case 277: // 'realtimeLightmapScaleOffset'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    {var __t = obj.realtimeLightmapScaleOffset; var token = global::ProtoBuf.ProtoReader.StartSubItem(reader); global::UnityEngine.Battlehub.SL2.PersistentVector4<long> value = Read(__t, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); {var __assign = value; if (__assign != null) obj.realtimeLightmapScaleOffset = __assign; } }
                    break;
                // Values are appended to whatever array obj already holds. A field that appears
                // more than once in the stream therefore accumulates rather than replaces.
                case 281: // 'sharedMaterials'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    {var __old = obj.sharedMaterials; long[] _arr;
                    List<long> value2 = new List<long>();
                    // WireType.String here means the packed form: one length-delimited block of
                    // varints, read until HasSubValue reports no more bytes in it.
                    if (reader.WireType == WireType.String) {
                        var token2 = ProtoReader.StartSubItem(reader);
                        while (ProtoReader.HasSubValue(WireType.Variant, reader)) {
                            value2.Add(reader.ReadInt64());
                        }
                        ProtoReader.EndSubItem(token2, reader);
                    } else {
                        // Unpacked form. The current header already precedes one value, and
                        // TryReadFieldHeader keeps consuming directly following headers with the
                        // same field number. It stops at the first different field, which the
                        // outer loop then reads.
                        int field = reader.FieldNumber;
                        do {
                            value2.Add(reader.ReadInt64());
                        } while (reader.TryReadFieldHeader(field));
                    }
                    // Example: an existing array {4, 9} plus new values {1, 2} gives oldLength2 =
                    // 2, a new array of length 4, and the result {4, 9, 1, 2}. An empty packed
                    // block still allocates a fresh array holding the old contents.
                    var oldLength2 = __old==null ? 0 : __old.Length;
                    _arr = new long[oldLength2 + value2.Count];
                    if (oldLength2 != 0) __old.CopyTo(_arr, 0);
                    value2.CopyTo(_arr, oldLength2);
                    {var __assign = _arr; if (__assign != null) obj.sharedMaterials = __assign; } }
                    break;
                // Field 1025 carries the PersistentMeshRenderer<long> part as a sub-message. If
                // obj exists but is not this subtype, a new subtype instance is created, and
                // ProtoReader.Merge carries the fields read so far into it, so base fields that
                // came earlier are kept. When obj is null, the cast passes null and the subtype
                // Read creates the instance. Either way obj becomes the returned subtype object,
                // and later base fields are set on it.
                case 1025: // Battlehub.SL2.PersistentMeshRenderer<long>
                    if(obj != null && !(obj is global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>)) { var __n = new global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>(); global::ProtoBuf.ProtoReader.NoteObject(__n, reader); obj = (global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>)ProtoReader.Merge(reader, obj, __n); }
                    {var __t = (global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>)obj; var token = global::ProtoBuf.ProtoReader.StartSubItem(reader); global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long> value = Read(__t, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); {var __assign = value; if (__assign != null) obj = __assign; } }
                    break;
                // Same switch-and-merge pattern for PersistentSkinnedMeshRenderer<long>, whose
                // Read overload below handles the sub-message fields.
                case 1026: // Battlehub.SL2.PersistentSkinnedMeshRenderer<long>
                    if(obj != null && !(obj is global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>)) { var __n = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(); global::ProtoBuf.ProtoReader.NoteObject(__n, reader); obj = (global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>)ProtoReader.Merge(reader, obj, __n); }
                    {var __t = (global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>)obj; var token = global::ProtoBuf.ProtoReader.StartSubItem(reader); global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long> value = Read(__t, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); {var __assign = value; if (__assign != null) obj = __assign; } }
                    break;
                // Same pattern for PersistentParticleSystemRenderer<long>; an obj that is already
                // another subtype is also merged into a new instance of this one.
                case 1027: // Battlehub.SL2.PersistentParticleSystemRenderer<long>
                    if(obj != null && !(obj is global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long>)) { var __n = new global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long>(); global::ProtoBuf.ProtoReader.NoteObject(__n, reader); obj = (global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>)ProtoReader.Merge(reader, obj, __n); }
                    {var __t = (global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long>)obj; var token = global::ProtoBuf.ProtoReader.StartSubItem(reader); global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long> value = Read(__t, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); {var __assign = value; if (__assign != null) obj = __assign; } }
                    break;
                // Same pattern for PersistentSpriteRenderer<long>.
                case 1028: // Battlehub.SL2.PersistentSpriteRenderer<long>
                    if(obj != null && !(obj is global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long>)) { var __n = new global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long>(); global::ProtoBuf.ProtoReader.NoteObject(__n, reader); obj = (global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>)ProtoReader.Merge(reader, obj, __n); }
                    {var __t = (global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long>)obj; var token = global::ProtoBuf.ProtoReader.StartSubItem(reader); global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long> value = Read(__t, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); {var __assign = value; if (__assign != null) obj = __assign; } }
                    break;
                // Same pattern for PersistentLineRenderer<long>.
                case 1029: // Battlehub.SL2.PersistentLineRenderer<long>
                    if(obj != null && !(obj is global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long>)) { var __n = new global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long>(); global::ProtoBuf.ProtoReader.NoteObject(__n, reader); obj = (global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>)ProtoReader.Merge(reader, obj, __n); }
                    {var __t = (global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long>)obj; var token = global::ProtoBuf.ProtoReader.StartSubItem(reader); global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long> value = Read(__t, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); {var __assign = value; if (__assign != null) obj = __assign; } }
                    break;
                // Unknown field numbers are skipped with SkipField, which keeps the stream aligned
                // on the next header. obj is still created, so a message holding only unknown
                // fields yields an instance.
                default:
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
                    }
                    reader.SkipField();
                    break;
            }
        }
        // An empty message reaches here with obj still null. Creating it here means this method
        // never returns null.
        if(obj == null) 
        {
            global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentRenderer<long>(), reader);
        }
        return obj;
    }

    /// <summary>
    /// Writes only the subtype's own field: additionalVertexStreams goes out as Variant field 256,
    /// and only when it is nonzero. A value of 0 therefore produces an empty sub-message and reads
    /// back as the default of a new instance. A value already set on an object being merged into is
    /// left as it was.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long> obj, global::ProtoBuf.ProtoWriter writer)
    {
        // An instance of a further subclass makes ThrowUnexpectedSubtype throw rather than being
        // written as this type.
        if (obj.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>), obj.GetType());

        {var __val = obj.additionalVertexStreams; if (__val != default(long)) {ProtoBuf.ProtoWriter.WriteFieldHeader(256, ProtoBuf.WireType.Variant, writer); ProtoBuf.ProtoWriter.WriteInt64(__val, writer); }}
    }

    /// <summary>
    /// Reads the nested sub-message that field 1025 of the base reader opens, so field numbers here
    /// count within that sub-message. Returns obj after merging, or a new instance when obj is
    /// null.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long> Read(global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long> obj, global::ProtoBuf.ProtoReader reader)
    {
        while(reader.ReadFieldHeader() > 0)
        {
            switch(reader.FieldNumber) {
                // Read as a plain Int64 varint; a later duplicate of field 256 overwrites it.
                case 256: // 'additionalVertexStreams'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>(), reader);
                    }
                    obj.additionalVertexStreams = reader.ReadInt64();
                    break;
                // Unknown fields are skipped, but the instance is still created, as in the base
                // reader.
                default:
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>(), reader);
                    }
                    reader.SkipField();
                    break;
            }
        }
        // An empty sub-message still yields a new instance, so the base reader always gets a
        // non-null object back.
        if(obj == null) 
        {
            global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentMeshRenderer<long>(), reader);
        }
        return obj;
    }

    /// <summary>
    /// Scalars are written only when they differ from their default, so false, 0 and the enum's
    /// zero value are omitted. bones is written unpacked, one field-259 header per element
    /// including zero elements, and a null or empty array writes nothing. localBounds, when not
    /// null, is written as a length-delimited sub-message through the PersistentBounds&lt;long&gt;
    /// Write overload, bracketed by StartSubItem and EndSubItem.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long> obj, global::ProtoBuf.ProtoWriter writer)
    {
        // The exact-type check makes an instance of a further subclass throw instead of being
        // written.
        if (obj.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>), obj.GetType());

        {var __val = obj.quality; if (__val != default(global::UnityEngine.SkinQuality)) {ProtoBuf.ProtoWriter.WriteFieldHeader(256, ProtoBuf.WireType.Variant, writer); ProtoBuf.ProtoWriter.WriteInt32((int)__val, writer); }}
        {var __val = obj.updateWhenOffscreen; if (__val != default(bool)) {ProtoBuf.ProtoWriter.WriteFieldHeader(257, ProtoBuf.WireType.Variant, writer); ProtoBuf.ProtoWriter.WriteBoolean(__val, writer); }}
        {var __val = obj.rootBone; if (__val != default(long)) {ProtoBuf.ProtoWriter.WriteFieldHeader(258, ProtoBuf.WireType.Variant, writer); ProtoBuf.ProtoWriter.WriteInt64(__val, writer); }}
        {var __arr = obj.bones; if (__arr != null) { for (int __i = 0; __i < __arr.Length; ++__i) { var __val = __arr[__i]; ProtoBuf.ProtoWriter.WriteFieldHeader(259, ProtoBuf.WireType.Variant, writer); ProtoBuf.ProtoWriter.WriteInt64(__val, writer); } } }
        {var __val = obj.sharedMesh; if (__val != default(long)) {ProtoBuf.ProtoWriter.WriteFieldHeader(260, ProtoBuf.WireType.Variant, writer); ProtoBuf.ProtoWriter.WriteInt64(__val, writer); }}
        {var __val = obj.skinnedMotionVectors; if (__val != default(bool)) {ProtoBuf.ProtoWriter.WriteFieldHeader(261, ProtoBuf.WireType.Variant, writer); ProtoBuf.ProtoWriter.WriteBoolean(__val, writer); }}
        {var __val = obj.localBounds; if (__val != null) {ProtoBuf.ProtoWriter.WriteFieldHeader(262, ProtoBuf.WireType.String, writer); var token = ProtoBuf.ProtoWriter.StartSubItem(__val, writer); Write(__val, writer); ProtoBuf.ProtoWriter.EndSubItem(token, writer); }}
    }

    /// <summary>
    /// Mirrors the writer above: each field number from 256 to 262 sets one member, creating the
    /// instance on first use, and unknown numbers are skipped.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long> Read(global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long> obj, global::ProtoBuf.ProtoReader reader)
    {
        while(reader.ReadFieldHeader() > 0)
        {
            switch(reader.FieldNumber) {
                case 256: // 'quality'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(), reader);
                    }
                    // Cast from Int32 without a range check, like the enum fields of the base
                    // renderer.
                    obj.quality = (global::UnityEngine.SkinQuality)reader.ReadInt32();
                    break;
                case 257: // 'updateWhenOffscreen'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(), reader);
                    }
                    obj.updateWhenOffscreen = reader.ReadBoolean();
                    break;
                case 258: // 'rootBone'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(), reader);
                    }
                    obj.rootBone = reader.ReadInt64();
                    break;
                // Accepts both the unpacked form the writer produces and the packed form. It
                // appends to any existing bones array exactly as sharedMaterials does in the base
                // reader.
                case 259: // 'bones'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(), reader);
                    }
                    {var __old = obj.bones; long[] _arr;
                    List<long> value2 = new List<long>();
                    if (reader.WireType == WireType.String) {
                        var token2 = ProtoReader.StartSubItem(reader);
                        while (ProtoReader.HasSubValue(WireType.Variant, reader)) {
                            value2.Add(reader.ReadInt64());
                        }
                        ProtoReader.EndSubItem(token2, reader);
                    } else {
                        int field = reader.FieldNumber;
                        do {
                            value2.Add(reader.ReadInt64());
                        } while (reader.TryReadFieldHeader(field));
                    }
                    // Example: with no existing array and three unpacked entries, oldLength2 is 0,
                    // nothing is copied from __old, and bones becomes a new array of length 3.
                    var oldLength2 = __old==null ? 0 : __old.Length;
                    _arr = new long[oldLength2 + value2.Count];
                    if (oldLength2 != 0) __old.CopyTo(_arr, 0);
                    value2.CopyTo(_arr, oldLength2);
                    {var __assign = _arr; if (__assign != null) obj.bones = __assign; } }
                    break;
                case 260: // 'sharedMesh'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(), reader);
                    }
                    obj.sharedMesh = reader.ReadInt64();
                    break;
                case 261: // 'skinnedMotionVectors'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(), reader);
                    }
                    obj.skinnedMotionVectors = reader.ReadBoolean();
                    break;
                // Merges the nested bounds into the existing localBounds, or creates one when it
                // is null, through the PersistentBounds<long> Read overload. The field keeps its
                // old value if that read yields null.
                case 262: // 'localBounds'
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(), reader);
                    }
                    {var __t = obj.localBounds; var token = global::ProtoBuf.ProtoReader.StartSubItem(reader); global::UnityEngine.Battlehub.SL2.PersistentBounds<long> value = Read(__t, reader); global::ProtoBuf.ProtoReader.EndSubItem(token, reader); {var __assign = value; if (__assign != null) obj.localBounds = __assign; } }
                    break;
                // Unknown fields are skipped after the instance is ensured, as in the other
                // readers.
                default:
                    if(obj == null) 
                    {
                        global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(), reader);
                    }
                    reader.SkipField();
                    break;
            }
        }
        // A sub-message with no fields still produces an instance, so this method never returns
        // null to the base reader.
        if(obj == null) 
        {
            global::ProtoBuf.ProtoReader.NoteObject(obj = new global::UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<long>(), reader);
        }
        return obj;
    }

}
