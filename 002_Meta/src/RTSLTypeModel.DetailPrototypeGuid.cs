/*
 * Serializes Unity event, detail-prototype and gradient data to and from protobuf streams with
 * hand-written protobuf-net writer and reader routines. Each Write emits a field header and value
 * only for members that differ from their default, and each matching Read loops over field headers
 * and assigns the members whose tags it knows. Detail prototypes come in two forms: a Guid-keyed
 * persistent type, and a UnityEngine.DetailPrototype that is cast to an Int64-keyed persistent
 * type. The two forms share tags 256 to 267 but encode the two id fields with different wire
 * types. Nested colors, gradient keys and event subtypes go through further Write/Read overloads
 * of this partial class, each inside a sub-item token.
 */
using System;
using UnityEngine;
using UnityEngine.Battlehub.SL2;
using UnityEngine.Events.Battlehub.SL2;
using UnityEngine.UI.Battlehub.SL2;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class RTSLTypeModel : TypeModel
{
    /// <summary>
    /// Writes only the subtype branch of a PersistentUnityEvent&lt;Guid&gt;. A
    /// PersistentButtonNestedButtonClickedEvent&lt;Guid&gt; is nested under tag 1032. An exact
    /// PersistentUnityEvent&lt;Guid&gt; passes the type check and produces no bytes here. Any other
    /// subclass is rejected.
    /// </summary>
    private static void Write(UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<Guid> value, ProtoWriter writer)
    {
        {
            // Holds null when value is not the nested-button subtype. It is used only inside the
            // branch below, where the same test has passed.
            PersistentButtonNestedButtonClickedEvent<Guid> __unsortedPersistentCalls = (PersistentButtonNestedButtonClickedEvent<Guid>)((object)value as PersistentButtonNestedButtonClickedEvent<Guid>);
            if (((object)value as PersistentButtonNestedButtonClickedEvent<Guid>) != null)
            {
                // Tag 1032 marks the subtype payload, and Read below switches to the subtype when
                // it meets this tag. Write and Read must keep the same number.
                ProtoWriter.WriteFieldHeader(1032, WireType.String, writer);
                // The sub-item is opened with a null instance rather than the event object. The
                // subtype's own Write fills it, and EndSubItem closes it with the returned token.
                ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(null, writer);
                Write(__unsortedPersistentCalls, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
            else if (value.GetType() != typeof(PersistentUnityEvent<Guid>))
            {
                // Rejects any derived event type this model has no tag for, so it is not written
                // silently as its base type.
                TypeModel.ThrowUnexpectedSubtype(typeof(PersistentUnityEvent<Guid>), value.GetType());
            }
        }
    }

    /// <summary>
    /// Rebuilds a PersistentUnityEvent&lt;Guid&gt;, which is either the base type or the
    /// nested-button subtype, from the current message. It returns the passed instance, a new one,
    /// or a subtype replacement.
    /// </summary>
    private static UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<Guid> Read(UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<Guid> value, ProtoReader reader)
    {
        int num;
        // ReadFieldHeader returns 0 or less once the current message or sub-item has no more
        // fields, which ends the loop.
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            if (num == 1032)
            {
                // An existing base-typed instance cannot hold subtype data. A subtype object is
                // created and noted, and Merge then copies the existing state into it, so
                // references noted earlier are not lost.
                if (((object)value != null) && !(value is PersistentButtonNestedButtonClickedEvent<Guid>))
                {
                    PersistentButtonNestedButtonClickedEvent<Guid> nestedEvent = new PersistentButtonNestedButtonClickedEvent<Guid>();
                    ProtoReader.NoteObject(nestedEvent, reader);
                    value = (UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<Guid>)ProtoReader.Merge(reader, value, nestedEvent);
                }
                // If value was null, this cast passes null on, and the subtype Read is left to
                // create the instance.
                PersistentButtonNestedButtonClickedEvent<Guid> __unsortedPersistentCalls = (PersistentButtonNestedButtonClickedEvent<Guid>)value;
                ProtoBuf.SubItemToken token = ProtoReader.StartSubItem(reader);
                PersistentButtonNestedButtonClickedEvent<Guid> result = Read(__unsortedPersistentCalls, reader);
                ProtoReader.EndSubItem(token, reader);
                // value now refers to whatever the subtype Read returned, possibly a different
                // object than before the call.
                value = result;
            }
            else
            {
                // Any unknown tag still yields a base instance, created and noted before the field
                // is skipped, so the object exists even if no known field follows.
                if (value == null)
                {
                    value = new PersistentUnityEvent<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                reader.SkipField();
            }
        }
        // An empty message still returns a fresh, noted base instance rather than null.
        if (value == null)
        {
            value = new PersistentUnityEvent<Guid>();
            ProtoReader.NoteObject(value, reader);
        }
        return value;
    }

    /// <summary>
    /// Writes a PersistentDetailPrototype&lt;Guid&gt; field by field. Every member equal to its
    /// default is left out of the stream.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentDetailPrototype<Guid> value, ProtoWriter writer)
    {
        // Only the exact generic type is accepted, because the fields below cover just this type.
        if (value.GetType() != typeof(PersistentDetailPrototype<Guid>))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(PersistentDetailPrototype<Guid>), value.GetType());
        }
        {
            Guid x = value.prototype;
            // Guid.Empty is not written, so on read a missing tag 256 leaves the field as the new
            // instance initialised it.
            if (x != Guid.Empty)
            {
                // Guids use the String (length-delimited) wire type through BclHelpers. Here the
                // key is (256 << 3) | 2 = 2050, which is the varint bytes 0x80... no: 2050 encodes
                // as 0x82 0x10.
                ProtoWriter.WriteFieldHeader(256, WireType.String, writer);
                BclHelpers.WriteGuid(x, writer);
            }
        }
        {
            Guid x = value.prototypeTexture;
            if (x != Guid.Empty)
            {
                ProtoWriter.WriteFieldHeader(257, WireType.String, writer);
                BclHelpers.WriteGuid(x, writer);
            }
        }
        {
            // Zero is skipped. Because -0F == 0F in C#, a negative zero is also omitted and reads
            // back as whatever the new instance holds. NaN compares unequal to 0F, so NaN is
            // written.
            float x = value.minWidth;
            if (x != 0F)
            {
                // Floats use Fixed32: four bytes after the header, matching reader.ReadSingle on
                // the other side.
                ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            float x = value.maxWidth;
            if (x != 0F)
            {
                ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            float x = value.minHeight;
            if (x != 0F)
            {
                ProtoWriter.WriteFieldHeader(260, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            float x = value.maxHeight;
            if (x != 0F)
            {
                ProtoWriter.WriteFieldHeader(261, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            float x = value.noiseSpread;
            if (x != 0F)
            {
                ProtoWriter.WriteFieldHeader(262, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            // Colors are written as nested messages through the PersistentColor<Guid> overload. A
            // null color writes nothing, so on read the existing color object is kept.
            UnityEngine.Battlehub.SL2.PersistentColor<Guid> x = value.healthyColor;
            if (x != null)
            {
                ProtoWriter.WriteFieldHeader(264, WireType.String, writer);
                ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(x, writer);
                Write(x, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentColor<Guid> x = value.dryColor;
            if (x != null)
            {
                ProtoWriter.WriteFieldHeader(265, WireType.String, writer);
                ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(x, writer);
                Write(x, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        }
        {
            UnityEngine.DetailRenderMode x = value.renderMode;
            // GrassBillboard is treated as the default and omitted.
            if (x != UnityEngine.DetailRenderMode.GrassBillboard)
            {
                ProtoWriter.WriteFieldHeader(266, WireType.Variant, writer);
                // The enum is stored as a varint of its Int32 value, and Read casts it back.
                ProtoWriter.WriteInt32((Int32)x, writer);
            }
        }
        {
            // Only true is written. A missing tag 267 leaves usePrototypeMesh unchanged on read.
            bool x = value.usePrototypeMesh;
            if (x != false)
            {
                ProtoWriter.WriteFieldHeader(267, WireType.Variant, writer);
                ProtoWriter.WriteBoolean(x, writer);
            }
        }
    }

    /// <summary>
    /// Fills an existing PersistentDetailPrototype&lt;Guid&gt;, or creates one lazily on the first
    /// field of any tag. Fields may arrive in any order, and a repeated tag overwrites the earlier
    /// value.
    /// </summary>
    private static UnityEngine.Battlehub.SL2.PersistentDetailPrototype<Guid> Read(UnityEngine.Battlehub.SL2.PersistentDetailPrototype<Guid> value, ProtoReader reader)
    {
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            Guid newValue;
            if (num == 256)
            {
                // Each branch creates and notes the instance before reading, so
                // ProtoReader.NoteObject registers the object before any nested read can refer
                // back to it.
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                // Reads the length-delimited Guid form that BclHelpers.WriteGuid produced.
                newValue = BclHelpers.ReadGuid(reader);
                value.prototype = newValue;
            }
            else if (num == 257)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                newValue = BclHelpers.ReadGuid(reader);
                value.prototypeTexture = newValue;
            }
            else if (num == 258)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                float newValue2 = reader.ReadSingle();
                value.minWidth = newValue2;
            }
            else if (num == 259)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                float newValue2 = reader.ReadSingle();
                value.maxWidth = newValue2;
            }
            else if (num == 260)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                float newValue2 = reader.ReadSingle();
                value.minHeight = newValue2;
            }
            else if (num == 261)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                float newValue2 = reader.ReadSingle();
                value.maxHeight = newValue2;
            }
            else if (num == 262)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                float newValue2 = reader.ReadSingle();
                value.noiseSpread = newValue2;
            }
            else if (num == 264)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                // The current color is passed in, so the nested Read can fill that object instead
                // of always allocating a new one.
                UnityEngine.Battlehub.SL2.PersistentColor<Guid> oldValue = value.healthyColor;
                ProtoBuf.SubItemToken token = ProtoReader.StartSubItem(reader);
                UnityEngine.Battlehub.SL2.PersistentColor<Guid> newValue2 = Read(oldValue, reader);
                ProtoReader.EndSubItem(token, reader);
                // A null result keeps the previous color rather than clearing it.
                if (newValue2 != null)
                {
                    value.healthyColor = newValue2;
                }
            }
            else if (num == 265)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                UnityEngine.Battlehub.SL2.PersistentColor<Guid> oldValue = value.dryColor;
                ProtoBuf.SubItemToken token = ProtoReader.StartSubItem(reader);
                UnityEngine.Battlehub.SL2.PersistentColor<Guid> newValue2 = Read(oldValue, reader);
                ProtoReader.EndSubItem(token, reader);
                if (newValue2 != null)
                {
                    value.dryColor = newValue2;
                }
            }
            else if (num == 266)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                // Any Int32 from the stream is cast directly, including values with no named
                // DetailRenderMode member.
                UnityEngine.DetailRenderMode newValue2 = (UnityEngine.DetailRenderMode)reader.ReadInt32();
                value.renderMode = newValue2;
            }
            else if (num == 267)
            {
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                bool newValue2 = reader.ReadBoolean();
                value.usePrototypeMesh = newValue2;
            }
            else
            {
                // Unknown tags are skipped but still force creation of the instance, the same as
                // the known branches.
                if (value == null)
                {
                    value = new PersistentDetailPrototype<Guid>();
                    ProtoReader.NoteObject(value, reader);
                }
                reader.SkipField();
            }
        }
        // A message with no fields returns a new default instance, so callers never get null back.
        if (value == null)
        {
            value = new PersistentDetailPrototype<Guid>();
            ProtoReader.NoteObject(value, reader);
        }
        return value;
    }

    /// <summary>
    /// Writes a UnityEngine.DetailPrototype by casting it to PersistentDetailPrototype&lt;Int64&gt;
    /// and encoding that object. The tags are the same as in the Guid variant, but the two id
    /// fields are written as varints.
    /// </summary>
    private static void Write(UnityEngine.DetailPrototype value, ProtoWriter writer)
    {
        // The cast's result must be exactly PersistentDetailPrototype<Int64>. The check below
        // rejects anything else.
        PersistentDetailPrototype<Int64> __self = (PersistentDetailPrototype<Int64>)value;
        if (__self.GetType() != typeof(PersistentDetailPrototype<Int64>))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(PersistentDetailPrototype<Int64>), __self.GetType());
        }
        {
            Int64 x = __self.prototype;
            // A zero id is omitted, just as Guid.Empty is in the Guid variant.
            if (x != 0L)
            {
                // With the Variant wire type the key is 256 << 3 = 2048, which encodes as 0x80
                // 0x10. This differs from the Guid form's String key 2050 (0x82 0x10), so the two
                // encodings of tag 256 cannot be read interchangeably.
                ProtoWriter.WriteFieldHeader(256, WireType.Variant, writer);
                ProtoWriter.WriteInt64((Int64)x, writer);
            }
        }
        {
            Int64 x = __self.prototypeTexture;
            if (x != 0L)
            {
                ProtoWriter.WriteFieldHeader(257, WireType.Variant, writer);
                ProtoWriter.WriteInt64((Int64)x, writer);
            }
        }
        {
            float x = __self.minWidth;
            if (x != 0F)
            {
                ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            float x = __self.maxWidth;
            if (x != 0F)
            {
                ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            float x = __self.minHeight;
            if (x != 0F)
            {
                ProtoWriter.WriteFieldHeader(260, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            float x = __self.maxHeight;
            if (x != 0F)
            {
                ProtoWriter.WriteFieldHeader(261, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            float x = __self.noiseSpread;
            if (x != 0F)
            {
                ProtoWriter.WriteFieldHeader(262, WireType.Fixed32, writer);
                ProtoWriter.WriteSingle(x, writer);
            }
        }
        {
            // Nested colors use the Int64 overload of the color writer, and null colors are
            // skipped.
            UnityEngine.Battlehub.SL2.PersistentColor<Int64> x = __self.healthyColor;
            if (x != null)
            {
                ProtoWriter.WriteFieldHeader(264, WireType.String, writer);
                ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(x, writer);
                Write(x, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentColor<Int64> x = __self.dryColor;
            if (x != null)
            {
                ProtoWriter.WriteFieldHeader(265, WireType.String, writer);
                ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(x, writer);
                Write(x, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        }
        {
            UnityEngine.DetailRenderMode x = __self.renderMode;
            // GrassBillboard is omitted, as in the Guid writer, so both forms share the same
            // default rule.
            if (x != UnityEngine.DetailRenderMode.GrassBillboard)
            {
                ProtoWriter.WriteFieldHeader(266, WireType.Variant, writer);
                ProtoWriter.WriteInt32((Int32)x, writer);
            }
        }
        {
            bool x = __self.usePrototypeMesh;
            if (x != false)
            {
                ProtoWriter.WriteFieldHeader(267, WireType.Variant, writer);
                ProtoWriter.WriteBoolean(x, writer);
            }
        }
    }

    /// <summary>
    /// Reads into a PersistentDetailPrototype&lt;Int64&gt; obtained by casting the incoming
    /// DetailPrototype, then returns it converted back to DetailPrototype.
    /// </summary>
    private static UnityEngine.DetailPrototype Read(UnityEngine.DetailPrototype value, ProtoReader reader)
    {
        // A null value gives a null __self, and the first field then creates a fresh instance.
        UnityEngine.Battlehub.SL2.PersistentDetailPrototype<Int64> __self = (PersistentDetailPrototype<Int64>)value;
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            Int64 newValue;
            if (num == 256)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                // Reads the varint written by WriteInt64 under tag 256.
                newValue = (Int64)reader.ReadInt64();
                __self.prototype = newValue;
            }
            else if (num == 257)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                newValue = (Int64)reader.ReadInt64();
                __self.prototypeTexture = newValue;
            }
            else if (num == 258)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                float newValue2 = reader.ReadSingle();
                __self.minWidth = newValue2;
            }
            else if (num == 259)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                float newValue2 = reader.ReadSingle();
                __self.maxWidth = newValue2;
            }
            else if (num == 260)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                float newValue2 = reader.ReadSingle();
                __self.minHeight = newValue2;
            }
            else if (num == 261)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                float newValue2 = reader.ReadSingle();
                __self.maxHeight = newValue2;
            }
            else if (num == 262)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                float newValue2 = reader.ReadSingle();
                __self.noiseSpread = newValue2;
            }
            else if (num == 264)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                // The existing Int64 color is handed to the nested Read so it can be filled in
                // place.
                UnityEngine.Battlehub.SL2.PersistentColor<Int64> oldValue = __self.healthyColor;
                ProtoBuf.SubItemToken token = ProtoReader.StartSubItem(reader);
                UnityEngine.Battlehub.SL2.PersistentColor<Int64> newValue2 = Read(oldValue, reader);
                ProtoReader.EndSubItem(token, reader);
                // As in the Guid reader, a null nested result leaves the old color in place.
                if (newValue2 != null)
                {
                    __self.healthyColor = newValue2;
                }
            }
            else if (num == 265)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                UnityEngine.Battlehub.SL2.PersistentColor<Int64> oldValue = __self.dryColor;
                ProtoBuf.SubItemToken token = ProtoReader.StartSubItem(reader);
                UnityEngine.Battlehub.SL2.PersistentColor<Int64> newValue2 = Read(oldValue, reader);
                ProtoReader.EndSubItem(token, reader);
                if (newValue2 != null)
                {
                    __self.dryColor = newValue2;
                }
            }
            else if (num == 266)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                // Unchecked cast from the stream's Int32, the same as in the Guid reader.
                UnityEngine.DetailRenderMode newValue2 = (UnityEngine.DetailRenderMode)reader.ReadInt32();
                __self.renderMode = newValue2;
            }
            else if (num == 267)
            {
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                bool newValue2 = reader.ReadBoolean();
                __self.usePrototypeMesh = newValue2;
            }
            else
            {
                // Unknown tags still create and note the instance, then are skipped.
                if (__self == null)
                {
                    __self = new PersistentDetailPrototype<Int64>();
                    ProtoReader.NoteObject(__self, reader);
                }
                reader.SkipField();
            }
        }
        // An empty message still produces a new, noted instance.
        if (__self == null)
        {
            __self = new PersistentDetailPrototype<Int64>();
            ProtoReader.NoteObject(__self, reader);
        }
        // Assigning __self back to the DetailPrototype-typed variable converts it to the declared
        // return type.
        value = __self;
        return value;
    }

    /// <summary>
    /// Writes a PersistentGradient&lt;Guid&gt; as two repeated nested-message fields, color keys
    /// and alpha keys, plus an optional mode.
    /// </summary>
    private static void Write(UnityEngine.Battlehub.SL2.PersistentGradient<Guid> value, ProtoWriter writer)
    {
        if (value.GetType() != typeof(PersistentGradient<Guid>))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(PersistentGradient<Guid>), value.GetType());
        }
        {
            UnityEngine.Battlehub.SL2.PersistentGradientColorKey<Guid>[] x = value.colorKeys;
            if (x != null)
            {
                // Each element gets its own header under tag 1, so the array is a repeated field
                // with no length prefix. An empty or null array writes nothing.
                for (int i = 0; i < x.Length; i++)
                {
                    UnityEngine.Battlehub.SL2.PersistentGradientColorKey<Guid> item = x[i];
                    // Null elements are dropped. For example, colorKeys {a, null, b} writes two
                    // tag-1 entries, so the array read back has length 2 and b moves to index 1.
                    if (item != null)
                    {
                        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                        ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(item, writer);
                        Write(item, writer);
                        ProtoWriter.EndSubItem(token, writer);
                    }
                }
            }
        }
        {
            UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<Guid>[] x = value.alphaKeys;
            if (x != null)
            {
                // Alpha keys follow the same rule under tag 2: one nested message per non-null
                // element.
                for (int j = 0; j < x.Length; j++)
                {
                    UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<Guid> item = x[j];
                    if (item != null)
                    {
                        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                        ProtoBuf.SubItemToken token = ProtoWriter.StartSubItem(item, writer);
                        Write(item, writer);
                        ProtoWriter.EndSubItem(token, writer);
                    }
                }
            }
        }
        {
            UnityEngine.GradientMode x = value.mode;
            // Blend is omitted as the default. Any other mode goes under tag 258 as a varint of
            // its Int32 value.
            if (x != UnityEngine.GradientMode.Blend)
            {
                ProtoWriter.WriteFieldHeader(258, WireType.Variant, writer);
                ProtoWriter.WriteInt32((Int32)x, writer);
            }
        }
    }
}
