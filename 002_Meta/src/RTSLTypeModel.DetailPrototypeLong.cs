/*
 * Reads and writes several long-keyed persistent types with protobuf-net, as static Read and Write
 * overload pairs on the partial RTSLTypeModel. Writers reject any runtime type other than the
 * declared one, except that PersistentUnityEvent<long> sends its one known subtype to field 1032.
 * They emit only non-default values: floats as Fixed32, and integers, enums and bools as varints.
 * Nested objects go out as length-delimited sub-items framed by StartSubItem and EndSubItem, with
 * the matching overload writing the body. Readers loop over field headers, create the target
 * lazily, skip unknown field numbers and return a non-null object even for an empty message.
 * Nested fields are read into their current value so that data merges.
 */
using System;
using ProtoBuf;
using ProtoBuf.Meta;



public sealed partial class RTSLTypeModel : TypeModel {
    /// <summary>
    /// Reads the four string fields 256 to 259 into instance, or into a new object when the caller
    /// passes null. The null check after each ReadString means a null result leaves that trigger
    /// name as it was. If a field number appears twice, the later value overwrites the earlier one.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long> instance, global::ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        // ReadFieldHeader returns zero at the end of the current message or sub-item, which ends
        // the loop. The switch dispatches on the field number alone.
        while ((fieldNumber = source.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                case 256: {
                    // normalTrigger [256]
                    string v;
                    // Creation happens inside each case so that an instance passed in by the
                    // caller is filled in place. When a new object is made, NoteObject registers
                    // it with the reader before any field is stored in it.
                    if (instance == null) {
                        instance = new global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadString();
                    if (v != null) {
                        instance.normalTrigger = v;
                    }
                    break;
                }
                case 257: {
                    // highlightedTrigger [257]
                    string v;
                    if (instance == null) {
                        instance = new global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadString();
                    if (v != null) {
                        instance.highlightedTrigger = v;
                    }
                    break;
                }
                case 258: {
                    // pressedTrigger [258]
                    string v;
                    if (instance == null) {
                        instance = new global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadString();
                    if (v != null) {
                        instance.pressedTrigger = v;
                    }
                    break;
                }
                case 259: {
                    // disabledTrigger [259]
                    string v;
                    if (instance == null) {
                        instance = new global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadString();
                    if (v != null) {
                        instance.disabledTrigger = v;
                    }
                    break;
                }
                // Unknown field numbers are skipped instead of raising an error, but an instance
                // is still made first. A stream that carries extra fields therefore still loads,
                // keeping only the fields this method knows.
                default: {
                    if (instance == null) {
                        instance = new global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        // This branch runs only when the stream had no fields and the caller passed null. An empty
        // sub-item still yields a default object, so callers never get null back.
        if (instance == null) {
            instance = new global::UnityEngine.UI.Battlehub.SL2.PersistentAnimationTriggers<long>();
            ProtoReader.NoteObject(instance, source);
        }
        return instance;
    }
    /// <summary>
    /// Writes the four float weights as Fixed32 fields 256 to 259, then the four int bone indices
    /// as varint fields 260 to 263, in that order. Any value equal to its default is omitted. For
    /// example, weight1 = 0f and boneIndex1 = 0 produce no bytes, and Read then leaves those
    /// members at the target's existing or constructor values.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long> instance, global::ProtoBuf.ProtoWriter dest)
    {
        // The exact runtime-type check makes a subclass instance throw through
        // ThrowUnexpectedSubtype. Without it, the subclass would be written with only the base
        // type's fields.
        if (((object)instance).GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>), ((object)instance).GetType());
        }

        {
            // weight0
            float val = instance.weight0;
            // The comparison with default(float) treats -0f as equal to 0f, so negative zero is
            // dropped and reads back as the target's existing value. NaN compares unequal to 0f,
            // so it is written.
            if (val != default(float))
            {
                ProtoWriter.WriteFieldHeader(256, WireType.Fixed32, dest);
                // WriteSingle writes the four-byte fixed-width form that the Fixed32 header
                // announces. The wire type in the header and the writer call must agree, or the
                // stream cannot be parsed past this field.
                ProtoWriter.WriteSingle(val, dest);
            }
        }
        {
            // weight1
            float val = instance.weight1;
            if (val != default(float))
            {
                ProtoWriter.WriteFieldHeader(257, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(val, dest);
            }
        }
        {
            // weight2
            float val = instance.weight2;
            if (val != default(float))
            {
                ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(val, dest);
            }
        }
        {
            // weight3
            float val = instance.weight3;
            if (val != default(float))
            {
                ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(val, dest);
            }
        }
        {
            // boneIndex0
            int val = instance.boneIndex0;
            if (val != default(int))
            {
                // Int32 values use the standard protobuf varint encoding. A negative index such as
                // -1 is sign-extended and takes ten bytes, 5 takes one byte, and 0 is not written
                // at all.
                ProtoWriter.WriteFieldHeader(260, WireType.Variant, dest);
                ProtoWriter.WriteInt32(val, dest);
            }
        }
        {
            // boneIndex1
            int val = instance.boneIndex1;
            if (val != default(int))
            {
                ProtoWriter.WriteFieldHeader(261, WireType.Variant, dest);
                ProtoWriter.WriteInt32(val, dest);
            }
        }
        {
            // boneIndex2
            int val = instance.boneIndex2;
            if (val != default(int))
            {
                ProtoWriter.WriteFieldHeader(262, WireType.Variant, dest);
                ProtoWriter.WriteInt32(val, dest);
            }
        }
        {
            // boneIndex3
            int val = instance.boneIndex3;
            if (val != default(int))
            {
                ProtoWriter.WriteFieldHeader(263, WireType.Variant, dest);
                ProtoWriter.WriteInt32(val, dest);
            }
        }
    }
    /// <summary>
    /// Mirrors the BoneWeight writer: fields 256 to 259 are read with ReadSingle into the weights,
    /// and 260 to 263 with ReadInt32 into the bone indices. Scalars are assigned without a check,
    /// so a field present in the stream overwrites the member. A field that is absent keeps the
    /// passed-in instance's value or the constructor default.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long> Read(global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long> instance, global::ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                case 256: {
                    // weight0 [256]
                    float v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadSingle();
                    instance.weight0 = v;
                    break;
                }
                case 257: {
                    // weight1 [257]
                    float v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadSingle();
                    instance.weight1 = v;
                    break;
                }
                case 258: {
                    // weight2 [258]
                    float v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadSingle();
                    instance.weight2 = v;
                    break;
                }
                case 259: {
                    // weight3 [259]
                    float v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadSingle();
                    instance.weight3 = v;
                    break;
                }
                case 260: {
                    // boneIndex0 [260]
                    int v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    // Bone indices are read back as Int32 to match the WriteInt32 varints written
                    // for fields 260 to 263.
                    v = source.ReadInt32();
                    instance.boneIndex0 = v;
                    break;
                }
                case 261: {
                    // boneIndex1 [261]
                    int v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadInt32();
                    instance.boneIndex1 = v;
                    break;
                }
                case 262: {
                    // boneIndex2 [262]
                    int v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadInt32();
                    instance.boneIndex2 = v;
                    break;
                }
                case 263: {
                    // boneIndex3 [263]
                    int v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadInt32();
                    instance.boneIndex3 = v;
                    break;
                }
                default: {
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        if (instance == null) {
            instance = new global::UnityEngine.Battlehub.SL2.PersistentBoneWeight<long>();
            ProtoReader.NoteObject(instance, source);
        }
        return instance;
    }
    /// <summary>
    /// Writes center as sub-item field 256 and extents as sub-item field 258, each as a
    /// length-delimited body. The PersistentVector3&lt;long&gt; Write overload fills each body
    /// between StartSubItem and EndSubItem, and the token returned by StartSubItem must be handed
    /// to EndSubItem in the same order. A null center or extents writes nothing for that field.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentBounds<long> instance, global::ProtoBuf.ProtoWriter dest)
    {
        if (((object)instance).GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentBounds<long>))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentBounds<long>), ((object)instance).GetType());
        }

        {
            // center
            global::UnityEngine.Battlehub.SL2.PersistentVector3<long> val = instance.center;
            if (val != null)
            {
                // WireType.String is protobuf's length-delimited wire type. Here it frames a
                // nested message, not text.
                ProtoWriter.WriteFieldHeader(256, WireType.String, dest);
                var tok = ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            // extents
            global::UnityEngine.Battlehub.SL2.PersistentVector3<long> val = instance.extents;
            if (val != null)
            {
                // extents uses field 258, and the reader matches on 258. A field 257 arriving in
                // the stream would fall into the reader's default branch and be skipped.
                ProtoWriter.WriteFieldHeader(258, WireType.String, dest);
                var tok = ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoWriter.EndSubItem(tok, dest);
            }
        }
    }
    /// <summary>
    /// Nested reads merge into existing data. The current center or extents is passed to the
    /// PersistentVector3&lt;long&gt; Read overload, which fills it in place or creates a new one
    /// when it is null. The result is stored back only when it is non-null. Two occurrences of
    /// field 256 therefore merge into one vector instead of the second replacing the first.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentBounds<long> Read(global::UnityEngine.Battlehub.SL2.PersistentBounds<long> instance, global::ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                case 256: {
                    // center [256]
                    global::UnityEngine.Battlehub.SL2.PersistentVector3<long> v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBounds<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    SubItemToken token__PersistentVector3;
                    v = instance.center;
                    // StartSubItem limits the reader to the nested body, so the vector Read's
                    // header loop stops at the body's end. EndSubItem, given the same token,
                    // restores the outer limits and must run before the next outer field header is
                    // read.
                    token__PersistentVector3 = ProtoReader.StartSubItem(source);
                    v = Read(v, source);
                    ProtoReader.EndSubItem(token__PersistentVector3, source);
                    if (v != null) {
                        instance.center = v;
                    }
                    break;
                }
                case 258: {
                    // extents [258]
                    global::UnityEngine.Battlehub.SL2.PersistentVector3<long> v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBounds<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    SubItemToken token__PersistentVector3;
                    v = instance.extents;
                    token__PersistentVector3 = ProtoReader.StartSubItem(source);
                    v = Read(v, source);
                    ProtoReader.EndSubItem(token__PersistentVector3, source);
                    if (v != null) {
                        instance.extents = v;
                    }
                    break;
                }
                default: {
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentBounds<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        if (instance == null) {
            instance = new global::UnityEngine.Battlehub.SL2.PersistentBounds<long>();
            ProtoReader.NoteObject(instance, source);
        }
        return instance;
    }
    /// <summary>
    /// This type has no serialized fields, so after the exact-type check nothing is written. The
    /// sub-item body produced for it is empty.
    /// </summary>
    private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long> instance, global::ProtoBuf.ProtoWriter dest)
    {
        if (((object)instance).GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long>))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long>), ((object)instance).GetType());
        }
    }
    /// <summary>
    /// With no known fields, every field number reaches the default branch and is skipped. The
    /// result is the passed-in instance or a new one, with nothing set from the stream.
    /// </summary>
    private static global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long> instance, global::ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                default: {
                    if (instance == null) {
                        instance = new global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        if (instance == null) {
            instance = new global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long>();
            ProtoReader.NoteObject(instance, source);
        }
        return instance;
    }
    /// <summary>
    /// Handles one known subtype. A PersistentButtonNestedButtonClickedEvent&lt;long&gt; is written
    /// as sub-item field 1032, whose body comes from the subtype's own Write. An exact
    /// PersistentUnityEvent&lt;long&gt; writes no fields, and any other subclass throws. The
    /// subtype test comes first, so a subtype instance never reaches the exact-type check that
    /// would reject it.
    /// </summary>
    private static void Write(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long> instance, global::ProtoBuf.ProtoWriter dest)
    {
        if(((instance as global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long>)) != null) {
            {
                // UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long> [1032]
                global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long> v = instance as global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long>;
                if (v != null)
                {
                    ProtoWriter.WriteFieldHeader(1032, WireType.String, dest);
                    var tok = ProtoWriter.StartSubItem(null, dest);
                    // Overload resolution uses v's static type, so this calls the subtype's Write
                    // and not this method again.
                    Write(v, dest);
                    ProtoWriter.EndSubItem(tok, dest);
                }
            }
        }
        else if (((object)instance).GetType() != typeof(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long>))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long>), ((object)instance).GetType());
        }
    }
    /// <summary>
    /// Field 1032 marks the object as the button-click subtype, and the reader switches instance to
    /// that type before reading the sub-item into it. The subtype Read fills or creates the object,
    /// and the result replaces instance. Any other field number is skipped, and a base
    /// PersistentUnityEvent&lt;long&gt; is created if none exists yet.
    /// </summary>
    private static global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long> Read(global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long> instance, global::ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                case 1032: {
                    // UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long> [1032]
                    global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long> v;
                    // Three cases: a plain PersistentUnityEvent<long> is replaced by a new subtype
                    // object, and ProtoReader.Merge carries the old object's data into it. A null
                    // instance leaves v null, and the subtype Read creates the object. An instance
                    // that is already the subtype is reused unchanged.
                    if (instance != null && !(instance is global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long>))
                    {
                        global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long> created = new global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long>();
                        ProtoReader.NoteObject(created, source);
                        instance = (global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long>)global::ProtoBuf.ProtoReader.Merge(source, instance, created);
                    }
                    v = instance as global::UnityEngine.UI.Battlehub.SL2.PersistentButtonNestedButtonClickedEvent<long>;
                    SubItemToken token__PersistentButtonNestedButtonClickedEvent;
                    token__PersistentButtonNestedButtonClickedEvent = ProtoReader.StartSubItem(source);
                    v = Read(v, source);
                    ProtoReader.EndSubItem(token__PersistentButtonNestedButtonClickedEvent, source);
                    // The assignment needs no null check because the subtype Read returns a
                    // non-null object in every path. instance must now refer to the subtype for
                    // any later fields and for the return value.
                    instance = v;
                    break;
                }
                default: {
                    if (instance == null) {
                        instance = new global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        if (instance == null) {
            instance = new global::UnityEngine.Events.Battlehub.SL2.PersistentUnityEvent<long>();
            ProtoReader.NoteObject(instance, source);
        }
        return instance;
    }
    /// <summary>
    /// Writes two long fields as varints on 256 and 257, and five floats as Fixed32 on 258 to 262.
    /// The two colors go as sub-items on 264 and 265, the render mode as an Int32 varint on 266,
    /// and the bool on 267. Neither this writer nor the reader uses field 263. Defaults are
    /// omitted: 0, 0f, null, the enum value 0 and false.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long> instance, global::ProtoBuf.ProtoWriter dest)
    {
        if (((object)instance).GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>), ((object)instance).GetType());
        }

        {
            // prototype
            long val = instance.prototype;
            if (val != default(long))
            {
                ProtoWriter.WriteFieldHeader(256, WireType.Variant, dest);
                // The long values are plain varints. For example, 300 takes two bytes, and any
                // negative value takes ten.
                ProtoWriter.WriteInt64(val, dest);
            }
        }
        {
            // prototypeTexture
            long val = instance.prototypeTexture;
            if (val != default(long))
            {
                ProtoWriter.WriteFieldHeader(257, WireType.Variant, dest);
                ProtoWriter.WriteInt64(val, dest);
            }
        }
        {
            // minWidth
            float val = instance.minWidth;
            if (val != default(float))
            {
                ProtoWriter.WriteFieldHeader(258, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(val, dest);
            }
        }
        {
            // maxWidth
            float val = instance.maxWidth;
            if (val != default(float))
            {
                ProtoWriter.WriteFieldHeader(259, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(val, dest);
            }
        }
        {
            // minHeight
            float val = instance.minHeight;
            if (val != default(float))
            {
                ProtoWriter.WriteFieldHeader(260, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(val, dest);
            }
        }
        {
            // maxHeight
            float val = instance.maxHeight;
            if (val != default(float))
            {
                ProtoWriter.WriteFieldHeader(261, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(val, dest);
            }
        }
        {
            // noiseSpread
            float val = instance.noiseSpread;
            if (val != default(float))
            {
                ProtoWriter.WriteFieldHeader(262, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(val, dest);
            }
        }
        {
            // healthyColor
            global::UnityEngine.Battlehub.SL2.PersistentColor<long> val = instance.healthyColor;
            if (val != null)
            {
                ProtoWriter.WriteFieldHeader(264, WireType.String, dest);
                var tok = ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            // dryColor
            global::UnityEngine.Battlehub.SL2.PersistentColor<long> val = instance.dryColor;
            if (val != null)
            {
                ProtoWriter.WriteFieldHeader(265, WireType.String, dest);
                var tok = ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoWriter.EndSubItem(tok, dest);
            }
        }
        {
            // renderMode
            global::UnityEngine.DetailRenderMode val = instance.renderMode;
            // default(DetailRenderMode) is the enum value 0, so that mode is never written. A new
            // object reads back with renderMode 0 because the field is absent, while a passed-in
            // instance keeps whatever mode it had.
            if (val != default(global::UnityEngine.DetailRenderMode))
            {
                ProtoWriter.WriteFieldHeader(266, WireType.Variant, dest);
                // The enum is cast to int so that the stream holds its numeric value, whether or
                // not that value is a named member.
                ProtoWriter.WriteInt32((int)val, dest);
            }
        }
        {
            // usePrototypeMesh
            bool val = instance.usePrototypeMesh;
            if (val != default(bool))
            {
                ProtoWriter.WriteFieldHeader(267, WireType.Variant, dest);
                // Only true is ever written, as varint 1, because false is the default and is
                // skipped.
                ProtoWriter.WriteBoolean(val, dest);
            }
        }
    }
    /// <summary>
    /// Uses the same field numbers as the DetailPrototype writer. healthyColor and dryColor merge
    /// into their current values through the PersistentColor&lt;long&gt; Read overload and are kept
    /// when that overload returns null. All other fields overwrite.
    /// </summary>
    private static global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long> Read(global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long> instance, global::ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                case 256: {
                    // prototype [256]
                    long v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    // A field that is present with value 0 still overwrites the member, even
                    // though this model's writer never emits 0.
                    v = source.ReadInt64();
                    instance.prototype = v;
                    break;
                }
                case 257: {
                    // prototypeTexture [257]
                    long v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadInt64();
                    instance.prototypeTexture = v;
                    break;
                }
                case 258: {
                    // minWidth [258]
                    float v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadSingle();
                    instance.minWidth = v;
                    break;
                }
                case 259: {
                    // maxWidth [259]
                    float v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadSingle();
                    instance.maxWidth = v;
                    break;
                }
                case 260: {
                    // minHeight [260]
                    float v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadSingle();
                    instance.minHeight = v;
                    break;
                }
                case 261: {
                    // maxHeight [261]
                    float v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadSingle();
                    instance.maxHeight = v;
                    break;
                }
                case 262: {
                    // noiseSpread [262]
                    float v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadSingle();
                    instance.noiseSpread = v;
                    break;
                }
                case 264: {
                    // healthyColor [264]
                    global::UnityEngine.Battlehub.SL2.PersistentColor<long> v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    SubItemToken token__PersistentColor;
                    v = instance.healthyColor;
                    token__PersistentColor = ProtoReader.StartSubItem(source);
                    v = Read(v, source);
                    ProtoReader.EndSubItem(token__PersistentColor, source);
                    if (v != null) {
                        instance.healthyColor = v;
                    }
                    break;
                }
                case 265: {
                    // dryColor [265]
                    global::UnityEngine.Battlehub.SL2.PersistentColor<long> v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    SubItemToken token__PersistentColor;
                    v = instance.dryColor;
                    token__PersistentColor = ProtoReader.StartSubItem(source);
                    v = Read(v, source);
                    ProtoReader.EndSubItem(token__PersistentColor, source);
                    if (v != null) {
                        instance.dryColor = v;
                    }
                    break;
                }
                case 266: {
                    // renderMode [266]
                    global::UnityEngine.DetailRenderMode v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    // The int is cast back to the enum with no range check. A number with no
                    // matching member becomes an undefined DetailRenderMode value rather than an
                    // error.
                    v = (global::UnityEngine.DetailRenderMode)source.ReadInt32();
                    instance.renderMode = v;
                    break;
                }
                case 267: {
                    // usePrototypeMesh [267]
                    bool v;
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    v = source.ReadBoolean();
                    instance.usePrototypeMesh = v;
                    break;
                }
                default: {
                    if (instance == null) {
                        instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
                        ProtoReader.NoteObject(instance, source);
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        if (instance == null) {
            instance = new global::UnityEngine.Battlehub.SL2.PersistentDetailPrototype<long>();
            ProtoReader.NoteObject(instance, source);
        }
        return instance;
    }
    /// <summary>
    /// colorKeys and alphaKeys are written as repeated sub-item fields 1 and 2, with one header per
    /// element, followed by mode on 258. Null arrays and null elements are skipped. For example,
    /// [a, null, b] produces two entries, so b's position in the stream becomes 1 instead of 2.
    /// </summary>
    private static void Write(global::UnityEngine.Battlehub.SL2.PersistentGradient<long> instance, global::ProtoBuf.ProtoWriter dest)
    {
        if (((object)instance).GetType() != typeof(global::UnityEngine.Battlehub.SL2.PersistentGradient<long>))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.Battlehub.SL2.PersistentGradient<long>), ((object)instance).GetType());
        }

        {
            // colorKeys
            global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long>[] val = instance.colorKeys;
            if (val != null)
            {
                // Elements are written in array order, so the stream keeps the array's order with
                // the null gaps closed up.
                for (int i = 0; i < val.Length; ++i)
                {
                    global::UnityEngine.Battlehub.SL2.PersistentGradientColorKey<long> obj = val[i];
                    if (obj != null)
                    {
                        // Each element repeats the field header instead of the whole array sharing
                        // one length-prefixed block. An empty array writes nothing and looks the
                        // same in the stream as a null one.
                        ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
                        var tok = ProtoWriter.StartSubItem(obj, dest);
                        Write(obj, dest);
                        ProtoWriter.EndSubItem(tok, dest);
                    }
                }
            }
        }
        {
            // alphaKeys
            global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long>[] val = instance.alphaKeys;
            if (val != null)
            {
                for (int i = 0; i < val.Length; ++i)
                {
                    global::UnityEngine.Battlehub.SL2.PersistentGradientAlphaKey<long> obj = val[i];
                    if (obj != null)
                    {
                        ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
                        var tok = ProtoWriter.StartSubItem(obj, dest);
                        Write(obj, dest);
                        ProtoWriter.EndSubItem(tok, dest);
                    }
                }
            }
        }
        {
            // mode
            global::UnityEngine.GradientMode val = instance.mode;
            // The zero GradientMode value is omitted like the other defaults, so it reads back as
            // whatever the target already holds.
            if (val != default(global::UnityEngine.GradientMode))
            {
                ProtoWriter.WriteFieldHeader(258, WireType.Variant, dest);
                ProtoWriter.WriteInt32((int)val, dest);
            }
        }
    }
}
