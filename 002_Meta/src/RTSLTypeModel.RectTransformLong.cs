/*
 * Converts several persistent Unity-side state objects, all parameterised with long, to and from
 * the protobuf wire format, with one static Write and one static Read overload per type. Each
 * Write first rejects any object whose runtime type is not exactly the declared type. It then
 * emits each field that is not null, zero or false as a field header followed by the value, and
 * nests PersistentVector2 and PersistentVector3 values as length-delimited sub-items written by
 * their own overloads. Each Read loops over field headers until the reader signals the end of the
 * message or sub-item, and skips unknown numbers. It merges into the instance it is given, or
 * creates one and registers it with the reader on the first header, so fields absent from the
 * stream keep the value the target already had. Some types here carry no fields: their Write only
 * checks the type and their Read only discards input.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;
public sealed partial class RTSLTypeModel : ProtoBuf.Meta.TypeModel {
    /// <summary>
    /// Merges the fields of one PersistentTerrainToolState&lt;long&gt; message into obj, or into a
    /// new instance when obj is null, and returns it; the result is never null. Field numbers 257,
    /// 258, 259, 261, 262, 264, 265 and 266 are mapped to properties, and every other number,
    /// including 260 and 263, falls through to the skip branch at the end of the loop.
    /// </summary>
    private static Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> Read(Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> obj, ProtoBuf.ProtoReader source) {
        int num;
        // ReadFieldHeader returns 0 when the current message or sub-item has no more bytes, which
        // is what ends this loop; a positive value is the field number of the next field.
        while ((num = source.ReadFieldHeader()) > 0) {
            float val;
            if(num == 257) {
                // The instance is created lazily on the first recognised field and handed to
                // NoteObject before any property is set, so protobuf-net's object tracking sees
                // the same object that the fields are then written into.
                if(obj == null) {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                // ReadSingle decodes a 32-bit float and overwrites Height outright; a later
                // duplicate 257 in the same message replaces the earlier value.
                val = source.ReadSingle();
                obj.Height = val;
                continue;
            }
            if(num == 258) {
                if(obj == null) {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                val = source.ReadSingle();
                obj.ZSize = val;
                continue;
            }
            if(num == 259) {
                if(obj == null) {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                val = source.ReadSingle();
                obj.XSize = val;
                continue;
            }
            if(num == 261) {
                if(obj == null) {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                val = source.ReadSingle();
                obj.ZSpacing = val;
                continue;
            }
            if(num == 262) {
                if(obj == null) {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                val = source.ReadSingle();
                obj.XSpacing = val;
                continue;
            }
            // Fields 264 and 265 are repeated floats and accept both encodings, so data written
            // either packed or unpacked reads the same way.
            float[] arrVal;
            if(num == 264) {
                if(obj == null) {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                // The current Grid is captured first so the incoming values are appended to it
                // rather than replacing it.
                arrVal = obj.Grid;
                System.Collections.Generic.List<float> list = new System.Collections.Generic.List<float>();
                // Packed form: a single length-delimited block of consecutive fixed32 floats;
                // HasSubValue stays true while bytes remain inside that block, so 12 bytes yield 3
                // values.
                if(source.WireType == ProtoBuf.WireType.String) {
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                    while (ProtoBuf.ProtoReader.HasSubValue(ProtoBuf.WireType.Fixed32, source))
                    {
                        list.Add(source.ReadSingle());
                    }
                    ProtoBuf.ProtoReader.EndSubItem(token, source);
                } else {
                    // Unpacked form: each element carries its own header and the first header is
                    // already consumed. TryReadFieldHeader consumes the next header only when it
                    // has this same field number, so a run of 264 fields is gathered here and a
                    // different number is left for the outer loop.
                    int field = source.FieldNumber;
                    do {
                        list.Add(source.ReadSingle());
                    } while (source.TryReadFieldHeader(field));
                }
                // The cast goes through System.Array only to read the length; a null Grid counts
                // as length 0.
                System.Array cldArr = (System.Array)arrVal;
                int oldLen = arrVal == null ? 0 : cldArr.Length;
                // Example: an existing Grid of 4 floats plus 3 decoded values gives newLen 7, with
                // the old values at indexes 0 to 3 and the new ones at 4 to 6.
                int newLen = oldLen + list.Count;
                float[] newArrVal = new float[newLen];
                // With no previous elements the copy is skipped and the new array holds only the
                // decoded values; an empty packed block still replaces a null Grid with a
                // zero-length array.
                if(oldLen != 0) {
                    arrVal.CopyTo(newArrVal, 0);
                }
                list.CopyTo(newArrVal, oldLen);
                arrVal = newArrVal;
                if(arrVal != null) {
                    obj.Grid = arrVal;
                }
                continue;
            }
            if(num == 265) {
                if(obj == null) {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                // Same packed or unpacked handling and append logic as Grid, applied to HeightMap
                // under field 265.
                arrVal = obj.HeightMap;
                System.Collections.Generic.List<float> list = new System.Collections.Generic.List<float>();
                if(source.WireType == ProtoBuf.WireType.String) {
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                    while (ProtoBuf.ProtoReader.HasSubValue(ProtoBuf.WireType.Fixed32, source))
                    {
                        list.Add(source.ReadSingle());
                    }
                    ProtoBuf.ProtoReader.EndSubItem(token, source);
                } else {
                    int field = source.FieldNumber;
                    do {
                        list.Add(source.ReadSingle());
                    } while (source.TryReadFieldHeader(field));
                }
                System.Array cldArr = (System.Array)arrVal;
                int oldLen = arrVal == null ? 0 : cldArr.Length;
                int newLen = oldLen + list.Count;
                float[] newArrVal = new float[newLen];
                if(oldLen != 0) {
                    arrVal.CopyTo(newArrVal, 0);
                }
                list.CopyTo(newArrVal, oldLen);
                arrVal = newArrVal;
                if(arrVal != null) {
                    obj.HeightMap = arrVal;
                }
                continue;
            }
            if(num == 266) {
                if(obj == null) {
                    Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                // CutoutTexture is kept as the raw long read from the stream; nothing here
                // resolves it to a texture object.
                long tmpId;
                tmpId = source.ReadInt64();
                obj.CutoutTexture = tmpId;
                continue;
            }
            // Unknown fields still force creation of the instance before SkipField, so a message
            // made only of unknown fields returns a fresh object rather than null.
            if(obj == null) {
                Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
                ProtoReader.NoteObject(tmp, source);
                obj = tmp;
            }
            source.SkipField();
        }
        // An empty message never enters the loop; this final check still produces and registers a
        // new instance, which is why callers may pass null and always get an object back.
        if(obj == null) {
            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> tmp = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>();
            ProtoReader.NoteObject(tmp, source);
            obj = tmp;
        }
        return obj;
    }

    /// <summary>
    /// PersistentOutline&lt;long&gt; has no serialized fields, so Write only validates the type and
    /// emits nothing. obj must be non-null, because GetType on a null reference throws
    /// NullReferenceException.
    /// </summary>
    private static void Write(UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> obj, ProtoBuf.ProtoWriter dest) {
        // The exact-type comparison rejects derived classes, since this method knows only the
        // declared type's fields and would silently drop a subtype's extra data.
        if(obj.GetType() != typeof(UnityEngine.UI.Battlehub.SL2.PersistentOutline<long>))
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.UI.Battlehub.SL2.PersistentOutline<long>), obj.GetType());
    }

    /// <summary>
    /// Every field of an outline message is skipped, so the result is obj unchanged or a new
    /// default instance.
    /// </summary>
    private static UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> Read(UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> obj, ProtoBuf.ProtoReader source) {
        int num;
        while ((num = source.ReadFieldHeader()) > 0) {
            {
                if(obj == null) {
                    UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> tmp = new UnityEngine.UI.Battlehub.SL2.PersistentOutline<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                source.SkipField();
            }
        }
        if(obj == null) {
            UnityEngine.UI.Battlehub.SL2.PersistentOutline<long> tmp = new UnityEngine.UI.Battlehub.SL2.PersistentOutline<long>();
            ProtoReader.NoteObject(tmp, source);
            obj = tmp;
        }
        return obj;
    }

    /// <summary>
    /// Writes fields 273 to 278 in ascending order: two floats as Fixed32 and four strings as
    /// length-delimited values.
    /// </summary>
    private static void Write(UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> obj, ProtoBuf.ProtoWriter dest) {
        if(obj.GetType() != typeof(UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>))
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>), obj.GetType());
        {
            float inputActionsPerSecond;
            inputActionsPerSecond = obj.inputActionsPerSecond;
            // The float is promoted to double for the comparison: 0 and negative zero are omitted,
            // while NaN compares unequal and is written. An omitted field leaves the reader's
            // target at its existing value, not at zero.
            if(inputActionsPerSecond != 0.0) {
                // The header is encoded as the varint of (field << 3) | wire type; for 273 with
                // Fixed32 (type 5) that is 2184 + 5 = 2189.
                ProtoBuf.ProtoWriter.WriteFieldHeader(273, ProtoBuf.WireType.Fixed32, dest);
                ProtoBuf.ProtoWriter.WriteSingle(inputActionsPerSecond, dest);
            }
        }
        {
            float repeatDelay;
            repeatDelay = obj.repeatDelay;
            if(repeatDelay != 0.0) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(274, ProtoBuf.WireType.Fixed32, dest);
                ProtoBuf.ProtoWriter.WriteSingle(repeatDelay, dest);
            }
        }
        {
            string horizontalAxis;
            horizontalAxis = obj.horizontalAxis;
            // Only null strings are omitted; an empty string is still written as a zero-length
            // value and reads back as empty.
            if(horizontalAxis != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(275, ProtoBuf.WireType.String, dest);
                ProtoBuf.ProtoWriter.WriteString(horizontalAxis, dest);
            }
        }
        {
            string verticalAxis;
            verticalAxis = obj.verticalAxis;
            if(verticalAxis != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(276, ProtoBuf.WireType.String, dest);
                ProtoBuf.ProtoWriter.WriteString(verticalAxis, dest);
            }
        }
        {
            string submitButton;
            submitButton = obj.submitButton;
            if(submitButton != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(277, ProtoBuf.WireType.String, dest);
                ProtoBuf.ProtoWriter.WriteString(submitButton, dest);
            }
        }
        {
            string cancelButton;
            cancelButton = obj.cancelButton;
            if(cancelButton != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(278, ProtoBuf.WireType.String, dest);
                ProtoBuf.ProtoWriter.WriteString(cancelButton, dest);
            }
        }
    }

    /// <summary>
    /// Mirrors the Write above: 273 and 274 are read as floats, 275 to 278 as strings, and anything
    /// else is skipped.
    /// </summary>
    private static UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> Read(UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> obj, ProtoBuf.ProtoReader source) {
        int num;
        while ((num = source.ReadFieldHeader()) > 0) {
            float val;
            if(num == 273) {
                if(obj == null) {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                val = source.ReadSingle();
                obj.inputActionsPerSecond = val;
                continue;
            }
            if(num == 274) {
                if(obj == null) {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                val = source.ReadSingle();
                obj.repeatDelay = val;
                continue;
            }
            // str is shared by the four string branches below; each branch assigns it fresh before
            // use.
            string str;
            if(num == 275) {
                if(obj == null) {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                // The null guard means a null result from ReadString leaves the property as it was
                // rather than clearing it.
                str = source.ReadString();
                if(str != null) {
                    obj.horizontalAxis = str;
                }
                continue;
            }
            if(num == 276) {
                if(obj == null) {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                str = source.ReadString();
                if(str != null) {
                    obj.verticalAxis = str;
                }
                continue;
            }
            if(num == 277) {
                if(obj == null) {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                str = source.ReadString();
                if(str != null) {
                    obj.submitButton = str;
                }
                continue;
            }
            if(num == 278) {
                if(obj == null) {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                str = source.ReadString();
                if(str != null) {
                    obj.cancelButton = str;
                }
                continue;
            }
            {
                if(obj == null) {
                    UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                source.SkipField();
            }
        }
        if(obj == null) {
            UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long> tmp = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<long>();
            ProtoReader.NoteObject(tmp, source);
            obj = tmp;
        }
        return obj;
    }

    /// <summary>
    /// Writes eight nested vectors under field numbers 256 to 263. Each is written only when
    /// non-null, and each sits inside its own length-delimited sub-item.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentRectTransform<long> obj, ProtoBuf.ProtoWriter dest) {
        if(obj.GetType() != typeof(UnityEngine.Battlehub.SL2.PersistentRectTransform<long>))
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentRectTransform<long>), obj.GetType());
        {
            UnityEngine.Battlehub.SL2.PersistentVector2<long> val;
            val = obj.anchorMin;
            if (val != null) {
                // Nested messages use the String (length-delimited) wire type; the key for 256 is
                // (256 << 3) | 2 = 2050.
                ProtoBuf.ProtoWriter.WriteFieldHeader(256, ProtoBuf.WireType.String, dest);
                // StartSubItem and EndSubItem bracket the nested content so the writer can record
                // its length. The token must be passed to the matching EndSubItem, and brackets
                // must close in the order they opened.
                ProtoBuf.SubItemToken tok = ProtoBuf.ProtoWriter.StartSubItem(val, dest);
                // Overload resolution on the static type picks the PersistentVector2<long> Write
                // of this partial class, so the nested fields follow that type's own numbering
                // inside the sub-item.
                Write(val, dest);
                ProtoBuf.ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentVector2<long> val;
            val = obj.anchorMax;
            if (val != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(257, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken tok = ProtoBuf.ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoBuf.ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentVector2<long> val;
            val = obj.anchoredPosition;
            if (val != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(258, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken tok = ProtoBuf.ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoBuf.ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentVector2<long> val;
            val = obj.sizeDelta;
            if (val != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(259, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken tok = ProtoBuf.ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoBuf.ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentVector2<long> val;
            val = obj.pivot;
            if (val != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(260, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken tok = ProtoBuf.ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoBuf.ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentVector3<long> val;
            val = obj.anchoredPosition3D;
            if (val != null) {
                // Field 261 is the one PersistentVector3<long> value, so the Vector3 overload of
                // Write runs here.
                ProtoBuf.ProtoWriter.WriteFieldHeader(261, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken tok = ProtoBuf.ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoBuf.ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentVector2<long> val;
            val = obj.offsetMin;
            if (val != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(262, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken tok = ProtoBuf.ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoBuf.ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentVector2<long> val;
            val = obj.offsetMax;
            if (val != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(263, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken tok = ProtoBuf.ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoBuf.ProtoWriter.EndSubItem(tok, dest);
            }
        }
    }

    /// <summary>
    /// Reads a PersistentRectTransform&lt;long&gt;, dispatching 256 to 263 to the matching vector
    /// properties and skipping every other number.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentRectTransform<long> Read(UnityEngine.Battlehub.SL2.PersistentRectTransform<long> obj, ProtoBuf.ProtoReader source) {
        int num;
        while ((num = source.ReadFieldHeader()) > 0) {
            ProtoBuf.SubItemToken sub;
            UnityEngine.Battlehub.SL2.PersistentVector2<long> val;
            if(num == 256) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                {
                    // The current sub-object is passed to the nested Read, so a partial vector in
                    // the stream updates only the components it carries and keeps the rest.
                    UnityEngine.Battlehub.SL2.PersistentVector2<long> old = obj.anchorMin;
                    // StartSubItem limits the reader to the sub-item's declared length, so the
                    // nested Read's header loop stops at that boundary; EndSubItem must then be
                    // called with the same token to return to the enclosing message.
                    sub = ProtoBuf.ProtoReader.StartSubItem(source);
                    val = Read(old, source);
                    ProtoBuf.ProtoReader.EndSubItem(sub, source);
                }
                // The property is replaced only when the nested Read returns an object, so a null
                // result keeps the previous vector.
                if(val != null) {
                    obj.anchorMin = val;
                }
                continue;
            }
            if(num == 257) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                {
                    UnityEngine.Battlehub.SL2.PersistentVector2<long> old = obj.anchorMax;
                    sub = ProtoBuf.ProtoReader.StartSubItem(source);
                    val = Read(old, source);
                    ProtoBuf.ProtoReader.EndSubItem(sub, source);
                }
                if(val != null) {
                    obj.anchorMax = val;
                }
                continue;
            }
            if(num == 258) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                {
                    UnityEngine.Battlehub.SL2.PersistentVector2<long> old = obj.anchoredPosition;
                    sub = ProtoBuf.ProtoReader.StartSubItem(source);
                    val = Read(old, source);
                    ProtoBuf.ProtoReader.EndSubItem(sub, source);
                }
                if(val != null) {
                    obj.anchoredPosition = val;
                }
                continue;
            }
            if(num == 259) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                {
                    UnityEngine.Battlehub.SL2.PersistentVector2<long> old = obj.sizeDelta;
                    sub = ProtoBuf.ProtoReader.StartSubItem(source);
                    val = Read(old, source);
                    ProtoBuf.ProtoReader.EndSubItem(sub, source);
                }
                if(val != null) {
                    obj.sizeDelta = val;
                }
                continue;
            }
            if(num == 260) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                {
                    UnityEngine.Battlehub.SL2.PersistentVector2<long> old = obj.pivot;
                    sub = ProtoBuf.ProtoReader.StartSubItem(source);
                    val = Read(old, source);
                    ProtoBuf.ProtoReader.EndSubItem(sub, source);
                }
                if(val != null) {
                    obj.pivot = val;
                }
                continue;
            }
            if(num == 261) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                // A separate Vector3 variable is needed because val is typed as
                // PersistentVector2<long>.
                UnityEngine.Battlehub.SL2.PersistentVector3<long> val3;
                {
                    UnityEngine.Battlehub.SL2.PersistentVector3<long> old = obj.anchoredPosition3D;
                    sub = ProtoBuf.ProtoReader.StartSubItem(source);
                    val3 = Read(old, source);
                    ProtoBuf.ProtoReader.EndSubItem(sub, source);
                }
                if(val3 != null) {
                    obj.anchoredPosition3D = val3;
                }
                continue;
            }
            if(num == 262) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                {
                    UnityEngine.Battlehub.SL2.PersistentVector2<long> old = obj.offsetMin;
                    sub = ProtoBuf.ProtoReader.StartSubItem(source);
                    val = Read(old, source);
                    ProtoBuf.ProtoReader.EndSubItem(sub, source);
                }
                if(val != null) {
                    obj.offsetMin = val;
                }
                continue;
            }
            if(num == 263) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                {
                    UnityEngine.Battlehub.SL2.PersistentVector2<long> old = obj.offsetMax;
                    sub = ProtoBuf.ProtoReader.StartSubItem(source);
                    val = Read(old, source);
                    ProtoBuf.ProtoReader.EndSubItem(sub, source);
                }
                if(val != null) {
                    obj.offsetMax = val;
                }
                continue;
            }
            {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                source.SkipField();
            }
        }
        if(obj == null) {
            UnityEngine.Battlehub.SL2.PersistentRectTransform<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRectTransform<long>();
            ProtoReader.NoteObject(tmp, source);
            obj = tmp;
        }
        return obj;
    }

    /// <summary>
    /// PersistentRenderTexture&lt;long&gt; serializes no fields: Write only performs the exact-type
    /// check and Read below only discards input.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentRenderTexture<long> obj, ProtoBuf.ProtoWriter dest) {
        if(obj.GetType() != typeof(UnityEngine.Battlehub.SL2.PersistentRenderTexture<long>))
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentRenderTexture<long>), obj.GetType());
    }

    /// <summary>
    /// Consumes and discards every field, returning obj or a new instance registered with the
    /// reader.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentRenderTexture<long> Read(UnityEngine.Battlehub.SL2.PersistentRenderTexture<long> obj, ProtoBuf.ProtoReader source) {
        int num;
        while ((num = source.ReadFieldHeader()) > 0) {
            {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentRenderTexture<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRenderTexture<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                source.SkipField();
            }
        }
        if(obj == null) {
            UnityEngine.Battlehub.SL2.PersistentRenderTexture<long> tmp = new UnityEngine.Battlehub.SL2.PersistentRenderTexture<long>();
            ProtoReader.NoteObject(tmp, source);
            obj = tmp;
        }
        return obj;
    }

    /// <summary>
    /// Unlike the other types here, this one uses field numbers 1 to 3: the pixel bytes as a
    /// length-delimited blob and two flags as varints.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentTexture2D<long> obj, ProtoBuf.ProtoWriter dest) {
        if(obj.GetType() != typeof(UnityEngine.Battlehub.SL2.PersistentTexture2D<long>))
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentTexture2D<long>), obj.GetType());
        {
            byte[] m_bytes = obj.m_bytes;
            // A null byte array is omitted, while an empty array is written with length zero.
            if(m_bytes != null) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, dest);
                ProtoBuf.ProtoWriter.WriteBytes(m_bytes, dest);
            }
        }
        {
            bool m_isReadable = obj.m_isReadable;
            // A flag is written only when true, so false is never on the wire and a reader keeps
            // whatever value its target already held.
            if (m_isReadable) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
                ProtoBuf.ProtoWriter.WriteBoolean(m_isReadable, dest);
            }
        }
        {
            bool m_mipChain = obj.m_mipChain;
            if (m_mipChain) {
                ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, dest);
                ProtoBuf.ProtoWriter.WriteBoolean(m_mipChain, dest);
            }
        }
    }

    /// <summary>
    /// Reads the Texture2D fields 1 to 3 into obj or a new instance, skipping any other number.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentTexture2D<long> Read(UnityEngine.Battlehub.SL2.PersistentTexture2D<long> obj, ProtoBuf.ProtoReader source) {
        int num;
        while ((num = source.ReadFieldHeader()) > 0) {
            byte[] bytes;
            if(num == 1) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentTexture2D<long> tmp = new UnityEngine.Battlehub.SL2.PersistentTexture2D<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                // AppendBytes concatenates the incoming bytes onto the existing array. Example: an
                // object already holding 10 bytes that reads a 6-byte field 1 ends with 16 bytes,
                // and repeated field 1 entries accumulate the same way.
                byte[] oldBytes = obj.m_bytes;
                bytes = ProtoBuf.ProtoReader.AppendBytes(oldBytes, source);
                if(bytes != null) {
                    obj.m_bytes = bytes;
                }
                continue;
            }
            bool val;
            if(num == 2) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentTexture2D<long> tmp = new UnityEngine.Battlehub.SL2.PersistentTexture2D<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                // ReadBoolean decodes a varint; the same local serves both flag branches and is
                // overwritten before each use.
                val = source.ReadBoolean();
                obj.m_isReadable = val;
                continue;
            }
            if(num == 3) {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentTexture2D<long> tmp = new UnityEngine.Battlehub.SL2.PersistentTexture2D<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                val = source.ReadBoolean();
                obj.m_mipChain = val;
                continue;
            }
            {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentTexture2D<long> tmp = new UnityEngine.Battlehub.SL2.PersistentTexture2D<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                source.SkipField();
            }
        }
        if(obj == null) {
            UnityEngine.Battlehub.SL2.PersistentTexture2D<long> tmp = new UnityEngine.Battlehub.SL2.PersistentTexture2D<long>();
            ProtoReader.NoteObject(tmp, source);
            obj = tmp;
        }
        return obj;
    }

    /// <summary>
    /// PersistentTexture3D&lt;long&gt; serializes no fields, so Write only rejects subtypes.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentTexture3D<long> obj, ProtoBuf.ProtoWriter dest) {
        if(obj.GetType() != typeof(UnityEngine.Battlehub.SL2.PersistentTexture3D<long>))
            ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentTexture3D<long>), obj.GetType());
    }

    /// <summary>
    /// Every field is skipped; the method exists so the type can still be read and registered with
    /// the reader.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentTexture3D<long> Read(UnityEngine.Battlehub.SL2.PersistentTexture3D<long> obj, ProtoBuf.ProtoReader source) {
        int num;
        while ((num = source.ReadFieldHeader()) > 0) {
            {
                if(obj == null) {
                    UnityEngine.Battlehub.SL2.PersistentTexture3D<long> tmp = new UnityEngine.Battlehub.SL2.PersistentTexture3D<long>();
                    ProtoReader.NoteObject(tmp, source);
                    obj = tmp;
                }
                source.SkipField();
            }
        }
        if(obj == null) {
            UnityEngine.Battlehub.SL2.PersistentTexture3D<long> tmp = new UnityEngine.Battlehub.SL2.PersistentTexture3D<long>();
            ProtoReader.NoteObject(tmp, source);
            obj = tmp;
        }
        return obj;
    }
}
