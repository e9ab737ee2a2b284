/*
 * Reads and writes several persistent state types as protocol buffer messages, using
 * protobuf-net's low-level ProtoReader and ProtoWriter. Each Write overload first rejects any
 * runtime type other than its exact declared type. It then emits the fields it handles under fixed
 * field numbers, skipping floats equal to zero, null references and false booleans. Each Read
 * overload loops over field headers until the reader reports the end of the message, creates the
 * target object and registers it with NoteObject when obj is null, and returns a non-null object
 * even for an empty message. Nested Vector2 and Vector3 members go through other Read and Write
 * overloads of this class inside length-prefixed sub-items, so a field number used in a Write
 * overload must match the case that handles it in the paired Read overload.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;



public sealed partial class RTSLTypeModel : TypeModel
{
    /// <summary>
    /// Fills obj from the current message, or fills a new instance when obj is null. Fields 257,
    /// 258, 259, 261 and 262 are single floats, 264 and 265 are float arrays, and 266 is a Guid.
    /// Every other field number, including 260 and 263, is skipped. Members whose field does not
    /// appear in the stream keep the values obj already had, so passing an existing object merges
    /// the stream into it.
    /// </summary>
    private static Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> Read(Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> obj, ProtoReader source)
    {
        int field;
        // ReadFieldHeader returns zero at the end of the stream or of the enclosing sub-item,
        // which is what ends the loop; any positive value is the field number of the next entry.
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 257:
                    {
                        // The instance is created inside each case rather than once before the
                        // loop, so a caller-supplied obj is reused as is, and a new instance is
                        // registered with the reader before any of its members is assigned.
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {

                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();

                            // NoteObject records the new instance with the reader so that
                            // protobuf-net's reference tracking can associate it with the object
                            // currently being read; it runs before the first member is set.
                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;
                        }
                        // Reads a 32-bit float. A later entry for field 257 simply overwrites this
                        // one, so when a scalar field repeats, the last value in the stream wins.
                        float value = source.ReadSingle();
                        obj.Height = value;

                        break;
                    }
                case 258:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {

                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();
                            ProtoReader.NoteObject(tempres, source);

                            obj = tempres;

                        }
                        // Field 258 fills ZSize with the same overwrite rule as Height.
                        float value2 = source.ReadSingle();
                        obj.ZSize = value2;
                        break;
                    }
                case 259:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;
                        }
                        // Field 259 fills XSize; note that 260 has no case here and falls to the
                        // default branch, where it is skipped.
                        float value3 = source.ReadSingle();
                        obj.XSize = value3;
                        break;
                    }
                case 261:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {

                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();
                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // Field 261 fills ZSpacing, read the same way as the other single floats.
                        float value4 = source.ReadSingle();
                        obj.ZSpacing = value4;
                        break;
                    }
                case 262:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();
                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // Field 262 fills XSpacing; field 263 is not handled and is skipped by the
                        // default branch.
                        float value5 = source.ReadSingle();
                        obj.XSpacing = value5;
                        break;
                    }
                case 264:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // The existing Grid is captured so that values read here are appended
                        // after it rather than replacing it, which follows the protobuf rule that
                        // repeated fields merge.
                        float[] grid = obj.Grid;
                        List<float> list = new List<float>();
                        // A length-delimited (String) wire type means the floats are packed into
                        // one block; any other wire type means each float arrives as its own entry
                        // carrying field number 264.
                        bool isPacked = source.WireType == WireType.String;
                        if (isPacked)
                        {
                            // StartSubItem reads the block length, and HasSubValue stays true
                            // until that many bytes are consumed. For example, a 12-byte block
                            // yields three 4-byte floats.
                            SubItemToken token = ProtoReader.StartSubItem(source);
                            while (ProtoReader.HasSubValue(WireType.Fixed32, source))
                            {
                                list.Add(source.ReadSingle());
                            }
                            // EndSubItem closes the packed block using the token, so the outer
                            // loop resumes with the field after it.
                            ProtoReader.EndSubItem(token, source);
                        }
                        else
                        {
                            // In unpacked form the first value belongs to the header already read.
                            // TryReadFieldHeader then consumes the next header only if it carries
                            // the same field number, so a run of consecutive 264 entries is
                            // gathered in one pass and any other field is left for the outer loop.
                            int fieldNumber = source.FieldNumber;
                            do
                            {
                                list.Add(source.ReadSingle());
                            }
                            while (source.TryReadFieldHeader(fieldNumber));
                        }
                        // A null Grid counts as length zero, so the first read produces an array
                        // holding only the new values.
                        int existingLength;
                        if (grid == null)
                        {
                            existingLength = 0;
                        }
                        else
                        {
                            existingLength = grid.Length;
                        }
                        int offset = existingLength;
                        // Worked example: an existing Grid of 3 floats plus 2 newly read values
                        // gives a 5-element array. The old values sit at indexes 0 to 2 and the
                        // new ones at 3 and 4.
                        float[] array = new float[existingLength + list.Count];
                        // The copy of old values runs only when there are any, which also keeps a
                        // null Grid from being touched.
                        if (offset != 0)
                        {
                           grid.CopyTo(array, 0);
                        }
                        // The newly read values always go after the old ones, starting at offset,
                        // so repeated fields keep their stream order.
                        list.CopyTo(array, offset);
                        if (array != null)
                        {
                            obj.Grid = array;
                        }
                        break;
                    }
                case 265:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // HeightMap follows the same append rule as Grid: existing values first,
                        // then the values from this field, whether they arrive packed or as
                        // repeated entries.
                        float[] heightMap = obj.HeightMap;
                        List<float> list2 = new List<float>();
                        bool isPacked = source.WireType == WireType.String;
                        if (isPacked)
                        {
                            // Packed form: the length prefix bounds the block, and each 4-byte
                            // Fixed32 value inside it becomes one list entry.
                            SubItemToken token2 = ProtoReader.StartSubItem(source);
                            while (ProtoReader.HasSubValue(WireType.Fixed32, source))
                            {
                                list2.Add(source.ReadSingle());
                            }
                            ProtoReader.EndSubItem(token2, source);
                        }
                        else
                        {
                            // Unpacked form: consecutive entries with the field number just read
                            // are collected until a different header appears.
                            int fieldNumber2 = source.FieldNumber;
                            do
                            {
                                list2.Add(source.ReadSingle());
                            }
                            while (source.TryReadFieldHeader(fieldNumber2));
                        }
                        int existingLength;
                        if (heightMap == null)
                        {
                            existingLength = 0;
                        }
                        else
                        {
                            existingLength = heightMap.Length;

                        }
                        int offset = existingLength;
                        // If HeightMap is null and the field carries 4 floats, existingLength is 0
                        // and the result is a new 4-element array holding just those values.
                        float[] array2 = new float[existingLength + list2.Count];
                        if (offset != 0)
                        {
                            heightMap.CopyTo(array2, 0);
                        }
                        list2.CopyTo(array2, offset);
                        if (array2 != null)
                        {
                            obj.HeightMap = array2;
                        }
                        break;
                    }
                case 266:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // Field 266 holds a Guid in protobuf-net's BCL Guid encoding, which
                        // BclHelpers.ReadGuid decodes; the value replaces CutoutTexture outright.
                        System.Guid value6 = BclHelpers.ReadGuid(source);
                        obj.CutoutTexture = value6;
                        break;
                    }
                default:
                    {
                        // Unknown field numbers still cause the object to be created, so a message
                        // made only of unknown fields yields a new instance rather than null.
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // SkipField consumes the field's payload according to its wire type,
                        // keeping the reader aligned on the next header.
                        source.SkipField();
                        break;
                    }
            }
        }
        // When the message has no fields at all the loop body never runs, so this final check is
        // what keeps the method from returning null.
        bool objIsNullAtEnd = obj == null;
        if (objIsNullAtEnd)
        {
            Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid> tempres = new Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<System.Guid>();

            ProtoReader.NoteObject(tempres, source);
            obj = tempres;

        }
        return obj;
    }



    /// <summary>
    /// Only checks the runtime type, so an outline is written as an empty message with no fields.
    /// obj must be non-null, since GetType is called on it.
    /// </summary>
    private static void Write(UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid> obj, ProtoWriter dest)
    {
        // Comparing the exact Type rejects subclasses as well as unrelated types;
        // ThrowUnexpectedSubtype is called for any mismatch.
        Type type = ((object)obj).GetType();
        bool unexpected = type != typeof(UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid>);
        if (unexpected)
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid>), type);
        }
    }

    /// <summary>
    /// Skips every field in the message, so the result is obj unchanged, or a new registered
    /// instance when obj is null. This pairs with the Write overload above, which writes no fields.
    /// </summary>
    private static UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid> Read(UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid> obj, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            // The first header read triggers creation of the instance, matching the pattern used
            // by the other Read overloads.
            bool objIsNull = obj == null;
            if (objIsNull)
            {
                UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid> tempres = new UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid>();

                ProtoReader.NoteObject(tempres, source);
                obj = tempres;

            }
            source.SkipField();
        }

        // An empty message never enters the loop, so the object is created here instead.
        bool objIsNullAtEnd = obj == null;
        if (objIsNullAtEnd)
        {
            UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid> tempres = new UnityEngine.UI.Battlehub.SL2.PersistentOutline<System.Guid>();

            ProtoReader.NoteObject(tempres, source);
            obj = tempres;

        }
        return obj;
    }

    /// <summary>
    /// Writes the two float settings under fields 273 and 274 and the four string names under
    /// fields 275 to 278, in ascending field order. Zero floats and null strings are omitted, so on
    /// reading, those members keep whatever value the target object already holds.
    /// </summary>
    private static void Write(UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> obj, ProtoWriter dest)
    {
        // Exact type match is required, and obj must be non-null for GetType to succeed.
        Type type = ((object)obj).GetType();
        bool unexpected = type != typeof(UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>);
        if (unexpected)
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>), type);
        }

        // A value equal to 0 is treated as the default and not written. Because -0f compares equal
        // to 0 it is omitted too, while NaN compares unequal and is written.
        float value = obj.inputActionsPerSecond;
        if (value != 0)
        {
            // The Fixed32 header is written first so the 4-byte float that follows is tagged as
            // field 273.
            ProtoWriter.WriteFieldHeader(273, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value, dest);
        }
        float value2 = obj.repeatDelay;
        if (value2 != 0)
        {
            ProtoWriter.WriteFieldHeader(274, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value2, dest);
        }

        // Strings use the length-delimited (String) wire type. An empty string is not null, so it
        // is still written, as a zero-length field.
        string value3 = obj.horizontalAxis;
        if (value3 != null)
        {
            ProtoWriter.WriteFieldHeader(275, WireType.String, dest);
            ProtoWriter.WriteString(value3, dest);
        }

        string value4 = obj.verticalAxis;
        if (value4 != null)
        {
            ProtoWriter.WriteFieldHeader(276, WireType.String, dest);
            ProtoWriter.WriteString(value4, dest);
        }

        string value5 = obj.submitButton;
        if (value5 != null)
        {
            ProtoWriter.WriteFieldHeader(277, WireType.String, dest);
            ProtoWriter.WriteString(value5, dest);
        }

        string value6 = obj.cancelButton;
        if (value6 != null)
        {
            ProtoWriter.WriteFieldHeader(278, WireType.String, dest);
            ProtoWriter.WriteString(value6, dest);
        }

    }


    /// <summary>
    /// Restores the fields written by the matching Write overload. Unknown numbers are skipped, and
    /// fields absent from the stream leave the existing members of obj as they are.
    /// </summary>
    private static UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> Read(UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> obj, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 273:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {

                            UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> tempres = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // The float overwrites inputActionsPerSecond directly; scalar fields have
                        // no merge step.
                        float value = source.ReadSingle();
                        obj.inputActionsPerSecond = value;
                        break;
                    }
                case 274:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {

                            UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> tempres = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // Field 274 fills repeatDelay with the same overwrite rule.
                        float value2 = source.ReadSingle();
                        obj.repeatDelay = value2;
                        break;
                    }
                case 275:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> tempres = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // Only a non-null result is assigned, so a null from the reader keeps the
                        // current horizontalAxis.
                        string text = source.ReadString();
                        if (text != null)
                        {
                            obj.horizontalAxis = text;
                        }
                        break;
                    }
                case 276:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> tempres = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;

                        }
                        // Field 276 fills verticalAxis under the same non-null rule.
                        string text2 = source.ReadString();
                        if (text2 != null)
                        {
                            obj.verticalAxis = text2;
                        }
                        break;
                    }
                case 277:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> tempres = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;
                        }
                        // Field 277 fills submitButton, again assigned only when non-null.
                        string text3 = source.ReadString();
                        if (text3 != null)
                        {
                            obj.submitButton = text3;
                        }
                        break;
                    }
                case 278:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> temres = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>();

                            ProtoReader.NoteObject(temres, source);
                            obj = temres;
                        }
                        // Field 278 fills cancelButton, the last field that Write emits for this
                        // type.
                        string text4 = source.ReadString();
                        if (text4 != null)
                        {
                            obj.cancelButton = text4;
                        }
                        break;
                    }
                default:
                    {
                        // Unknown fields still force creation of the instance before SkipField
                        // discards their payload.
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> temres = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>();

                            ProtoReader.NoteObject(temres, source);
                            obj = temres;
                        }
                        source.SkipField();
                        break;
                    }
            }
        }
        // Covers an empty message, so the caller always receives a non-null object.
        bool objIsNullAtEnd = obj == null;
        if (objIsNullAtEnd)
        {
            UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid> tempres = new UnityEngine.EventSystems.Battlehub.SL2.PersistentStandaloneInputModule<System.Guid>();

            ProtoReader.NoteObject(tempres, source);
            obj = tempres;

        }
        return obj;
    }

    /// <summary>
    /// Each of the eight anchor, pivot and offset members is written, when non-null, as a
    /// length-prefixed sub-message under fields 256 to 263. Between StartSubItem and EndSubItem,
    /// the vector's own fields come from the Write overload of this class for PersistentVector2 or
    /// PersistentVector3.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> obj, ProtoWriter dest)
    {
        // Exact type match is required, and obj must be non-null.
        Type type = ((object)obj).GetType();
        bool unexpected = type != typeof(UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>);
        if (unexpected)
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>), type);
        }

        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value = obj.anchorMin;
        if (value != null)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.String, dest);
            // StartSubItem opens a length-prefixed block and EndSubItem closes it using the
            // returned token. The two calls must pair up around exactly the nested Write,
            // otherwise the length recorded would not match the bytes written.
            SubItemToken token = ProtoWriter.StartSubItem(value, dest);
            // Overload resolution on the static type PersistentVector2 selects the vector
            // serializer, not this method.
            RTSLTypeModel.Write(value, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value2 = obj.anchorMax;
        if (value2 != null)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.String, dest);
            SubItemToken token2 = ProtoWriter.StartSubItem(value2, dest);
            RTSLTypeModel.Write(value2, dest);
            ProtoWriter.EndSubItem(token2, dest);
        }
        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value3 = obj.anchoredPosition;
        if (value3 != null)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.String, dest);
            SubItemToken token3 = ProtoWriter.StartSubItem(value3, dest);
            RTSLTypeModel.Write(value3, dest);
            ProtoWriter.EndSubItem(token3, dest);
        }

        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value4 = obj.sizeDelta;
        if (value4 != null)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.String, dest);

            SubItemToken token4 = ProtoWriter.StartSubItem(value4, dest);
            RTSLTypeModel.Write(value4, dest);
            ProtoWriter.EndSubItem(token4, dest);
        }


        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value5 = obj.pivot;
        if (value5 != null)
        {
            ProtoWriter.WriteFieldHeader(260, WireType.String, dest);

            SubItemToken token5 = ProtoWriter.StartSubItem(value5, dest);
            RTSLTypeModel.Write(value5, dest);
            ProtoWriter.EndSubItem(token5, dest);
        }


        // anchoredPosition3D is the only Vector3 member, so it goes through the PersistentVector3
        // overload of Write; the paired Read case for field 261 uses the same type.
        UnityEngine.Battlehub.SL2.PersistentVector3<System.Guid> value6 = obj.anchoredPosition3D;
        if (value6 != null)
        {
            ProtoWriter.WriteFieldHeader(261, WireType.String, dest);

            SubItemToken token6 = ProtoWriter.StartSubItem(value6, dest);
            RTSLTypeModel.Write(value6, dest);
            ProtoWriter.EndSubItem(token6, dest);
        }


        // offsetMin and offsetMax follow the same sub-item pattern under fields 262 and 263.
        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value7 = obj.offsetMin;
        if (value7 != null)
        {
            ProtoWriter.WriteFieldHeader(262, WireType.String, dest);

            SubItemToken token7 = ProtoWriter.StartSubItem(value7, dest);
            RTSLTypeModel.Write(value7, dest);
            ProtoWriter.EndSubItem(token7, dest);
        }


        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value8 = obj.offsetMax;
        if (value8 != null)
        {
            ProtoWriter.WriteFieldHeader(263, WireType.String, dest);

            SubItemToken token8 = ProtoWriter.StartSubItem(value8, dest);
            RTSLTypeModel.Write(value8, dest);
            ProtoWriter.EndSubItem(token8, dest);
        }


    }

    /// <summary>
    /// Reads each nested vector by handing the current member to the matching Read overload inside
    /// its sub-item. The member is replaced only by a non-null result, so absent fields leave
    /// existing vectors alone.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> Read(UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> obj, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    {
                        // Creates and registers the RectTransform on first use before reaching
                        // into its members, since obj.anchorMin is read just below.
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> takem = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();

                            ProtoReader.NoteObject(takem, source);
                            obj = takem;
                        }
                        // The current anchorMin, which may be null, is passed to the nested Read
                        // so that one can work from the existing vector.
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> anchorMin = obj.anchorMin;
                        // StartSubItem reads the length prefix, so the nested Read's
                        // ReadFieldHeader returns zero at the end of the vector's bytes instead of
                        // running into the next RectTransform field. EndSubItem then closes the
                        // block and restores the outer limit.
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> tempres = RTSLTypeModel.Read(anchorMin, source);
                        ProtoReader.EndSubItem(token, source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value = tempres;
                        // Only a non-null result replaces the member, so a null return keeps the
                        // previous anchorMin.
                        if (value != null)
                        {
                            obj.anchorMin = value;
                        }
                        break;
                    }
                case 257:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> takem = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();

                            ProtoReader.NoteObject(takem, source);
                            obj = takem;

                        }
                        // anchorMax uses the same merge-and-assign pattern under field 257.
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> anchorMax = obj.anchorMax;
                        SubItemToken token2 = ProtoReader.StartSubItem(source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> tempres = RTSLTypeModel.Read(anchorMax, source);
                        ProtoReader.EndSubItem(token2, source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value2 = tempres;
                        if (value2 != null)
                        {
                            obj.anchorMax = value2;
                        }
                        break;
                    }
                case 258:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> takem = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();

                            ProtoReader.NoteObject(takem, source);
                            obj = takem;

                        }
                        // anchoredPosition follows the same pattern under field 258.
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> anchoredPosition = obj.anchoredPosition;
                        SubItemToken token3 = ProtoReader.StartSubItem(source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value3_ = RTSLTypeModel.Read(anchoredPosition, source);
                        ProtoReader.EndSubItem(token3, source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value3 = value3_;
                        if (value3 != null)
                        {
                            obj.anchoredPosition = value3;
                        }
                        break;
                    }
                case 259:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> takem = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();

                            ProtoReader.NoteObject(takem, source);
                            obj = takem;

                        }
                        // sizeDelta follows the same pattern under field 259.
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> sizeDelta = obj.sizeDelta;
                        SubItemToken token4 = ProtoReader.StartSubItem(source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> takeres = RTSLTypeModel.Read(sizeDelta, source);
                        ProtoReader.EndSubItem(token4, source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value4 = takeres;
                        if (value4 != null)
                        {
                            obj.sizeDelta = value4;
                        }
                        break;
                    }
                case 260:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> takem = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();

                            ProtoReader.NoteObject(takem, source);
                            obj = takem;

                        }
                        // pivot follows the same pattern under field 260.
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> pivot = obj.pivot;
                        SubItemToken token5 = ProtoReader.StartSubItem(source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> takere = RTSLTypeModel.Read(pivot, source);
                        ProtoReader.EndSubItem(token5, source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value5 = takere;
                        if (value5 != null)
                        {
                            obj.pivot = value5;
                        }
                        break;
                    }
                case 261:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> takem = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();

                            ProtoReader.NoteObject(takem, source);
                            obj = takem;

                        }
                        // Field 261 is the one case that reads a PersistentVector3, selecting the
                        // Vector3 overload of Read; it must agree with the type written under 261.
                        UnityEngine.Battlehub.SL2.PersistentVector3<System.Guid> anchoredPosition3D = obj.anchoredPosition3D;
                        SubItemToken token6 = ProtoReader.StartSubItem(source);
                        UnityEngine.Battlehub.SL2.PersistentVector3<System.Guid> takere = RTSLTypeModel.Read(anchoredPosition3D, source);
                        ProtoReader.EndSubItem(token6, source);
                        UnityEngine.Battlehub.SL2.PersistentVector3<System.Guid> value6_ = takere;
                        UnityEngine.Battlehub.SL2.PersistentVector3<System.Guid> value6 = value6_;
                        if (value6 != null)
                        {
                            obj.anchoredPosition3D = value6;
                        }
                        break;
                    }
                case 262:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> takem = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();
                            ProtoReader.NoteObject(takem, source);
                            obj = takem;

                        }
                        // offsetMin follows the same pattern under field 262.
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> offsetMin = obj.offsetMin;
                        SubItemToken token7 = ProtoReader.StartSubItem(source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> takere = RTSLTypeModel.Read(offsetMin, source);
                        ProtoReader.EndSubItem(token7, source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value7 = takere;
                        if (value7 != null)
                        {
                            obj.offsetMin = value7;
                        }
                        break;
                    }
                case 263:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> takem = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();

                            ProtoReader.NoteObject(takem, source);
                            obj = takem;

                        }
                        // offsetMax follows the same pattern under field 263, the highest number
                        // Write emits for this type.
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> offsetMax = obj.offsetMax;
                        SubItemToken token8 = ProtoReader.StartSubItem(source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> takere = RTSLTypeModel.Read(offsetMax, source);
                        ProtoReader.EndSubItem(token8, source);
                        UnityEngine.Battlehub.SL2.PersistentVector2<System.Guid> value8 = takere;
                        if (value8 != null)
                        {
                            obj.offsetMax = value8;
                        }
                        break;
                    }
                default:
                    {
                        // Unknown fields are skipped only after the instance exists, so even an
                        // unrecognised message produces an object.
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> takem = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();

                            ProtoReader.NoteObject(takem, source);
                            obj = takem;

                        }
                        source.SkipField();
                        break;
                    }
            }
        }
        // Covers a message with no fields, keeping the return value non-null.
        bool objIsNullAtEnd = obj == null;
        if (objIsNullAtEnd)
        {
            UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid> tempres = new UnityEngine.Battlehub.SL2.PersistentRectTransform<System.Guid>();

            ProtoReader.NoteObject(tempres, source);
            obj = tempres;

        }
        return obj;
    }

    /// <summary>
    /// Only checks the runtime type; a render texture is written as an empty message.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentRenderTexture<System.Guid> obj, ProtoWriter dest)
    {
        Type type = ((object)obj).GetType();
        bool unexpected = type != typeof(UnityEngine.Battlehub.SL2.PersistentRenderTexture<System.Guid>);
        if (unexpected)
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentRenderTexture<System.Guid>), type);
        }
    }

    /// <summary>
    /// Skips every field, returning obj unchanged, or a fresh registered instance when obj is null.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentRenderTexture<System.Guid> Read(UnityEngine.Battlehub.SL2.PersistentRenderTexture<System.Guid> obj, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            bool objIsNull = obj == null;
            if (objIsNull)
            {
                UnityEngine.Battlehub.SL2.PersistentRenderTexture<System.Guid> tempres = new UnityEngine.Battlehub.SL2.PersistentRenderTexture<System.Guid>();

                ProtoReader.NoteObject(tempres, source);
                obj = tempres;

            }
            source.SkipField();
        }


        // Reached directly for an empty message, where the loop never created the object.
        bool objIsNullAtEnd = obj == null;
        if (objIsNullAtEnd)
        {
            UnityEngine.Battlehub.SL2.PersistentRenderTexture<System.Guid> tempres = new UnityEngine.Battlehub.SL2.PersistentRenderTexture<System.Guid>();

            ProtoReader.NoteObject(tempres, source);
            obj = tempres;

        }
        return obj;
    }

    /// <summary>
    /// Writes raw bytes under field 1 and two flags under fields 2 and 3. A null byte array is
    /// omitted, and each flag is written only when true, since false is the default of a new
    /// instance.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid> obj, ProtoWriter dest)
    {
        Type type = ((object)obj).GetType();
        bool unexpected = type != typeof(UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid>);
        if (unexpected)
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid>), type);
        }


        byte[] value = obj.m_bytes;
        if (value != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            // WriteBytes emits the length followed by the content; an empty array is non-null and
            // is written as a zero-length field.
            ProtoWriter.WriteBytes(value, dest);
        }
        bool value2 = obj.m_isReadable;
        if (value2)
        {
            // Booleans use the Variant wire type, so a true flag costs one header plus one value
            // byte.
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(value2, dest);
        }
        bool value3 = obj.m_mipChain;
        if (value3)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(value3, dest);
        }

    }

    /// <summary>
    /// Restores the byte payload and the two flags written by the matching Write overload. Unknown
    /// fields are skipped and absent flags keep their current values on obj.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid> Read(UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid> obj, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 1:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid> tempres = new UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;
                        }
                        byte[] text;
                        // AppendBytes adds this field's bytes after any already in m_bytes. For
                        // example, an existing 10-byte array and a 6-byte field give a 16-byte
                        // result, and a repeated field 1 concatenates in stream order.
                        byte[] array = ProtoReader.AppendBytes(obj.m_bytes, source);

                        text = array;
                        // A null result leaves m_bytes as it was rather than clearing it.
                        if (text != null)
                        {
                            obj.m_bytes = text;
                        }
                        break;
                    }
                case 2:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid> tempres = new UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;
                        }
                        // ReadBoolean decodes the varint written by WriteBoolean; since Write
                        // omits false, a missing field 2 leaves the previous m_isReadable in
                        // place.
                        bool value = source.ReadBoolean();
                        obj.m_isReadable = value;
                        break;
                    }
                case 3:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid> tempres = new UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;
                        }
                        // Field 3 fills m_mipChain under the same rule as field 2.
                        bool value2 = source.ReadBoolean();
                        obj.m_mipChain = value2;
                        break;
                    }
                default:
                    {
                        bool objIsNull = obj == null;
                        if (objIsNull)
                        {
                            UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid> tempres = new UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid>();

                            ProtoReader.NoteObject(tempres, source);
                            obj = tempres;
                        }
                        // Unknown fields are consumed so the next header read stays aligned.
                        source.SkipField();
                        break;
                    }
            }
        }

        // Guarantees a non-null result when the message carried no fields.
        bool objIsNullAtEnd = obj == null;
        if (objIsNullAtEnd)
        {
            UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid> tempres = new UnityEngine.Battlehub.SL2.PersistentTexture2D<System.Guid>();

            ProtoReader.NoteObject(tempres, source);
            obj = tempres;

        }
        return obj;
    }


    /// <summary>
    /// Only checks the runtime type, so a 3D texture is written as an empty message; obj must be
    /// non-null for GetType to succeed.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentTexture3D<System.Guid> obj, ProtoWriter dest)
    {
        Type type = ((object)obj).GetType();
        bool unexpected = type != typeof(UnityEngine.Battlehub.SL2.PersistentTexture3D<System.Guid>);
        if (unexpected)
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(UnityEngine.Battlehub.SL2.PersistentTexture3D<System.Guid>), type);
        }
    }
}
