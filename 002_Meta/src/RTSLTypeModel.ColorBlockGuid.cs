/*
 * Converts a handful of Unity value types and their persistent wrapper classes to and from
 * protobuf-net streams, with one hand-written Write and Read pair per type. Each Write checks the
 * exact runtime type, then emits the non-default members as numbered fields, nesting each color as
 * a length-prefixed sub-message written by another Write overload of this partial class. Each Read
 * loops over field headers until none are left, creating its target lazily on the first field,
 * reading nested colors through matching Read overloads and skipping any field number it has no
 * case for. Read never returns null: an empty message still yields a new instance registered with
 * the reader. The overloads taking Unity types go through conversions to and from the wrapper with
 * a long type argument, which are defined outside this file.
 */
using System;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;
using UnityEngine.Battlehub.SL2;

public sealed partial class RTSLTypeModel : global::ProtoBuf.Meta.TypeModel
{

	/// <summary>
	/// Fills a vertex gradient from field numbers 256 to 259, one per corner color. The incoming
	/// value is converted to the long-keyed wrapper, the fields are read into that wrapper, and the
	/// result is converted back on return.
	/// </summary>
	private static global::TMPro.VertexGradient Read(global::TMPro.VertexGradient value, global::ProtoBuf.ProtoReader source)
	{
		// If this conversion yields null, the first field read, or the check after the loop,
		// creates a fresh wrapper instead.
		global::TMPro.Battlehub.SL2.PersistentVertexGradient<long> obj = (global::TMPro.Battlehub.SL2.PersistentVertexGradient<long>)value;
		int fieldNumber;
		// ReadFieldHeader returns 0 at the end of the current message or sub-message, which ends
		// the loop; a positive number selects the case below.
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
		{
			SubItemToken token;
			global::UnityEngine.Battlehub.SL2.PersistentColor<long> tmp;
			switch (fieldNumber)
			{
			case 256:
				// The target is created only when a field actually arrives, and NoteObject
				// registers the new instance with the reader straight after construction, before
				// any nested data is read into it.
				if (obj == null)
				{
					// The chained assignment makes obj and tmp2 the same instance, so the object
					// registered with the reader is exactly the one this method fills and returns.
					global::TMPro.Battlehub.SL2.PersistentVertexGradient<long> tmp2 = (obj = new global::TMPro.Battlehub.SL2.PersistentVertexGradient<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				// The current corner color is handed to the nested Read as its starting value.
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> arg = obj.topLeft;
				// StartSubItem confines the reader to this field's length-prefixed bytes, and
				// EndSubItem must get the same token afterwards; without it the reader would stay
				// positioned inside the sub-message and misread every following field.
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> obj2 = Read(arg, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj2;
				// A null result leaves the previous corner color in place instead of clearing it.
				if (tmp != null)
				{
					obj.topLeft = tmp;
				}
				break;
			case 257:
				if (obj == null)
				{
					global::TMPro.Battlehub.SL2.PersistentVertexGradient<long> tmp2 = (obj = new global::TMPro.Battlehub.SL2.PersistentVertexGradient<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> arg2 = obj.topRight;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> obj3 = Read(arg2, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj3;
				if (tmp != null)
				{
					obj.topRight = tmp;
				}
				break;
			case 258:
				if (obj == null)
				{
					global::TMPro.Battlehub.SL2.PersistentVertexGradient<long> tmp2 = (obj = new global::TMPro.Battlehub.SL2.PersistentVertexGradient<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> arg3 = obj.bottomLeft;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> obj4 = Read(arg3, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj4;
				if (tmp != null)
				{
					obj.bottomLeft = tmp;
				}
				break;
			case 259:
				if (obj == null)
				{
					global::TMPro.Battlehub.SL2.PersistentVertexGradient<long> tmp2 = (obj = new global::TMPro.Battlehub.SL2.PersistentVertexGradient<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> arg4 = obj.bottomRight;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> obj5 = Read(arg4, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj5;
				if (tmp != null)
				{
					obj.bottomRight = tmp;
				}
				break;
			// Any other field number is skipped according to its wire type, so the loop keeps
			// going instead of failing; the target is still created first, so a message made only
			// of such fields yields an empty object.
			default:
				{
					if (obj == null)
					{
						global::TMPro.Battlehub.SL2.PersistentVertexGradient<long> tmp2 = (obj = new global::TMPro.Battlehub.SL2.PersistentVertexGradient<long>());
						global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
					}
					source.SkipField();
					break;
				}
			}
		}
		// Reached when the message had no fields at all, for example a sub-message of length zero:
		// the method still returns a new registered instance rather than null.
		if (obj == null)
		{
			global::TMPro.Battlehub.SL2.PersistentVertexGradient<long> tmp2 = (obj = new global::TMPro.Battlehub.SL2.PersistentVertexGradient<long>());
			global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
		}
		// Assigning to value converts the filled wrapper back to the gradient type; that converted
		// value is what the caller receives.
		return value = obj;
	}
	/// <summary>
	/// Writes no fields for the Guid-keyed face-info wrapper: after the exact-type check the
	/// message stays empty, and the matching Read below accepts that.
	/// </summary>
	private static void Write(global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<System.Guid> value, global::ProtoBuf.ProtoWriter dest)
	{

		// An exact type comparison, not an is check: a subclass is rejected by
		// ThrowUnexpectedSubtype, since this writer emits only a fixed set of members.
		if (value.GetType() != typeof(global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<System.Guid>))
		{
			global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<System.Guid>), value.GetType());
		}
	}


	/// <summary>
	/// Consumes a face-info message by skipping every field in it. The result is either the value
	/// passed in, unchanged, or a new instance holding only what its constructor set.
	/// </summary>
	private static global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<System.Guid> Read(global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<System.Guid> value, global::ProtoBuf.ProtoReader source)
	{
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
				// There are no case labels, so every field number lands here and is skipped.
				default:
					{
						if (value == null)
						{
							global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<System.Guid> tmp = (value = new global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<System.Guid>());
							global::ProtoBuf.ProtoReader.NoteObject(tmp, source);
						}
						source.SkipField();
						break;
					}
			}
		}
		// When value was null and the message was empty, the instance is created here; otherwise
		// the loop already created it.
		if (value == null)
		{
			global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<System.Guid> tmp = (value = new global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<System.Guid>());
			global::ProtoBuf.ProtoReader.NoteObject(tmp, source);
		}
		return value;
	}
	/// <summary>
	/// Works like the Guid overload, but for the Unity face-info struct: it converts to the
	/// long-keyed wrapper and writes nothing beyond the type check.
	/// </summary>
	private static void Write(UnityEngine.TextCore.FaceInfo value, ProtoWriter dest)
	{

		global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long> obj = (global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long>)value;
		if (obj.GetType() != typeof(global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long>))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long>), obj.GetType());
		}
	}

	/// <summary>
	/// Skips all fields like the Guid overload, then converts the wrapper back to the face-info
	/// struct on return.
	/// </summary>
	private static global::UnityEngine.TextCore.FaceInfo Read(global::UnityEngine.TextCore.FaceInfo value, global::ProtoBuf.ProtoReader source)
	{
		global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long> obj = (global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long>)value;
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			default:
			{
				if (obj == null)
				{
					global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long> tmp = (obj = new global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp, source);
				}
				source.SkipField();
				break;
			}
			}
		}
		if (obj == null)
		{
			global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long> tmp = (obj = new global::UnityEngine.TextCore.Battlehub.SL2.PersistentFaceInfo<long>());
			global::ProtoBuf.ProtoReader.NoteObject(tmp, source);
		}
		return value = obj;
	}
	/// <summary>
	/// Writes a Guid-keyed color block in field order: 256 normal, 257 highlighted, 258 pressed,
	/// 259 disabled, then the floats at 260 and 261, and the selected color last at 269. The Read
	/// below matches on these same numbers, so changing one here requires changing it there.
	/// </summary>
	private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> value, global::ProtoBuf.ProtoWriter dest)
	{

		if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>))
		{
			global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>), value.GetType());
		}
		// value2 is reused for every color member. Each color is written only when non-null, so an
		// absent color produces no bytes and leaves the reader's target member untouched.
		global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> value2 = value.normalColor;
		if (value2 != null)
		{
			// WireType.String marks a length-delimited field; for field 256 the tag is (256 << 3)
			// | 2 = 2050, which takes two bytes as a varint.
			ProtoWriter.WriteFieldHeader(256, global::ProtoBuf.WireType.String, dest);
			// StartSubItem and EndSubItem bracket the nested color so its bytes get a length
			// prefix; the token returned here must be passed back to the matching EndSubItem.
			SubItemToken token = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		value2 = value.highlightedColor;
		if (value2 != null)
		{
			ProtoWriter.WriteFieldHeader(257, global::ProtoBuf.WireType.String, dest);
			SubItemToken token2 = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token2, dest);
		}
		value2 = value.pressedColor;
		if (value2 != null)
		{
			ProtoWriter.WriteFieldHeader(258, global::ProtoBuf.WireType.String, dest);
			SubItemToken token3 = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token3, dest);
		}
		value2 = value.disabledColor;
		if (value2 != null)
		{
			ProtoWriter.WriteFieldHeader(259, global::ProtoBuf.WireType.String, dest);
			SubItemToken token4 = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token4, dest);
		}
		// Zero floats are omitted. With colorMultiplier 1 and fadeDuration 0, only field 260 is
		// written, as tag (260 << 3) | 5 = 2085 followed by four bytes; on reading, fadeDuration
		// then keeps whatever the target already held.
		if (value.colorMultiplier != 0f)
		{
			ProtoWriter.WriteFieldHeader(260, global::ProtoBuf.WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(value.colorMultiplier, dest);
		}
		// fadeDuration follows the same zero-skip rule as colorMultiplier and uses field 261.
		if (value.fadeDuration != 0f)
		{
			ProtoWriter.WriteFieldHeader(261, global::ProtoBuf.WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(value.fadeDuration, dest);
		}
		// selectedColor uses field 269 and comes after the floats, so field numbers 262 to 268
		// never appear in this message.
		value2 = value.selectedColor;
		if (value2 != null)
		{
			ProtoWriter.WriteFieldHeader(269, global::ProtoBuf.WireType.String, dest);
			SubItemToken token5 = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token5, dest);
		}
	}
	/// <summary>
	/// Reads a Guid-keyed color block, the counterpart of the Write above. Each color field is read
	/// into the member's current value, and each float overwrites its member directly.
	/// </summary>
	private static global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> value, global::ProtoBuf.ProtoReader source)
	{
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
		{
			// token, tmp and num are shared scratch variables; each case assigns the ones it uses
			// before reading them.
			SubItemToken token;
			global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> tmp;
			float num;
			switch (fieldNumber)
			{
			case 256:
				if (value == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> tmp2 = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> arg = value.normalColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> obj = Read(arg, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj;
				if (tmp != null)
				{
					value.normalColor = tmp;
				}
				break;
			case 257:
				if (value == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> tmp2 = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> arg2 = value.highlightedColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> obj2 = Read(arg2, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj2;
				if (tmp != null)
				{
					value.highlightedColor = tmp;
				}
				break;
			case 258:
				if (value == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> tmp2 = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> arg3 = value.pressedColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> obj3 = Read(arg3, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj3;
				if (tmp != null)
				{
					value.pressedColor = tmp;
				}
				break;
			case 259:
				if (value == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> tmp2 = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> arg4 = value.disabledColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> obj4 = Read(arg4, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj4;
				if (tmp != null)
				{
					value.disabledColor = tmp;
				}
				break;
			// Float fields have no sub-item bracketing: ReadSingle consumes the four Fixed32 bytes
			// in place.
			case 260:
				if (value == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> tmp2 = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				// ReadSingle accepts any value, including a zero that another writer chose to
				// emit, and stores it as is.
				num = source.ReadSingle();
				value.colorMultiplier = num;
				break;
			case 261:
				if (value == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> tmp2 = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				num = source.ReadSingle();
				value.fadeDuration = num;
				break;
			// Field 269 is matched wherever it appears, because the switch handles fields in
			// whatever order the stream presents them.
			case 269:
				if (value == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> tmp2 = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> arg5 = value.selectedColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<System.Guid> obj5 = Read(arg5, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj5;
				if (tmp != null)
				{
					value.selectedColor = tmp;
				}
				break;
			default:
			{
				if (value == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> tmp2 = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				source.SkipField();
				break;
			}
			}
		}
		// With a non-null value passed in, an empty message returns that value unchanged.
		if (value == null)
		{
			global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid> tmp = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<System.Guid>());
			global::ProtoBuf.ProtoReader.NoteObject(tmp, source);
		}
		return value;
	}

	/// <summary>
	/// Writes the Unity color block by converting it to the long-keyed wrapper, then emitting the
	/// same field numbers and zero or null rules as the Guid overload, so both forms share one
	/// layout on the wire. Nested colors go to the long-keyed color overload of Write.
	/// </summary>
	private static void Write(UnityEngine.UI.ColorBlock value, ProtoWriter dest)
	{

		global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> obj = (global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>)value;
		if (obj.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>), obj.GetType());
		}
		global::UnityEngine.Battlehub.SL2.PersistentColor<long> value2 = obj.normalColor;
		if (value2 != null)
		{
			ProtoWriter.WriteFieldHeader(256, global::ProtoBuf.WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		value2 = obj.highlightedColor;
		if (value2 != null)
		{
			ProtoWriter.WriteFieldHeader(257, global::ProtoBuf.WireType.String, dest);
			SubItemToken token2 = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token2, dest);
		}
		value2 = obj.pressedColor;
		if (value2 != null)
		{
			ProtoWriter.WriteFieldHeader(258, global::ProtoBuf.WireType.String, dest);
			SubItemToken token3 = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token3, dest);
		}
		value2 = obj.disabledColor;
		if (value2 != null)
		{
			ProtoWriter.WriteFieldHeader(259, global::ProtoBuf.WireType.String, dest);
			SubItemToken token4 = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token4, dest);
		}
		if (obj.colorMultiplier != 0f)
		{
			ProtoWriter.WriteFieldHeader(260, global::ProtoBuf.WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(obj.colorMultiplier, dest);
		}
		if (obj.fadeDuration != 0f)
		{
			ProtoWriter.WriteFieldHeader(261, global::ProtoBuf.WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(obj.fadeDuration, dest);
		}
		value2 = obj.selectedColor;
		if (value2 != null)
		{
			ProtoWriter.WriteFieldHeader(269, global::ProtoBuf.WireType.String, dest);
			SubItemToken token5 = ProtoWriter.StartSubItem(value2, dest);
			global::RTSLTypeModel.Write(value2, dest);
			ProtoWriter.EndSubItem(token5, dest);
		}
	}

	/// <summary>
	/// Reads a Unity color block through the long-keyed wrapper, using the same field cases as the
	/// Guid overload.
	/// </summary>
	private static global::UnityEngine.UI.ColorBlock Read(global::UnityEngine.UI.ColorBlock value, global::ProtoBuf.ProtoReader source)
	{
		global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> obj = (global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>)value;
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
		{
			SubItemToken token;
			global::UnityEngine.Battlehub.SL2.PersistentColor<long> tmp;
			float num;
			switch (fieldNumber)
			{
			case 256:
				if (obj == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> tmp2 = (obj = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> arg = obj.normalColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> obj2 = Read(arg, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj2;
				if (tmp != null)
				{
					obj.normalColor = tmp;
				}
				break;
			case 257:
				if (obj == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> tmp2 = (obj = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> arg2 = obj.highlightedColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> obj3 = Read(arg2, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj3;
				if (tmp != null)
				{
					obj.highlightedColor = tmp;
				}
				break;
			case 258:
				if (obj == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> tmp2 = (obj = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> arg3 = obj.pressedColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> obj4 = Read(arg3, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj4;
				if (tmp != null)
				{
					obj.pressedColor = tmp;
				}
				break;
			case 259:
				if (obj == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> tmp2 = (obj = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> arg4 = obj.disabledColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> obj5 = Read(arg4, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj5;
				if (tmp != null)
				{
					obj.disabledColor = tmp;
				}
				break;
			case 260:
				if (obj == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> tmp2 = (obj = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				num = source.ReadSingle();
				obj.colorMultiplier = num;
				break;
			case 261:
				if (obj == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> tmp2 = (obj = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				num = source.ReadSingle();
				obj.fadeDuration = num;
				break;
			case 269:
				if (obj == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> tmp2 = (obj = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> arg5 = obj.selectedColor;
				token = ProtoReader.StartSubItem(source);
				global::UnityEngine.Battlehub.SL2.PersistentColor<long> obj6 = Read(arg5, source);
				ProtoReader.EndSubItem(token, source);
				tmp = obj6;
				if (tmp != null)
				{
					obj.selectedColor = tmp;
				}
				break;
			default:
			{
				if (obj == null)
				{
					global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> tmp2 = (obj = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>());
					global::ProtoBuf.ProtoReader.NoteObject(tmp2, source);
				}
				source.SkipField();
				break;
			}
			}
		}
		if (obj == null)
		{
			global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long> tmp = (obj = new global::UnityEngine.UI.Battlehub.SL2.PersistentColorBlock<long>());
			global::ProtoBuf.ProtoReader.NoteObject(tmp, source);
		}
		// Converting the filled wrapper back is the only way the read data reaches the caller,
		// because the struct parameter is a copy.
		return value = obj;
	}
	/// <summary>
	/// Writes no fields for the Guid-keyed toggle event wrapper, only the exact-type check, so its
	/// message is empty.
	/// </summary>
	private static void Write(global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<System.Guid> value, global::ProtoBuf.ProtoWriter dest)
	{

		if (value.GetType() != typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<System.Guid>))
		{
			global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<System.Guid>), value.GetType());
		}
	}


	/// <summary>
	/// Skips every incoming field and returns the passed-in instance, or a new registered one when
	/// none was given.
	/// </summary>
	private static global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<System.Guid> Read(global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<System.Guid> value, global::ProtoBuf.ProtoReader source)
	{
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0
		)
		{
			switch (fieldNumber)
			{
				default:
					{
						if (value == null)
						{
							global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<System.Guid> tmp = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<System.Guid>());
							global::ProtoBuf.ProtoReader.NoteObject(tmp, source);
						}
						source.SkipField();
						break;
					}
			}
		}
		// The instance is created here only when value was null and the message carried no fields.
		if (value == null)
		{
			global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<System.Guid> tmp = (value = new global::UnityEngine.UI.Battlehub.SL2.PersistentToggleNestedToggleEvent<System.Guid>());
			global::ProtoBuf.ProtoReader.NoteObject(tmp, source);
		}
		return value;
	}
}
