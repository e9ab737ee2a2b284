/*
 * Hand-written protobuf-net readers and writers for RTSLTypeModel's surrogate types, reached from
 * Serialize and Deserialize by key and from one another for nested members and subtypes. Most
 * writers first refuse any instance whose exact type differs from the parameter type, then emit
 * only members that differ from their default. Each reader loops over field headers until the
 * enclosing message ends, creates and registers the instance with ProtoReader.NoteObject when it
 * first needs one, and skips numbers it does not handle. Nested members and subtypes travel as
 * length-delimited sub-items, each StartSubItem paired with an EndSubItem around one Write or Read
 * call. A subtype arrives as a field numbered from 1025 inside its base's message, and the reader
 * converts the object read so far with ProtoReader.Merge before reading into it.
 */
using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class RTSLTypeModel : TypeModel
{
    // Colors and vectors keep one float per component, numbered from 256 in component
    // order. A zero component is left off the wire and reads back as zero.
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid> value, ProtoWriter dest)
    {
        // Comparing exact types refuses a class derived from PersistentColor<Guid>, since these
        // four fields are all this writer can emit; the GetType call also means value must not be
        // null, so callers test members for null before calling.
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid>), value.GetType());
        }
        // Each component costs a two-byte header (field 256 with the Fixed32 wire type gives tag
        // 2053, varint 0x85 0x10) plus four bytes, so red 1, green 0, blue 0, alpha 1 writes 12
        // bytes. The test treats -0f as zero and drops it, while NaN differs from zero and is
        // written.
        if (value.r != 0f)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.r, dest);
        }
        if (value.g != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.g, dest);
        }
        if (value.b != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.b, dest);
        }
        // Alpha follows the same rule, so a fully transparent color carries no alpha field and a
        // reader filling an existing color keeps that color's old alpha.
        if (value.a != 0f)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.a, dest);
        }
    }

    /// <summary>
    /// Returns value with the fields found in the stream applied; components absent from the stream
    /// keep whatever the passed color held. Deserialize key 280 and the shadow reader's effect
    /// color both come through here.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid> value, ProtoReader source)
    {
        int field;
        // ReadFieldHeader returns 0 at the end of the enclosing sub-item or stream, which ends the
        // loop; fields may arrive in any order, and a repeated number overwrites the value read
        // earlier.
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    // The color is created only when a field arrives and value is still null, so a
                    // passed instance is never replaced; NoteObject registers the new instance
                    // with the reader as soon as it exists.
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.r = source.ReadSingle();
                    break;
                case 257:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.g = source.ReadSingle();
                    break;
                case 258:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.b = source.ReadSingle();
                    break;
                case 259:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.a = source.ReadSingle();
                    break;
                // Numbers other than 256 to 259 are read past with SkipField, but still make sure
                // an instance exists, so the result matches reading a message that held only known
                // fields.
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // An empty message, which the writer produces for a color whose four components are zero,
        // still yields a new color, so this method never returns null.
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Same wire layout as the Guid color writer: a color holds no id, so the type argument changes
    /// only which surrogate class is accepted.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentColor<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentColor<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentColor<long>), value.GetType());
        }
        // Components are tested one by one, so a color of (0.5, 0, 0, 0) writes just field 256 and
        // its four-byte float, six bytes in all.
        if (value.r != 0f)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.r, dest);
        }
        if (value.g != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.g, dest);
        }
        if (value.b != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.b, dest);
        }
        if (value.a != 0f)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.a, dest);
        }
    }

    /// <summary>
    /// Same reading rules as the Guid color reader; a message from either color writer reads back
    /// with either reader, as field numbers and wire types match.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentColor<long> Read(global::UnityEngine.Battlehub.SL2.PersistentColor<long> value, ProtoReader source)
    {
        int field;
        // Fields 256 to 259 map to r, g, b and a in that order; anything else goes to the skip
        // branch.
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.r = source.ReadSingle();
                    break;
                case 257:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.g = source.ReadSingle();
                    break;
                case 258:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.b = source.ReadSingle();
                    break;
                case 259:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.a = source.ReadSingle();
                    break;
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentColor<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // Reached when the stream held no fields at all, which is how the writer encodes a color
        // with every component zero.
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentColor<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Writes x and y under 256 and 257, the first two numbers of the color layout, each dropped
    /// when it equals zero; (0, 0) produces an empty message.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid>), value.GetType());
        }
        // With x = 3 and y = 0 only the x field is written, six bytes; a reader filling an
        // existing vector then leaves its y as it was.
        if (value.x != 0f)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.x, dest);
        }
        if (value.y != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.y, dest);
        }
    }

    /// <summary>
    /// Same loop as the color readers with two known fields; a 3D vector message read here has its
    /// z, under 258, skipped.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.x = source.ReadSingle();
                    break;
                case 257:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.y = source.ReadSingle();
                    break;
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // The null check after the loop means an empty sub-item still returns a new zero vector.
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id twin of the Guid 2D vector writer with the same field numbers; the id type plays no
    /// part in the bytes.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentVector2<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentVector2<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentVector2<long>), value.GetType());
        }
        if (value.x != 0f)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.x, dest);
        }
        // y is tested separately from x, so (0, -2.5) writes only field 257.
        if (value.y != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.y, dest);
        }
    }

    /// <summary>
    /// Reads fields 256 and 257 into x and y; a passed vector is filled in place and returned as
    /// the same reference.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentVector2<long> Read(global::UnityEngine.Battlehub.SL2.PersistentVector2<long> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector2<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.x = source.ReadSingle();
                    break;
                case 257:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector2<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.y = source.ReadSingle();
                    break;
                // Any other number is consumed with SkipField, which keeps the reader aligned on
                // the next header.
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector2<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentVector2<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Three floats under 256 to 258; the bounds writer calls this for its center and extents, each
    /// inside its own sub-item.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid>), value.GetType());
        }
        if (value.x != 0f)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.x, dest);
        }
        if (value.y != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.y, dest);
        }
        // z is written only when nonzero, so extents of (1, 1, 0) send two of the three
        // components.
        if (value.z != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.z, dest);
        }
    }

    /// <summary>
    /// The bounds reader calls this with the bounds' current center or extents and fills that
    /// vector in place; called with null, it builds a new one.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.x = source.ReadSingle();
                    break;
                case 257:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.y = source.ReadSingle();
                    break;
                case 258:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.z = source.ReadSingle();
                    break;
                // Unknown numbers are skipped, so a 4D vector message read here loses its w under
                // 259.
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // An empty sub-item, which the writer produces for (0, 0, 0), gives back a new zero
        // vector.
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Same bytes as the Guid 3D vector writer; only the accepted surrogate class differs.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentVector3<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentVector3<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentVector3<long>), value.GetType());
        }
        // For (1, 2, 3) this emits three headers and three floats, 18 bytes, and the enclosing
        // sub-item adds its own header and length around them.
        if (value.x != 0f)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.x, dest);
        }
        if (value.y != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.y, dest);
        }
        if (value.z != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.z, dest);
        }
    }

    /// <summary>
    /// Fills x, y and z from 256 to 258 in whatever order they arrive and skips any other number.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentVector3<long> Read(global::UnityEngine.Battlehub.SL2.PersistentVector3<long> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.x = source.ReadSingle();
                    break;
                case 257:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.y = source.ReadSingle();
                    break;
                case 258:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.z = source.ReadSingle();
                    break;
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // Null after the loop means nothing was read; a new zero vector is created and registered
        // so the caller always gets an instance.
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentVector3<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Four floats under 256 to 259, the numbers the color writer uses for r, g, b and a, so the
    /// two layouts are alike byte for byte and differ only in which surrogate they fill.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid>), value.GetType());
        }
        if (value.x != 0f)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.x, dest);
        }
        if (value.y != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.y, dest);
        }
        if (value.z != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.z, dest);
        }
        // w uses 259; a vector (0, 0, 0, 1) writes only this field.
        if (value.w != 0f)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.w, dest);
        }
    }

    /// <summary>
    /// Reads x, y, z and w; because its numbers match the color layout, a color message read here
    /// fills x to w with r to a.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.x = source.ReadSingle();
                    break;
                case 257:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.y = source.ReadSingle();
                    break;
                case 258:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.z = source.ReadSingle();
                    break;
                case 259:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.w = source.ReadSingle();
                    break;
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // A message with no fields produces the zero vector rather than null.
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id twin of the Guid 4D vector writer; the ids of the surrounding object do not reach
    /// these bytes.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentVector4<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentVector4<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentVector4<long>), value.GetType());
        }
        if (value.x != 0f)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.x, dest);
        }
        if (value.y != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.y, dest);
        }
        if (value.z != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.z, dest);
        }
        // As with the other components, a negative zero w compares equal to 0f and is not written.
        if (value.w != 0f)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.w, dest);
        }
    }

    /// <summary>
    /// Applies fields 256 to 259 to the passed or new vector and returns it.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentVector4<long> Read(global::UnityEngine.Battlehub.SL2.PersistentVector4<long> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.x = source.ReadSingle();
                    break;
                case 257:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.y = source.ReadSingle();
                    break;
                case 258:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.z = source.ReadSingle();
                    break;
                case 259:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.w = source.ReadSingle();
                    break;
                // Skipping unknown numbers, rather than failing, lets this reader accept messages
                // that carry extra fields.
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentVector4<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    // The same layout as PersistentBounds<long>: center under 256, extents under 258.
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentBounds<global::System.Guid> value, ProtoWriter dest)
    {
        // Checks the exact type before touching members; a null center or extents is simply not
        // written.
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentBounds<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentBounds<global::System.Guid>), value.GetType());
        }
        // A non-null center at (0, 0, 0) still writes three bytes, the two-byte header for 256
        // with the length-delimited wire type and a zero length, so a reader can tell it from a
        // null center.
        if (value.center != null)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.String, dest);
            // StartSubItem receives the center itself, and its token must be closed by EndSubItem
            // before the next header, since the sub-item's length is settled when it closes.
            SubItemToken token = ProtoWriter.StartSubItem(value.center, dest);
            Write(value.center, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        // Extents use 258, leaving 257 unused; the reader below uses the same numbers.
        if (value.extents != null)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.extents, dest);
            Write(value.extents, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
    }

    /// <summary>
    /// Reads center and extents as nested vectors, filling the bounds' existing vectors when it has
    /// them.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentBounds<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentBounds<global::System.Guid> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 256:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentBounds<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        // StartSubItem limits the nested Read to the center's bytes, so its header
                        // loop stops at the end of the sub-item instead of running into the next
                        // bounds field; EndSubItem returns the reader to the bounds' own level.
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // Passing value.center makes the vector reader update the existing center
                        // in place; a center that is still null is created inside that call.
                        global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid> read = Read(value.center, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.center = read;
                        }
                    }
                    break;
                case 258:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentBounds<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // A second 258 field in the same message is applied on top of the extents
                        // read the first time, component by component.
                        global::UnityEngine.Battlehub.SL2.PersistentVector3<global::System.Guid> read = Read(value.extents, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.extents = read;
                        }
                    }
                    break;
                // Field 257 and any other number are skipped here.
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Battlehub.SL2.PersistentBounds<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // An empty bounds message still returns a new bounds, with whatever center and extents the
        // type's own initializers give.
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentBounds<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    // The fields Read(PersistentAnimationTriggers<long>) takes: four trigger names, 256-259.
    // A null name is left out.
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<global::System.Guid> value, ProtoWriter dest)
    {
        // Refuses subclasses, then writes each trigger name that is not null as a length-delimited
        // string.
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<global::System.Guid>), value.GetType());
        }
        // Each name is tested on its own, so a null normal trigger with a set pressed trigger
        // produces only field 258.
        if (value.normalTrigger != null)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.String, dest);
            ProtoWriter.WriteString(value.normalTrigger, dest);
        }
        if (value.highlightedTrigger != null)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.String, dest);
            ProtoWriter.WriteString(value.highlightedTrigger, dest);
        }
        if (value.pressedTrigger != null)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.String, dest);
            ProtoWriter.WriteString(value.pressedTrigger, dest);
        }
        if (value.disabledTrigger != null)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.String, dest);
            ProtoWriter.WriteString(value.disabledTrigger, dest);
        }
    }

    /// <summary>
    /// Reads the four names by field number into the passed or new instance; names absent from the
    /// stream keep the values the instance already had.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<global::System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<global::System.Guid> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            // The instance is made before the switch on any header, unknown ones included, which
            // has the same effect as the per-case creation in the vector readers.
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            switch (field)
            {
                case 256:
                    value.normalTrigger = source.ReadString();
                    break;
                case 257:
                    value.highlightedTrigger = source.ReadString();
                    break;
                case 258:
                    value.pressedTrigger = source.ReadString();
                    break;
                case 259:
                    value.disabledTrigger = source.ReadString();
                    break;
                default:
                    // Unknown numbers are read past so the next header lines up.
                    source.SkipField();
                    break;
            }
        }
        // A message with no fields still yields an instance, never null.
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Same layout as the Guid trigger writer; names carry no ids, so both id kinds encode alike.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long>), value.GetType());
        }
        if (value.normalTrigger != null)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.String, dest);
            ProtoWriter.WriteString(value.normalTrigger, dest);
        }
        if (value.highlightedTrigger != null)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.String, dest);
            ProtoWriter.WriteString(value.highlightedTrigger, dest);
        }
        if (value.pressedTrigger != null)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.String, dest);
            ProtoWriter.WriteString(value.pressedTrigger, dest);
        }
        // The disabled trigger goes last under 259; the wire order follows these checks, though
        // the reader accepts any order.
        if (value.disabledTrigger != null)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.String, dest);
            ProtoWriter.WriteString(value.disabledTrigger, dest);
        }
    }

    // Types that store no member of their own: Write only checks the exact type, and Read
    // skips every field and still returns an instance.
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<global::System.Guid> value, ProtoWriter dest)
    {
        // Whether the instance passes or not, this method adds nothing to dest; a caller that
        // opened a sub-item for it gets an empty one.
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// A passed click event is returned as the same reference, so any state it held is kept; with
    /// null, a new one is made and noted.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<global::System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<global::System.Guid> value, ProtoReader source)
    {
        // The header number is not kept because every field takes the same SkipField path, which
        // works from the wire type of the header just read.
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        // NoteObject runs at most once per call, because both the loop and this check test for
        // null first.
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A dropdown is one of the selectable subtypes, read by the selectable reader under 1027; here
    /// only its exact class is accepted.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Under 1027 the selectable reader passes the object it has just converted through Merge, and
    /// this method hands that same object back after reading past the dropdown body.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            // SkipField uses the wire type of the header just read, so varints, fixed-size values
            // and nested items are all passed over correctly.
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Same single check for the long-id dropdown; no header or value is written.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long>), value.GetType());
        }
    }

    /// <summary>
    /// Returns the selectable the long selectable reader already converted to a dropdown; the
    /// dropdown body does not change it.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A matching instance gives no bytes; the caller's sub-item header and length are the only
    /// trace it leaves.
    /// </summary>
    private static void Write(global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// A passed instance comes back as the same reference, so the caller can assign the result
    /// without losing anything set before.
    /// </summary>
    private static global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<global::System.Guid> Read(global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// The long MonoBehaviour writer calls this inside the 1026 sub-item; with no field written,
    /// that sub-item is a two-byte header (tag 8210, varint 0x92 0x40) plus a zero length, three
    /// bytes.
    /// </summary>
    private static void Write(global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long>), value.GetType());
        }
    }

    /// <summary>
    /// Whatever bytes sit inside the body are read past; none reaches the instance.
    /// </summary>
    private static global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long> Read(global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A class derived from the camera surrogate is refused here rather than written as a plain
    /// camera.
    /// </summary>
    private static void Write(global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Each call with null creates its own instance, so two empty bodies read separately give two
    /// distinct objects.
    /// </summary>
    private static global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<global::System.Guid> Read(global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Called by the long MonoBehaviour writer inside sub-item 1028, which therefore has an empty
    /// body.
    /// </summary>
    private static void Write(global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long>), value.GetType());
        }
    }

    /// <summary>
    /// Reads past the camera body; the result is never null.
    /// </summary>
    private static global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long> Read(global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 298 sends a Guid alpha key here; the type test is all it does, so the key's
    /// message body is empty.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// The gradient reader calls this with null for every field-2 sub-item, so each of those calls
    /// makes and notes a fresh key, even for an empty sub-item.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 408 reaches this writer for a long-id alpha key.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long>), value.GetType());
        }
    }

    /// <summary>
    /// The long gradient reader calls this once per field-2 sub-item; three alpha key items give
    /// three new keys.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long> Read(global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 300 reaches this writer; a subclass of the color key surrogate is refused.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Each field-1 sub-item of a gradient comes here with a null value, so the key handed back to
    /// the gradient reader is always new.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 409 reaches this writer for long-id color keys.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long>), value.GetType());
        }
    }

    /// <summary>
    /// The long gradient reader appends the key returned here to its list for every field-1 item.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long> Read(global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Only an instance whose runtime type is exactly PersistentLineRenderer&lt;Guid&gt; gets past;
    /// the method then returns without writing.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// With a null value and an empty body, the check after the loop still creates and notes a line
    /// renderer surrogate.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id counterpart; a subclass is refused with ThrowUnexpectedSubtype.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long>), value.GetType());
        }
    }

    /// <summary>
    /// A passed renderer is returned as the same reference after its body is read past.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long> Read(global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentLineRenderer<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A matching palette contributes no bytes; a derived class is refused.
    /// </summary>
    private static void Write(global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Returns the same palette it was given, so state set before the call is kept.
    /// </summary>
    private static global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<global::System.Guid> Read(global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Called inside sub-item 1042 by the long MonoBehaviour writer, which therefore writes a
    /// header and a zero length for a palette.
    /// </summary>
    private static void Write(global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long>), value.GetType());
        }
    }

    /// <summary>
    /// Reads the palette body field by field until the sub-item ends.
    /// </summary>
    private static global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long> Read(global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 308 comes here; nothing follows the type check, so the navigation's message
    /// body is empty.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// The selectable reader passes its current navigation under field 271 and keeps the result; as
    /// the body is read past, that result is the object passed in, or a new one when the selectable
    /// had none.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<global::System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 413 reaches this writer.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<long>), value.GetType());
        }
    }

    /// <summary>
    /// The long selectable reader uses this for field 271 in the same way.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A mesh surrogate writes an empty body once its exact type is confirmed.
    /// </summary>
    private static void Write(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// The mesh body is consumed without storing anything, and the passed or new mesh is returned.
    /// </summary>
    private static global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<global::System.Guid> Read(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Called inside sub-item 1043 of the long MonoBehaviour writer.
    /// </summary>
    private static void Write(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long>), value.GetType());
        }
    }

    /// <summary>
    /// NoteObject is called only when the method creates the mesh itself, never for a passed one.
    /// </summary>
    private static global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long> Read(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Refuses any subclass of the poly shape surrogate; a matching one adds nothing to dest.
    /// </summary>
    private static void Write(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Returns a poly shape after reading past the body, creating one only when none was passed.
    /// </summary>
    private static global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<global::System.Guid> Read(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Called inside sub-item 1044 of the long MonoBehaviour writer.
    /// </summary>
    private static void Write(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long>), value.GetType());
        }
    }

    /// <summary>
    /// The returned shape is the passed one whenever a value was given.
    /// </summary>
    private static global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long> Read(global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 332 reaches this writer; its body is empty once the type check passes.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Deserialize key 332 comes here; with a null value it creates the curve, otherwise it returns
    /// the one passed.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 425 reaches this writer.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<long>), value.GetType());
        }
    }

    /// <summary>
    /// Deserialize key 425 comes here, with the same handling of null and passed values as the Guid
    /// curve reader.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<long> Read(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentParticleSystemNestedMinMaxCurve<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A particle renderer surrogate of exactly this type writes nothing; any other runtime type
    /// throws.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Consumes the body; fields of any wire type are passed over by SkipField.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id counterpart with the same single check.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long>), value.GetType());
        }
    }

    /// <summary>
    /// Returns the passed renderer or one made and noted here.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long> Read(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentParticleSystemRenderer<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Only the exact include surrogate passes, and it adds no bytes.
    /// </summary>
    private static void Write(global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// The result is the passed include or a new one, after the body is read past.
    /// </summary>
    private static global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<global::System.Guid> Read(global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Called inside sub-item 1041 of the long MonoBehaviour writer.
    /// </summary>
    private static void Write(global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long>), value.GetType());
        }
    }

    /// <summary>
    /// A present but empty 1041 sub-item ends the loop at once and goes straight to the final null
    /// check.
    /// </summary>
    private static global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long> Read(global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A matching runtime animation adds nothing; a derived one throws.
    /// </summary>
    private static void Write(global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// The body is read past, so returning the passed instance keeps its state.
    /// </summary>
    private static global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<global::System.Guid> Read(global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Called inside sub-item 1040 of the long MonoBehaviour writer.
    /// </summary>
    private static void Write(global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long>), value.GetType());
        }
    }

    /// <summary>
    /// Returns the passed animation or a new, noted one.
    /// </summary>
    private static global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long> Read(global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Only the exact scrollbar surrogate passes, and it writes no fields.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Under 1028 the selectable reader passes the object it converted through Merge; that object
    /// comes back unchanged.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id scrollbar, with the same single check.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long>), value.GetType());
        }
    }

    /// <summary>
    /// The long selectable reader uses this under 1028.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A sprite renderer of exactly this surrogate type writes an empty body.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Reads past the body and returns the passed renderer, if any.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id counterpart, refusing subclasses.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long>), value.GetType());
        }
    }

    /// <summary>
    /// Creates and notes a sprite renderer only when called with null.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long> Read(global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentSpriteRenderer<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 364 comes here; the sprite state body is empty.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Reached from the selectable reader's field 274 and from Deserialize key 364; in both, a
    /// passed sprite state is returned unchanged after its body is skipped.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<global::System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Serialize key 441 comes here.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<long>), value.GetType());
        }
    }

    /// <summary>
    /// Reached from the long selectable reader's field 274 and from Deserialize key 441.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A font asset surrogate of this exact type passes and writes nothing.
    /// </summary>
    private static void Write(global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Reads past the font asset body and returns the passed or new instance.
    /// </summary>
    private static global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid> Read(global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id counterpart with the same check.
    /// </summary>
    private static void Write(global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long>), value.GetType());
        }
    }

    /// <summary>
    /// A null value leads to a new, noted font asset even when the body holds no fields.
    /// </summary>
    private static global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long> Read(global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::TMPro.Battlehub.SL2.PersistentTMP_FontAsset<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Only the exact sprite asset surrogate passes; no fields follow.
    /// </summary>
    private static void Write(global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// The sprite asset body is consumed without any effect on the instance.
    /// </summary>
    private static global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid> Read(global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id counterpart of the sprite asset writer.
    /// </summary>
    private static void Write(global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long>), value.GetType());
        }
    }

    /// <summary>
    /// Returns the passed sprite asset or one created here.
    /// </summary>
    private static global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long> Read(global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::TMPro.Battlehub.SL2.PersistentTMP_SpriteAsset<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A brush source of exactly this type passes with no bytes written.
    /// </summary>
    private static void Write(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Reads past the brush source body and returns an instance.
    /// </summary>
    private static global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<global::System.Guid> Read(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Called inside sub-item 1045 of the long MonoBehaviour writer.
    /// </summary>
    private static void Write(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long>), value.GetType());
        }
    }

    /// <summary>
    /// Returns the passed brush source unchanged, or a new one.
    /// </summary>
    private static global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long> Read(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// The exact toggle surrogate passes; nothing is written.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Under 1026 the selectable reader passes the object converted through Merge, and it comes
    /// back unchanged.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id toggle, with the same check.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long>), value.GetType());
        }
    }

    /// <summary>
    /// The long selectable reader uses this under 1026.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// A UI behaviour of exactly this type passes with an empty body; every surrogate derived from
    /// it is refused.
    /// </summary>
    private static void Write(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<global::System.Guid> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Reads past the body and returns the passed or new UI behaviour.
    /// </summary>
    private static global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<global::System.Guid> Read(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Called inside sub-item 1039 of the long MonoBehaviour writer; a surrogate derived from
    /// PersistentUIBehaviour&lt;long&gt; reaches that branch and is then refused here.
    /// </summary>
    private static void Write(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long>), value.GetType());
        }
    }

    /// <summary>
    /// Returns the passed UI behaviour after its body is read past.
    /// </summary>
    private static global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long> Read(global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    // The layout Read(PersistentTerrainToolState<Guid>) takes: sizes and spacings as floats,
    // the grid and height map as repeated floats (one header per value, as the reader's
    // unpacked form), and the cutout texture id under 266.
    private static void Write(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<global::System.Guid> value, ProtoWriter dest)
    {
        // Refuses subclasses first; the field numbers below are the ProtoMember numbers on the
        // class, so 256, 260 and 263 never appear for this type.
        if (value.GetType() != typeof(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<global::System.Guid>), value.GetType());
        }
        // Each scalar is six bytes when present and absent when zero, so a reader filling an
        // existing tool state keeps its old value for any size or spacing saved as zero.
        if (value.Height != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.Height, dest);
        }
        if (value.ZSize != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.ZSize, dest);
        }
        if (value.XSize != 0f)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.XSize, dest);
        }
        if (value.ZSpacing != 0f)
        {
            ProtoWriter.WriteFieldHeader(261, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.ZSpacing, dest);
        }
        if (value.XSpacing != 0f)
        {
            ProtoWriter.WriteFieldHeader(262, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.XSpacing, dest);
        }
        // Array values are written one header per float, zeros included, so length and positions
        // survive; a 3 by 3 grid of nine floats costs 9 × (2-byte header + 4 bytes) = 54 bytes.
        if (value.Grid != null)
        {
            foreach (float item in value.Grid)
            {
                ProtoWriter.WriteFieldHeader(264, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(item, dest);
            }
        }
        // A null array and an empty array both write nothing, so the two look alike on the wire.
        if (value.HeightMap != null)
        {
            foreach (float item in value.HeightMap)
            {
                ProtoWriter.WriteFieldHeader(265, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(item, dest);
            }
        }
        // The cutout texture id is a Guid written by BclHelpers.WriteGuid as a length-delimited
        // item, and left out at its default.
        if (value.CutoutTexture != global::System.Guid.Empty)
        {
            ProtoWriter.WriteFieldHeader(266, WireType.String, dest);
            BclHelpers.WriteGuid(value.CutoutTexture, dest);
        }
    }

    // The layout Read(PersistentTerrainToolState<long>) takes: as the Guid writer, with the
    // cutout texture id as a varint under 266.
    private static void Write(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> value, ProtoWriter dest)
    {
        // Same numbers as the Guid writer; only field 266 changes wire type, so Guid-id and
        // long-id streams of this type are not interchangeable.
        if (value.GetType() != typeof(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long>), value.GetType());
        }
        if (value.Height != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.Height, dest);
        }
        if (value.ZSize != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.ZSize, dest);
        }
        if (value.XSize != 0f)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.XSize, dest);
        }
        if (value.ZSpacing != 0f)
        {
            ProtoWriter.WriteFieldHeader(261, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.ZSpacing, dest);
        }
        if (value.XSpacing != 0f)
        {
            ProtoWriter.WriteFieldHeader(262, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.XSpacing, dest);
        }
        // As in the Guid writer, every grid element is written, so an all-zero grid still costs
        // six bytes per value.
        if (value.Grid != null)
        {
            foreach (float item in value.Grid)
            {
                ProtoWriter.WriteFieldHeader(264, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(item, dest);
            }
        }
        // The height map follows under 265 with the same one-header-per-value form.
        if (value.HeightMap != null)
        {
            foreach (float item in value.HeightMap)
            {
                ProtoWriter.WriteFieldHeader(265, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(item, dest);
            }
        }
        // A long id is a varint: id 300 costs the two-byte header for 266 plus two bytes (0xAC
        // 0x02), while a negative id takes ten bytes, as WriteInt64 writes plain two's-complement
        // varints.
        if (value.CutoutTexture != 0L)
        {
            ProtoWriter.WriteFieldHeader(266, WireType.Variant, dest);
            ProtoWriter.WriteInt64(value.CutoutTexture, dest);
        }
    }

    // The counterpart of Write(PersistentShadow<Guid>) and of Read(PersistentShadow<long>):
    // color 262, distance 263, useGraphicAlpha 264, and the outline subtype under 1025.
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<global::System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<global::System.Guid> value, ProtoReader source)
    {
        // The returned object can be a different instance from the one passed, since field 1025
        // converts it to an outline, so callers keep the return value rather than the argument.
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 262:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        // The effect color is a nested color message read into value.effectColor,
                        // so an existing color is updated component by component.
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        global::UnityEngine.Battlehub.SL2.PersistentColor<global::System.Guid> read = Read(value.effectColor, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.effectColor = read;
                        }
                    }
                    break;
                case 263:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        // effectDistance is a nested 2D vector read into the existing one, so a
                        // distance written as (2, 0) leaves the target's y as it already was.
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        global::UnityEngine.Battlehub.SL2.PersistentVector2<global::System.Guid> read = Read(value.effectDistance, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.effectDistance = read;
                        }
                    }
                    break;
                case 264:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    // useGraphicAlpha is a varint boolean; when the field is absent the current
                    // flag stays.
                    value.useGraphicAlpha = source.ReadBoolean();
                    break;
                case 1025:
                    // A shadow read so far becomes an outline, keeping what was read through Merge.
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<global::System.Guid>))
                    {
                        // NoteObject registers the new outline before Merge copies the shadow's
                        // data into it; Merge returns the outline, which replaces value.
                        global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<global::System.Guid> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<global::System.Guid>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<global::System.Guid>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        // The outline's own fields sit inside the 1025 sub-item; when value is
                        // still null here, the cast passes null on and the outline reader receives
                        // no instance.
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // Assigning the result back means shadow fields arriving after 1025, such
                        // as 264, land on the outline.
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentOutline<global::System.Guid>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // An empty message gives a plain shadow, never an outline, since only field 1025 changes
        // the type.
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentShadow<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    // The counterpart of Write(PersistentGraphicRaycaster<long>): ignoreReversedGraphics 261 and
    // blockingObjects 262.
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long> value, ProtoReader source)
    {
        // The instance is created before the switch for any header, then fields 261 and 262 are
        // applied; other numbers are read past.
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long>();
                ProtoReader.NoteObject(value, source);
            }
            switch (field)
            {
                case 261:
                    // ignoreReversedGraphics is a varint boolean; when absent, the current value
                    // stays.
                    value.ignoreReversedGraphics = source.ReadBoolean();
                    break;
                case 262:
                    // The enum is read as an Int32 varint and cast without a range check, so a
                    // number naming no BlockingObjects member is stored unchanged.
                    value.blockingObjects = (global::UnityEngine.UI.GraphicRaycaster.BlockingObjects)source.ReadInt32();
                    break;
                default:
                    source.SkipField();
                    break;
            }
        }
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentGraphicRaycaster<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    // The root of the event surrogates. It stores nothing of its own; a PersistentUnityEvent
    // (and so a button's click event) goes under 1025, and for Guid ids the toggle event under
    // 1026. Any other event subtype has no writer in this model and is rejected.
    private static void Write(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<global::System.Guid> value, ProtoWriter dest)
    {
        // Writes only the subtype block: a PersistentUnityEvent goes into sub-item 1025 and a
        // toggle event into 1026, the first matching check winning, while an exact
        // PersistentUnityEventBase<Guid> writes no bytes.
        if (value is global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<global::System.Guid> unityEvent)
        {
            ProtoWriter.WriteFieldHeader(1025, WireType.String, dest);
            // StartSubItem is given null here, where member writers pass the member object; either
            // way the token must be closed by EndSubItem before the next header.
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(unityEvent, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<global::System.Guid> toggleEvent)
        {
            ProtoWriter.WriteFieldHeader(1026, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(toggleEvent, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value.GetType() != typeof(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<global::System.Guid>))
        {
            // Any event that matched neither branch and is not the exact base type is refused
            // here.
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Reads the subtype block the event base writer produced and returns the event in its most
    /// specific known form, which may be a new instance.
    /// </summary>
    private static global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<global::System.Guid> Read(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<global::System.Guid> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 1025:
                    // An instance of another event type has its data moved into a new
                    // PersistentUnityEvent through Merge, and that object replaces value before
                    // the sub-item is read.
                    if (value != null && !(value is global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<global::System.Guid>))
                    {
                        global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<global::System.Guid> created = new global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<global::System.Guid>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<global::System.Guid>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // The cast works for a null value, an existing PersistentUnityEvent and
                        // the merged result; the returned event becomes value, so any later field
                        // acts on it.
                        value = Read((global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<global::System.Guid>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                case 1026:
                    // Same conversion for the toggle event under 1026; an event already converted
                    // under 1025 is converted again if a 1026 field follows.
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<global::System.Guid>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<global::System.Guid> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<global::System.Guid>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<global::System.Guid>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<global::System.Guid>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                // Any field other than the two subtype numbers is skipped, leaving a plain base
                // event.
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // With no fields at all, the result is an exact PersistentUnityEventBase<Guid>, the type
        // the writer accepts for an empty message.
        if (value == null)
        {
            value = new global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// The long-id event base has no 1026 branch, so an event that is neither a
    /// PersistentUnityEvent&lt;long&gt; nor the exact base type is refused.
    /// </summary>
    private static void Write(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<long> value, ProtoWriter dest)
    {
        if (value is global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long> unityEvent)
        {
            ProtoWriter.WriteFieldHeader(1025, WireType.String, dest);
            // The nested PersistentUnityEvent writer runs inside the sub-item, so its fields get
            // their own length prefix under 1025.
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(unityEvent, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value.GetType() != typeof(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<long>), value.GetType());
        }
    }

    /// <summary>
    /// Reads the long event base: field 1025 turns the result into a
    /// PersistentUnityEvent&lt;long&gt;, and other fields are skipped.
    /// </summary>
    private static global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<long> Read(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<long> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 1025:
                    // An instance that is not yet a PersistentUnityEvent<long> is replaced by a
                    // new one carrying its data through Merge; a null value skips this, and the
                    // cast passes null to the event reader.
                    if (value != null && !(value is global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long>))
                    {
                        global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long> created = new global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<long>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        value = Read((global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                // There is no 1026 case here, so a 1026 block falls to this skip branch.
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // An empty message yields a plain long event base.
        if (value == null)
        {
            value = new global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEventBase<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    // The counterparts of Read(PersistentTMP_StyleSheet<Guid>) and Write(PersistentTexture3D<Guid>),
    // types that store nothing.
    private static void Write(global::TMPro.Battlehub.SL2.PersistentTMP_StyleSheet<global::System.Guid> value, ProtoWriter dest)
    {
        // Serialize key 264 sends a Guid style sheet value here; only the exact type passes.
        if (value.GetType() != typeof(global::TMPro.Battlehub.SL2.PersistentTMP_StyleSheet<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::TMPro.Battlehub.SL2.PersistentTMP_StyleSheet<global::System.Guid>), value.GetType());
        }
    }

    /// <summary>
    /// Deserialize key 264 sends a PersistentTexture3D&lt;Guid&gt; here with the caller's instance,
    /// and that same instance comes back since the body is only read past.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentTexture3D<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentTexture3D<global::System.Guid> value, ProtoReader source)
    {
        while (source.ReadFieldHeader() > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentTexture3D<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            source.SkipField();
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentTexture3D<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    // The counterpart of Read(VertexGradient): the gradient goes through its long-id surrogate, and
    // the four corner colors are sub-items 256 to 259.
    private static void Write(global::TMPro.VertexGradient value, ProtoWriter dest)
    {
        // The conversion from the engine struct must yield exactly a
        // PersistentVertexGradient<long>; a derived result would reach ThrowUnexpectedSubtype even
        // though the caller passed a plain struct.
        global::TMPro.Battlehub.SL2.PersistentVertexGradient<long> obj = value;
        if (obj.GetType() != typeof(global::TMPro.Battlehub.SL2.PersistentVertexGradient<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::TMPro.Battlehub.SL2.PersistentVertexGradient<long>), obj.GetType());
        }
        // A null corner is left out entirely, while a present corner always writes its header and
        // a length, even when its own writer emits no fields.
        if (obj.topLeft != null)
        {
            ProtoWriter.WriteFieldHeader(256, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(obj.topLeft, dest);
            Write(obj.topLeft, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (obj.topRight != null)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(obj.topRight, dest);
            Write(obj.topRight, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (obj.bottomLeft != null)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(obj.bottomLeft, dest);
            Write(obj.bottomLeft, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        // bottomRight under 259 is the last corner; changing any of these numbers needs the same
        // change in the VertexGradient reader.
        if (obj.bottomRight != null)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(obj.bottomRight, dest);
            Write(obj.bottomRight, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
    }

    // The counterparts of the gradient writers: one key sub-item per header, color keys under 1 and
    // alpha keys under 2, added after the keys the gradient holds, and the mode under 258.
    private static global::UnityEngine.Battlehub.SL2.PersistentGradient<global::System.Guid> Read(global::UnityEngine.Battlehub.SL2.PersistentGradient<global::System.Guid> value, ProtoReader source)
    {
        // The gradient is created on the first header of any kind, before the switch, so the key
        // and mode cases need no null check of their own.
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentGradient<global::System.Guid>();
                ProtoReader.NoteObject(value, source);
            }
            switch (field)
            {
                case 1:
                    {
                        // The list starts with the keys already on the gradient, so reading into a
                        // gradient with two color keys from a stream holding three leaves five.
                        global::System.Collections.Generic.List<global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid>> list = new global::System.Collections.Generic.List<global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid>>();
                        if (value.colorKeys != null)
                        {
                            list.AddRange(value.colorKeys);
                        }
                        // TryReadFieldHeader(1) consumes the next header only when it is field 1,
                        // so a run of consecutive keys is read in one pass; a run that resumes
                        // after another field enters this case again and appends to the array
                        // built so far.
                        do
                        {
                            SubItemToken token = ProtoReader.StartSubItem(source);
                            // Each key sub-item is read from a null target, so every key added
                            // from the stream is a new object.
                            list.Add(Read((global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<global::System.Guid>)null, source));
                            ProtoReader.EndSubItem(token, source);
                        }
                        while (source.TryReadFieldHeader(1));
                        // The array is rebuilt from the list each time this case runs, so the
                        // gradient never holds the list itself.
                        value.colorKeys = list.ToArray();
                    }
                    break;
                case 2:
                    {
                        global::System.Collections.Generic.List<global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid>> list = new global::System.Collections.Generic.List<global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid>>();
                        if (value.alphaKeys != null)
                        {
                            list.AddRange(value.alphaKeys);
                        }
                        do
                        {
                            SubItemToken token = ProtoReader.StartSubItem(source);
                            list.Add(Read((global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<global::System.Guid>)null, source));
                            ProtoReader.EndSubItem(token, source);
                        }
                        while (source.TryReadFieldHeader(2));
                        value.alphaKeys = list.ToArray();
                    }
                    break;
                case 258:
                    // Mode is a varint cast to GradientMode without a range check.
                    value.mode = (global::UnityEngine.GradientMode)source.ReadInt32();
                    break;
                default:
                    // Other numbers are read past without touching the keys or mode.
                    source.SkipField();
                    break;
            }
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentGradient<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id twin of the Guid gradient reader, with the same numbers 1, 2 and 258.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentGradient<long> Read(global::UnityEngine.Battlehub.SL2.PersistentGradient<long> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            if (value == null)
            {
                value = new global::UnityEngine.Battlehub.SL2.PersistentGradient<long>();
                ProtoReader.NoteObject(value, source);
            }
            switch (field)
            {
                case 1:
                    {
                        global::System.Collections.Generic.List<global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long>> list = new global::System.Collections.Generic.List<global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long>>();
                        if (value.colorKeys != null)
                        {
                            list.AddRange(value.colorKeys);
                        }
                        do
                        {
                            SubItemToken token = ProtoReader.StartSubItem(source);
                            // As in the Guid reader, each color key is read from null and added
                            // after the keys the gradient already had.
                            list.Add(Read((global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long>)null, source));
                            ProtoReader.EndSubItem(token, source);
                        }
                        while (source.TryReadFieldHeader(1));
                        value.colorKeys = list.ToArray();
                    }
                    break;
                case 2:
                    {
                        global::System.Collections.Generic.List<global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long>> list = new global::System.Collections.Generic.List<global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long>>();
                        if (value.alphaKeys != null)
                        {
                            list.AddRange(value.alphaKeys);
                        }
                        // Alpha keys under 2 use the same loop; three alpha key sub-items in a row
                        // are read in one pass through this case.
                        do
                        {
                            SubItemToken token = ProtoReader.StartSubItem(source);
                            list.Add(Read((global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long>)null, source));
                            ProtoReader.EndSubItem(token, source);
                        }
                        while (source.TryReadFieldHeader(2));
                        value.alphaKeys = list.ToArray();
                    }
                    break;
                case 258:
                    // Mode arrives as an Int32 varint and is cast straight to GradientMode.
                    value.mode = (global::UnityEngine.GradientMode)source.ReadInt32();
                    break;
                default:
                    source.SkipField();
                    break;
            }
        }
        if (value == null)
        {
            value = new global::UnityEngine.Battlehub.SL2.PersistentGradient<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    // The counterparts of the selectable writers: the button, toggle, dropdown or scrollbar under
    // 1025 to 1028, and the shared fields 271 to 278.
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid> value, ProtoReader source)
    {
        // Shared fields may come before or after the subtype block: those read before it are
        // carried to the new object by Merge, and those after it are set on the converted object
        // directly.
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 1025:
                    // A selectable read so far is not yet a button, so a new button takes its data
                    // through Merge and replaces value; an existing button is kept and read into
                    // directly.
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentButton<global::System.Guid>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentButton<global::System.Guid> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentButton<global::System.Guid>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // The button's own fields are read inside the 1025 sub-item by the button
                        // reader, which receives the converted object.
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentButton<global::System.Guid>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                case 1026:
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid>();
                        // 1026 produces a toggle the same way; the toggle reader only reads past
                        // its body, so the toggle holds what Merge carried over plus the shared
                        // fields.
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<global::System.Guid>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                case 1027:
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid>))
                    {
                        // 1027 converts to a dropdown the same way, and the dropdown reader also
                        // reads past its body.
                        global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<global::System.Guid>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                case 1028:
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid>))
                    {
                        // 1028 converts to a scrollbar, whose reader likewise reads past its body.
                        global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<global::System.Guid>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                case 271:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // As the navigation reader reads past every field, this keeps an existing
                        // navigation object or, when the field is null, installs a new one.
                        global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<global::System.Guid> read = Read(value.navigation, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.navigation = read;
                        }
                    }
                    break;
                case 272:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    // The transition enum arrives as an Int32 varint and is cast without a range
                    // check.
                    value.transition = (global::UnityEngine.UI.Selectable.Transition)source.ReadInt32();
                    break;
                case 273:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // colors is a nested color block, read into the existing one and assigned
                        // back.
                        global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<global::System.Guid> read = Read(value.colors, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.colors = read;
                        }
                    }
                    break;
                case 274:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // spriteState goes through the sprite state reader, which reads past its
                        // body, so this field only makes sure a sprite state object exists.
                        global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<global::System.Guid> read = Read(value.spriteState, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.spriteState = read;
                        }
                    }
                    break;
                case 275:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // Animation triggers are read into the existing triggers object, so names
                        // absent from this sub-item keep their current values.
                        global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<global::System.Guid> read = Read(value.animationTriggers, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.animationTriggers = read;
                        }
                    }
                    break;
                case 276:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    // Guid ids for targetGraphic and image are read with BclHelpers.ReadGuid; the
                    // long reader below reads the same fields as varints, so the two layouts
                    // differ at 276 and 278.
                    value.targetGraphic = BclHelpers.ReadGuid(source);
                    break;
                case 277:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    // interactable is a varint boolean; if absent, the current flag stays.
                    value.interactable = source.ReadBoolean();
                    break;
                case 278:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.image = BclHelpers.ReadGuid(source);
                    break;
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
                        ProtoReader.NoteObject(value, source);
                    }
                    // Unknown numbers, including subtype numbers past 1028, are read past and
                    // leave the selectable's type as it is.
                    source.SkipField();
                    break;
            }
        }
        // A message with no fields yields an exact PersistentSelectable<Guid>.
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<global::System.Guid>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    /// <summary>
    /// Long-id twin of the Guid selectable reader, with the same subtype numbers 1025 to 1028 and
    /// shared fields 271 to 278.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long> value, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 1025:
                    // A non-button instance is copied into a new PersistentButton<long> by Merge
                    // before its sub-item is read; with value null the cast passes null and the
                    // button reader gets no instance.
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentButton<long>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentButton<long> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentButton<long>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentButton<long>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                case 1026:
                    // Toggle under 1026: because the long toggle reader reads past its body, the
                    // toggle keeps only what Merge copied and what the shared fields set.
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentToggle<long>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                case 1027:
                    // Dropdown under 1027, converted the same way.
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentDropdown<long>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                case 1028:
                    // Scrollbar under 1028, converted the same way.
                    if (value != null && !(value is global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long>();
                        ProtoReader.NoteObject(created, source);
                        value = (global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>)ProtoReader.Merge(source, value, created);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        value = Read((global::UnityEngine.UI.Battlehub.SL2.PersistentScrollbar<long>)value, source);
                        ProtoReader.EndSubItem(token, source);
                    }
                    break;
                case 271:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        // The navigation reader fills or creates the navigation object, and its
                        // result replaces the field.
                        global::UnityEngine.UI.Battlehub.SL2.PersistentNavigation<long> read = Read(value.navigation, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.navigation = read;
                        }
                    }
                    break;
                case 272:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    // The transition is cast from an Int32 varint without a range check.
                    value.transition = (global::UnityEngine.UI.Selectable.Transition)source.ReadInt32();
                    break;
                case 273:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> read = Read(value.colors, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.colors = read;
                        }
                    }
                    break;
                case 274:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        global::UnityEngine.UI.Battlehub.SL2.PersistentSpriteState<long> read = Read(value.spriteState, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.spriteState = read;
                        }
                    }
                    break;
                case 275:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    {
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long> read = Read(value.animationTriggers, source);
                        ProtoReader.EndSubItem(token, source);
                        if (read != null)
                        {
                            value.animationTriggers = read;
                        }
                    }
                    break;
                case 276:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    // targetGraphic is a varint long id here; an explicit 0 in the stream sets the
                    // id to 0, while an absent field leaves the current id.
                    value.targetGraphic = source.ReadInt64();
                    break;
                case 277:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    value.interactable = source.ReadBoolean();
                    break;
                case 278:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    // image, like targetGraphic, is a long id read as a varint.
                    value.image = source.ReadInt64();
                    break;
                default:
                    if (value == null)
                    {
                        value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
                        ProtoReader.NoteObject(value, source);
                    }
                    source.SkipField();
                    break;
            }
        }
        // An empty message yields an exact PersistentSelectable<long>.
        if (value == null)
        {
            value = new global::UnityEngine.UI.Battlehub.SL2.PersistentSelectable<long>();
            ProtoReader.NoteObject(value, source);
        }
        return value;
    }

    // The counterpart of Read(PersistentMonoBehaviour<long>), with the subtype numbers of
    // Write(PersistentMonoBehaviour<Guid>).
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long> value, ProtoWriter dest)
    {
        // Writes only the subtype block of the concrete behaviour: each branch opens a sub-item
        // under that subtype's number and calls its writer, the checks running top to bottom with
        // the first match winning. An exact PersistentMonoBehaviour<long> writes no bytes.
        if (value is global::Battlehub.RTCommon.Battlehub.SL2.PersistentExposeToEditor<long> exposeToEditor)
        {
            // 1026 for expose-to-editor; as its writer emits no fields, this branch yields a
            // header and a zero length, three bytes.
            ProtoWriter.WriteFieldHeader(1026, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(exposeToEditor, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::Battlehub.RTEditor.Battlehub.SL2.PersistentGameViewCamera<long> gameViewCamera)
        {
            // 1028 for the game view camera; no branch here writes 1025 or 1027.
            ProtoWriter.WriteFieldHeader(1028, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(gameViewCamera, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::UnityEngine.EventSystems.Battlehub.SL2.PersistentUIBehaviour<long> uiBehaviour)
        {
            // 1039 for a UI behaviour; no branch uses the numbers between 1028 and 1039.
            ProtoWriter.WriteFieldHeader(1039, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(uiBehaviour, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::Battlehub.RTEditor.Battlehub.SL2.PersistentRuntimeAnimation<long> runtimeAnimation)
        {
            // 1040 for the runtime animation.
            ProtoWriter.WriteFieldHeader(1040, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(runtimeAnimation, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::Battlehub.RTSL.Battlehub.SL2.PersistentRTSLInclude<long> rtslInclude)
        {
            // 1041 for PersistentRTSLInclude<long>.
            ProtoWriter.WriteFieldHeader(1041, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(rtslInclude, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::Battlehub.RTBuilder.Battlehub.SL2.PersistentMaterialPalette<long> materialPalette)
        {
            // 1042 for the material palette.
            ProtoWriter.WriteFieldHeader(1042, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(materialPalette, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBMesh<long> pbMesh)
        {
            // 1043 for the mesh.
            ProtoWriter.WriteFieldHeader(1043, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(pbMesh, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::Battlehub.ProBuilderIntegration.Battlehub.SL2.PersistentPBPolyShape<long> pbPolyShape)
        {
            // 1044 for the poly shape.
            ProtoWriter.WriteFieldHeader(1044, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(pbPolyShape, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainBrushSource<long> terrainBrushSource)
        {
            // 1045 for the terrain brush source.
            ProtoWriter.WriteFieldHeader(1045, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(terrainBrushSource, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value is global::Battlehub.RTTerrain.Battlehub.SL2.PersistentTerrainToolState<long> terrainToolState)
        {
            // 1046 is the one branch here whose writer emits data: the terrain tool state's sizes,
            // arrays and cutout id all go inside this sub-item.
            ProtoWriter.WriteFieldHeader(1046, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(terrainToolState, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        else if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>))
        {
            // A subtype matching no branch is refused here; one that matches a branch only through
            // inheritance is written under that branch's number, and that branch's exact-type
            // check then throws.
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentMonoBehaviour<long>), value.GetType());
        }
    }

    // The counterparts of the force field readers: fields 256 to 273, each left out at its default.
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<global::System.Guid> value, ProtoWriter dest)
    {
        // Refuses subclasses first; the checks then follow field order 256 to 273, so the output
        // is sorted by field number.
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<global::System.Guid>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<global::System.Guid>), value.GetType());
        }
        // shape is written as an Int32 varint and skipped at the enum's default, so the enum
        // member numbered zero never appears on the wire.
        if (value.shape != default(global::UnityEngine.ParticleSystemForceFieldShape))
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Variant, dest);
            ProtoWriter.WriteInt32((int)value.shape, dest);
        }
        // Start range, end range, length and gravity focus are single floats, six bytes each when
        // present.
        if (value.startRange != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.startRange, dest);
        }
        if (value.endRange != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.endRange, dest);
        }
        if (value.length != 0f)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.length, dest);
        }
        if (value.gravityFocus != 0f)
        {
            ProtoWriter.WriteFieldHeader(260, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.gravityFocus, dest);
        }
        // rotationRandomness is a nested message written by the overload for its type; a present
        // member always costs a header and a length, even if its writer emits nothing.
        if (value.rotationRandomness != null)
        {
            ProtoWriter.WriteFieldHeader(261, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.rotationRandomness, dest);
            Write(value.rotationRandomness, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        // Booleans are written only when true, as a one-byte varint after the two-byte header,
        // three bytes in all.
        if (value.multiplyDragByParticleSize)
        {
            ProtoWriter.WriteFieldHeader(262, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(value.multiplyDragByParticleSize, dest);
        }
        if (value.multiplyDragByParticleVelocity)
        {
            ProtoWriter.WriteFieldHeader(263, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(value.multiplyDragByParticleVelocity, dest);
        }
        // The vector field reference is a Guid id written with BclHelpers.WriteGuid; the long
        // writer sends field 264 as a varint instead, so the two id kinds differ at this field.
        if (value.vectorField != global::System.Guid.Empty)
        {
            ProtoWriter.WriteFieldHeader(264, WireType.String, dest);
            BclHelpers.WriteGuid(value.vectorField, dest);
        }
        // directionX through vectorFieldAttraction, 265 to 273, are nested items in the same form,
        // each inside its own sub-item with the member passed to StartSubItem.
        if (value.directionX != null)
        {
            ProtoWriter.WriteFieldHeader(265, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.directionX, dest);
            Write(value.directionX, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.directionY != null)
        {
            ProtoWriter.WriteFieldHeader(266, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.directionY, dest);
            Write(value.directionY, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.directionZ != null)
        {
            ProtoWriter.WriteFieldHeader(267, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.directionZ, dest);
            Write(value.directionZ, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.gravity != null)
        {
            ProtoWriter.WriteFieldHeader(268, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.gravity, dest);
            Write(value.gravity, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.rotationSpeed != null)
        {
            ProtoWriter.WriteFieldHeader(269, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.rotationSpeed, dest);
            Write(value.rotationSpeed, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.rotationAttraction != null)
        {
            ProtoWriter.WriteFieldHeader(270, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.rotationAttraction, dest);
            Write(value.rotationAttraction, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.drag != null)
        {
            ProtoWriter.WriteFieldHeader(271, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.drag, dest);
            Write(value.drag, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.vectorFieldSpeed != null)
        {
            ProtoWriter.WriteFieldHeader(272, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.vectorFieldSpeed, dest);
            Write(value.vectorFieldSpeed, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        // vectorFieldAttraction under 273 is the last field; any new member needs a number the
        // force field reader also handles.
        if (value.vectorFieldAttraction != null)
        {
            ProtoWriter.WriteFieldHeader(273, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.vectorFieldAttraction, dest);
            Write(value.vectorFieldAttraction, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
    }

    /// <summary>
    /// Long-id twin of the Guid force field writer; fields and order match except for the vector
    /// field id.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<long> value, ProtoWriter dest)
    {
        if (value.GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<long>))
        {
            ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentParticleSystemForceField<long>), value.GetType());
        }
        // Same default test for shape; a nonzero shape value up to 127 costs the header plus one
        // varint byte.
        if (value.shape != default(global::UnityEngine.ParticleSystemForceFieldShape))
        {
            ProtoWriter.WriteFieldHeader(256, WireType.Variant, dest);
            ProtoWriter.WriteInt32((int)value.shape, dest);
        }
        if (value.startRange != 0f)
        {
            ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.startRange, dest);
        }
        if (value.endRange != 0f)
        {
            ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.endRange, dest);
        }
        if (value.length != 0f)
        {
            ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.length, dest);
        }
        if (value.gravityFocus != 0f)
        {
            ProtoWriter.WriteFieldHeader(260, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.gravityFocus, dest);
        }
        if (value.rotationRandomness != null)
        {
            ProtoWriter.WriteFieldHeader(261, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.rotationRandomness, dest);
            Write(value.rotationRandomness, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        // This flag and the velocity flag below are left out when false, so a reader filling an
        // existing force field keeps its own value for them.
        if (value.multiplyDragByParticleSize)
        {
            ProtoWriter.WriteFieldHeader(262, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(value.multiplyDragByParticleSize, dest);
        }
        if (value.multiplyDragByParticleVelocity)
        {
            ProtoWriter.WriteFieldHeader(263, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(value.multiplyDragByParticleVelocity, dest);
        }
        // The vector field id is a varint long, skipped when 0.
        if (value.vectorField != 0L)
        {
            ProtoWriter.WriteFieldHeader(264, WireType.Variant, dest);
            ProtoWriter.WriteInt64(value.vectorField, dest);
        }
        // Nested direction members follow in the same 265 to 273 order as in the Guid writer.
        if (value.directionX != null)
        {
            ProtoWriter.WriteFieldHeader(265, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.directionX, dest);
            Write(value.directionX, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.directionY != null)
        {
            ProtoWriter.WriteFieldHeader(266, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.directionY, dest);
            Write(value.directionY, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.directionZ != null)
        {
            ProtoWriter.WriteFieldHeader(267, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.directionZ, dest);
            Write(value.directionZ, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.gravity != null)
        {
            ProtoWriter.WriteFieldHeader(268, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.gravity, dest);
            Write(value.gravity, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.rotationSpeed != null)
        {
            ProtoWriter.WriteFieldHeader(269, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.rotationSpeed, dest);
            Write(value.rotationSpeed, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.rotationAttraction != null)
        {
            ProtoWriter.WriteFieldHeader(270, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.rotationAttraction, dest);
            Write(value.rotationAttraction, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.drag != null)
        {
            ProtoWriter.WriteFieldHeader(271, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.drag, dest);
            Write(value.drag, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        if (value.vectorFieldSpeed != null)
        {
            ProtoWriter.WriteFieldHeader(272, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.vectorFieldSpeed, dest);
            Write(value.vectorFieldSpeed, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        // Last member, under 273; every sub-item opened above has been closed by the time the
        // method returns.
        if (value.vectorFieldAttraction != null)
        {
            ProtoWriter.WriteFieldHeader(273, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(value.vectorFieldAttraction, dest);
            Write(value.vectorFieldAttraction, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
    }
}
