/*
 * Reads and writes the Guid-keyed persistent renderer family with protobuf-net, as part of the
 * RTSLTypeModel partial class. The base renderer Read walks field headers and assigns the shared
 * fields 261–277 and 281. Fields 1025–1029 act as subtype markers: the object is upgraded to the
 * matching derived type and that type's Read runs inside a sub-item. The mesh and skinned mesh
 * renderer Write/Read pairs number their own fields from 256, so those numbers overlap the base
 * range only inside the nested sub-item. Objects are created lazily and registered with
 * NoteObject, and the writers leave out most default values, which the readers then leave at their
 * defaults.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;


using UnityEngine.Battlehub.SL2;
using Battlehub.RTEditor;
using Battlehub.RTCommon;
using Battlehub.RTSL;
using UnityObject = UnityEngine.Object;
using Object = UnityEngine.Object;

public sealed partial class RTSLTypeModel : TypeModel
{
    /// <summary>
    /// Deserializes a base renderer into the given object, or into a new one when it is null. The
    /// returned reference can differ from the argument, because a subtype marker swaps in a derived
    /// object; callers must keep the return value, not the argument.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid> Read(UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid> _instance, ProtoBuf.ProtoReader source)
    {
        int num;
        // ReadFieldHeader returns zero or less at the end of the current message or sub-item,
        // which ends the loop.
        while ((num = source.ReadFieldHeader()) > 0)
        {
            if (num == 261)
            {
                // Each branch creates the object only when the first field arrives and registers
                // it through NoteObject before reading the value. Every later field then writes
                // into that same object.
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.enabled = source.ReadBoolean();
                continue;
            }
            if (num == 262)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                // The raw Int32 is cast straight to the enum, so whatever number is stored is kept
                // as it is. The same holds for the other enum fields below.
                _instance.shadowCastingMode = (UnityEngine.Rendering.ShadowCastingMode)source.ReadInt32();
                continue;
            }
            if (num == 263)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.receiveShadows = source.ReadBoolean();
                continue;
            }
            if (num == 264)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.motionVectorGenerationMode = (UnityEngine.MotionVectorGenerationMode)source.ReadInt32();
                continue;
            }
            if (num == 265)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.lightProbeUsage = (UnityEngine.Rendering.LightProbeUsage)source.ReadInt32();
                continue;
            }
            if (num == 266)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.reflectionProbeUsage = (UnityEngine.Rendering.ReflectionProbeUsage)source.ReadInt32();
                continue;
            }
            if (num == 267)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                // The layer mask is read as an unsigned 32-bit value, so masks with the top bit
                // set keep their value.
                _instance.renderingLayerMask = source.ReadUInt32();
                continue;
            }
            if (num == 268)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                string sortingLayerName = source.ReadString();
                // A null string leaves any existing sorting layer name in place instead of
                // overwriting it.
                if (sortingLayerName != null) { _instance.sortingLayerName = sortingLayerName; }
                continue;
            }
            if (num == 269)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.sortingLayerID = source.ReadInt32();
                continue;
            }
            if (num == 270)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.sortingOrder = source.ReadInt32();
                continue;
            }
            if (num == 271)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.allowOcclusionWhenDynamic = source.ReadBoolean();
                continue;
            }
            if (num == 272)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                // The Guid is read with BclHelpers.ReadGuid and stored directly, with no lookup at
                // this point.
                _instance.lightProbeProxyVolumeOverride = global::ProtoBuf.BclHelpers.ReadGuid(source);
                continue;
            }
            if (num == 273)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.probeAnchor = global::ProtoBuf.BclHelpers.ReadGuid(source);
                continue;
            }
            if (num == 274)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.lightmapIndex = source.ReadInt32();
                continue;
            }
            if (num == 275)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                _instance.realtimeLightmapIndex = source.ReadInt32();
                continue;
            }
            if (num == 276)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                UnityEngine.Battlehub.SL2.PersistentVector4<System.Guid> lightmapScaleOffset;
                // The nested vector is framed as a sub-item, so StartSubItem and EndSubItem must
                // stay paired around the inner Read or the reader loses its position. Passing the
                // current value lets the incoming fields merge into an existing vector.
                ProtoBuf.SubItemToken lightmapScaleOffset_token = ProtoBuf.ProtoReader.StartSubItem(source);
                lightmapScaleOffset = Read(_instance.lightmapScaleOffset, source);
                ProtoBuf.ProtoReader.EndSubItem(lightmapScaleOffset_token, source);
                UnityEngine.Battlehub.SL2.PersistentVector4<System.Guid> bindValue = lightmapScaleOffset;
                // A null result does not clear the vector that is already there.
                if (bindValue != null) { _instance.lightmapScaleOffset = bindValue; }
                continue;
            }
            if (num == 277)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                UnityEngine.Battlehub.SL2.PersistentVector4<System.Guid> realtimeLightmapScaleOffset;
                ProtoBuf.SubItemToken realtimeLightmapScaleOffset_token = ProtoBuf.ProtoReader.StartSubItem(source);
                realtimeLightmapScaleOffset = Read(_instance.realtimeLightmapScaleOffset, source);
                ProtoBuf.ProtoReader.EndSubItem(realtimeLightmapScaleOffset_token, source);
                UnityEngine.Battlehub.SL2.PersistentVector4<System.Guid> bindValue_r = realtimeLightmapScaleOffset;
                if (bindValue_r != null) { _instance.realtimeLightmapScaleOffset = bindValue_r; }
                continue;
            }
            if (num == 281)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
                // Field 281 is repeated, not packed. Each Guid comes under its own header, and the
                // new items are appended after any materials the object already holds.
                System.Guid[] oldArray = _instance.sharedMaterials;
                System.Guid[] bindValue_p = oldArray;
                List<System.Guid> list = new List<System.Guid>();
                // The field number is captured before the loop because TryReadFieldHeader consumes
                // the next header only when it carries this same number. The first header that
                // does not match is left for the outer loop.
                int field = source.FieldNumber;
                do
                {
                    list.Add(global::ProtoBuf.BclHelpers.ReadGuid(source));
                } while (source.TryReadFieldHeader(field));
                System.Guid[] newArray = list.ToArray();
                // Example: with no existing array, three read Guids become the new array. With two
                // existing Guids and three read, a five-element array holds the old two followed
                // by the new three.
                if (oldArray == null || oldArray.Length == 0) { bindValue_p = newArray; }
                else
                {
                    System.Guid[] tmp_p = new System.Guid[oldArray.Length + newArray.Length];
                    Array.Copy(oldArray, tmp_p, oldArray.Length);
                    Array.Copy(newArray, 0, tmp_p, oldArray.Length, newArray.Length);
                    bindValue_p = tmp_p;
                }
                if (bindValue_p != null) { _instance.sharedMaterials = bindValue_p; }
                continue;
            }
            // Field 1025 marks mesh-renderer data. If the object was already built as some other
            // renderer type, a new mesh renderer is registered and Merge copies the fields read so
            // far into it. Later base fields then go to the derived object.
            if (num == 1025)
            {
                // When _instance is still null, this block is skipped. The cast below then yields
                // null, and the subtype Read creates the derived object itself.
                if (_instance != null && !(_instance is UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid>))
                {
                    UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid> _subtype = new UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject(_subtype, source);
                    _instance = (UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>)ProtoBuf.ProtoReader.Merge(source, _instance, _subtype);
                }
                UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid> _instance_s;
                ProtoBuf.SubItemToken _token = ProtoBuf.ProtoReader.StartSubItem(source);
                // The subtype's own fields live inside a sub-item, so numbers such as 256 there
                // belong to the mesh renderer, not to the base.
                _instance_s = Read((UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid>)_instance, source);
                ProtoBuf.ProtoReader.EndSubItem(_token, source);
                // Reassigning keeps the upgraded object as the one that later base fields and the
                // final return use.
                _instance = _instance_s;
                continue;
            }
            // Same upgrade-and-read sequence as field 1025, here for skinned mesh renderer data.
            if (num == 1026)
            {
                if (_instance != null && !(_instance is UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>))
                {
                    UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid> _subtype_r = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject(_subtype_r, source);
                    _instance = (UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>)ProtoBuf.ProtoReader.Merge(source, _instance, _subtype_r);
                }
                UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid> _instance_s_r;
                ProtoBuf.SubItemToken _token_r = ProtoBuf.ProtoReader.StartSubItem(source);
                _instance_s_r = Read((UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>)_instance, source);
                ProtoBuf.ProtoReader.EndSubItem(_token_r, source);
                _instance = _instance_s_r;
                continue;
            }
            // Same sequence for field 1027, with the particle system renderer type.
            if (num == 1027)
            {
                if (_instance != null && !(_instance is UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<System.Guid>))
                {
                    UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<System.Guid> _subtype_r_s = new UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject(_subtype_r_s, source);
                    _instance = (UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>)ProtoBuf.ProtoReader.Merge(source, _instance, _subtype_r_s);
                }
                UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<System.Guid> _instance_s_r_s;
                ProtoBuf.SubItemToken _token_r_s = ProtoBuf.ProtoReader.StartSubItem(source);
                _instance_s_r_s = Read((UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<System.Guid>)_instance, source);
                ProtoBuf.ProtoReader.EndSubItem(_token_r_s, source);
                _instance = _instance_s_r_s;
                continue;
            }
            // Same sequence for field 1028, with the sprite renderer type.
            if (num == 1028)
            {
                if (_instance != null && !(_instance is UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<System.Guid>))
                {
                    UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<System.Guid> _subtype_r_s1 = new UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject(_subtype_r_s1, source);
                    _instance = (UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>)ProtoBuf.ProtoReader.Merge(source, _instance, _subtype_r_s1);
                }
                UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<System.Guid> _instance_s_r_s1;
                ProtoBuf.SubItemToken _token_r_s1 = ProtoBuf.ProtoReader.StartSubItem(source);
                _instance_s_r_s1 = Read((UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<System.Guid>)_instance, source);
                ProtoBuf.ProtoReader.EndSubItem(_token_r_s1, source);
                _instance = _instance_s_r_s1;
                continue;
            }
            // Same sequence for field 1029, with the line renderer type.
            if (num == 1029)
            {
                if (_instance != null && !(_instance is UnityEngine.Battlehub.SL2.PersistentLineRenderer<System.Guid>))
                {
                    UnityEngine.Battlehub.SL2.PersistentLineRenderer<System.Guid> _subtype_r_s1_l = new UnityEngine.Battlehub.SL2.PersistentLineRenderer<System.Guid>();
                    ProtoBuf.ProtoReader.NoteObject(_subtype_r_s1_l, source);
                    _instance = (UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>)ProtoBuf.ProtoReader.Merge(source, _instance, _subtype_r_s1_l);
                }
                UnityEngine.Battlehub.SL2.PersistentLineRenderer<System.Guid> _instance_s_r_s1_l;
                ProtoBuf.SubItemToken _token_r_s1_l = ProtoBuf.ProtoReader.StartSubItem(source);
                _instance_s_r_s1_l = Read((UnityEngine.Battlehub.SL2.PersistentLineRenderer<System.Guid>)_instance, source);
                ProtoBuf.ProtoReader.EndSubItem(_token_r_s1_l, source);
                _instance = _instance_s_r_s1_l;
                continue;
            }
            // For an unrecognised field the object is still created, then the field is skipped.
            // Unknown data does not stop parsing.
            if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
            source.SkipField();
        }
        // An empty message still produces a fresh default object, so this method does not return
        // null.
        if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentRenderer<System.Guid>()), source); }
        return _instance;
    }

    /// <summary>
    /// Writes only field 256, the mesh renderer's own Guid. The exact-type check throws through
    /// ThrowUnexpectedSubtype for any more-derived runtime type.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid> _instance, ProtoBuf.ProtoWriter gen_dest)
    {
        if (_instance.GetType() != typeof(UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid>))
        {
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid>), _instance.GetType());
        }
        System.Guid field_g = (System.Guid)_instance.additionalVertexStreams;
        // An empty Guid is omitted. The reader then leaves the field at its default, so the round
        // trip is the same.
        if (field_g != System.Guid.Empty)
        {
            // Guids written by BclHelpers are length-delimited, which is why the header uses
            // WireType.String.
            ProtoBuf.ProtoWriter.WriteFieldHeader(256, ProtoBuf.WireType.String, gen_dest);
            global::ProtoBuf.BclHelpers.WriteGuid(field_g, gen_dest);
        }
    }
    /// <summary>
    /// Reads the mesh renderer's own fields from inside the sub-item opened by the base Read. Field
    /// 256 is the only field assigned; any other field is skipped.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid> Read(UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid> _instance, ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            if (num == 256)
            {
                // A null argument here happens when the base Read saw the marker before any base
                // field, and this creates the derived object.
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid>()), source); }
                _instance.additionalVertexStreams = global::ProtoBuf.BclHelpers.ReadGuid(source);
                continue;
            }
            if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid>()), source); }
            source.SkipField();
        }
        // An empty sub-item still yields a registered default instance.
        if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentMeshRenderer<System.Guid>()), source); }
        return _instance;
    }

    /// <summary>
    /// Writes the skinned mesh renderer's own fields 256–262. The exact-type check rejects derived
    /// runtime types the same way as the mesh renderer writer.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid> _instance, ProtoBuf.ProtoWriter gen_dest)
    {
        if (_instance.GetType() != typeof(UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>))
        {
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>), _instance.GetType());
        }
        UnityEngine.SkinQuality field = (UnityEngine.SkinQuality)_instance.quality;
        // Quality zero is left out, matching the reader's default. The same default-skipping
        // applies to the false booleans and empty Guids below.
        if (field != (UnityEngine.SkinQuality)0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(256, ProtoBuf.WireType.Variant, gen_dest);
            ProtoBuf.ProtoWriter.WriteInt32((int)field, gen_dest);
        }
        bool field_b = (bool)_instance.updateWhenOffscreen;
        if (field_b)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(257, ProtoBuf.WireType.Variant, gen_dest);
            ProtoBuf.ProtoWriter.WriteBoolean(field_b, gen_dest);
        }
        System.Guid field_g = (System.Guid)_instance.rootBone;
        if (field_g != System.Guid.Empty)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(258, ProtoBuf.WireType.String, gen_dest);
            global::ProtoBuf.BclHelpers.WriteGuid(field_g, gen_dest);
        }
        // Every bone is written under its own header 259, including empty Guids, so the count and
        // order of bones survive the round trip. A null array writes nothing. The reader's
        // TryReadFieldHeader loop collects these consecutive entries.
        System.Guid[] oldval_p = _instance.bones;
        System.Collections.Generic.IEnumerable<System.Guid> ie_p = oldval_p;
        if (ie_p != null)
        {
            foreach (System.Guid item_p in ie_p)
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(259, ProtoBuf.WireType.String, gen_dest);
                global::ProtoBuf.BclHelpers.WriteGuid(item_p, gen_dest);
            }
        }
        System.Guid field_g_s = (System.Guid)_instance.sharedMesh;
        if (field_g_s != System.Guid.Empty)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(260, ProtoBuf.WireType.String, gen_dest);
            global::ProtoBuf.BclHelpers.WriteGuid(field_g_s, gen_dest);
        }
        bool field_b_s = (bool)_instance.skinnedMotionVectors;
        if (field_b_s)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(261, ProtoBuf.WireType.Variant, gen_dest);
            ProtoBuf.ProtoWriter.WriteBoolean(field_b_s, gen_dest);
        }
        // The bounds are written as a nested sub-item. They are left out when null, so the reader
        // keeps whatever bounds the object already has.
        UnityEngine.Battlehub.SL2.PersistentBounds<System.Guid> field_s = (UnityEngine.Battlehub.SL2.PersistentBounds<System.Guid>)_instance.localBounds;
        if (field_s != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(262, ProtoBuf.WireType.String, gen_dest);
            // StartSubItem receives the object being nested, and EndSubItem must close it after
            // the inner Write so the length prefix is filled in.
            ProtoBuf.SubItemToken token_s = ProtoBuf.ProtoWriter.StartSubItem(field_s, gen_dest);
            Write(field_s, gen_dest);
            ProtoBuf.ProtoWriter.EndSubItem(token_s, gen_dest);
        }
    }
    /// <summary>
    /// Reads the skinned mesh renderer's own fields from the sub-item opened by the base Read.
    /// Unknown fields are skipped.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid> Read(UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid> _instance, ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            if (num == 256)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>()), source); }
                _instance.quality = (UnityEngine.SkinQuality)source.ReadInt32();
                continue;
            }
            if (num == 257)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>()), source); }
                _instance.updateWhenOffscreen = source.ReadBoolean();
                continue;
            }
            if (num == 258)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>()), source); }
                _instance.rootBone = global::ProtoBuf.BclHelpers.ReadGuid(source);
                continue;
            }
            if (num == 259)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>()), source); }
                // As with shared materials, bones read here are appended to any existing array
                // instead of replacing it.
                System.Guid[] oldArray = _instance.bones;
                System.Guid[] bindValue_p = oldArray;
                List<System.Guid> list = new List<System.Guid>();
                // The field number is captured before the loop for the same reason as in the base
                // reader: the loop continues only while headers repeat 259.
                int field = source.FieldNumber;
                do
                {
                    list.Add(global::ProtoBuf.BclHelpers.ReadGuid(source));
                } while (source.TryReadFieldHeader(field));
                System.Guid[] newArray = list.ToArray();
                if (oldArray == null || oldArray.Length == 0) { bindValue_p = newArray; }
                else
                {
                    System.Guid[] tmp_p = new System.Guid[oldArray.Length + newArray.Length];
                    Array.Copy(oldArray, tmp_p, oldArray.Length);
                    Array.Copy(newArray, 0, tmp_p, oldArray.Length, newArray.Length);
                    bindValue_p = tmp_p;
                }
                if (bindValue_p != null) { _instance.bones = bindValue_p; }
                continue;
            }
            if (num == 260)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>()), source); }
                _instance.sharedMesh = global::ProtoBuf.BclHelpers.ReadGuid(source);
                continue;
            }
            if (num == 261)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>()), source); }
                _instance.skinnedMotionVectors = source.ReadBoolean();
                continue;
            }
            if (num == 262)
            {
                if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>()), source); }
                UnityEngine.Battlehub.SL2.PersistentBounds<System.Guid> localBounds;
                ProtoBuf.SubItemToken localBounds_token = ProtoBuf.ProtoReader.StartSubItem(source);
                // Passing the current bounds lets the nested fields merge into an existing object.
                // The EndSubItem call that follows must match this StartSubItem.
                localBounds = Read(_instance.localBounds, source);
                ProtoBuf.ProtoReader.EndSubItem(localBounds_token, source);
                UnityEngine.Battlehub.SL2.PersistentBounds<System.Guid> bindValue_s = localBounds;
                // A null result leaves the existing bounds untouched.
                if (bindValue_s != null) { _instance.localBounds = bindValue_s; }
                continue;
            }
            if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>()), source); }
            source.SkipField();
        }
        // Returns a registered default instance even when the sub-item carried no fields.
        if (_instance == null) { ProtoBuf.ProtoReader.NoteObject((_instance = new UnityEngine.Battlehub.SL2.PersistentSkinnedMeshRenderer<System.Guid>()), source); }
        return _instance;
    }
}
