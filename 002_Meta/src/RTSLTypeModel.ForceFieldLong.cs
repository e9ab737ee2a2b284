/*
 * Reads and writes the long-typed persistent forms of a particle system force field, a button and
 * a selectable UI element with protobuf-net's low-level ProtoReader and ProtoWriter. Each Read
 * loops over field headers until the message ends and creates its target object only when none was
 * passed in. Nested messages are bracketed by StartSubItem and EndSubItem and handed to another
 * Read or Write overload. The writers emit fixed field numbers and skip null or default values.
 * The selectable writer first emits a subtype sub-message and then its own fields, so these
 * numbers must stay in step with the matching readers.
 */
using System;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;
using UnityEngine.Battlehub.SL2;
using UnityEngine.Events.Battlehub.SL2;
using UnityEngine.UI.Battlehub.SL2;
using UnityEngine.UI;
public sealed partial class RTSLTypeModel : TypeModel
{ 
	/// <summary>
	/// Fills obj in place when one is passed in; otherwise it builds a new instance on the first
	/// field header it sees. Field numbers 256 to 273 map one-to-one onto properties. The method
	/// always returns a non-null object, even for an empty message.
	/// </summary>
	private static PersistentParticleSystemForceField<long> Read(PersistentParticleSystemForceField<long> obj, ProtoReader source)
	{
		int num;
		// ReadFieldHeader returns 0 at the end of the current message or sub-item, which ends the
		// loop; field numbers are positive, so the > 0 test only stops on that end marker.
		while ((num = source.ReadFieldHeader()) > 0)
			switch(num)
			{
				case 256:
					{
						// The object is created and passed to NoteObject before the value is read,
						// so the reader has registered the instance before any nested sub-item is
						// processed.
						if(obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						// The enum travels as a varint Int32 and is cast straight back; a number
						// with no named member is kept as that raw value rather than rejected.
						var value = (ParticleSystemForceFieldShape)source.ReadInt32();
						obj.shape = value;
						break;
					}
				case 257:
					{
						if(obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						var value = source.ReadSingle();
						obj.startRange = value;
						break;
					}
				case 258:
					{
						if(obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						var value = source.ReadSingle();
						obj.endRange = value;
						break;
					}
				case 259:
					{
						if(obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						var value = source.ReadSingle();
						obj.length = value;
						break;
					}
				case 260:
					{
						if(obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						var value = source.ReadSingle();
						obj.gravityFocus = value;
						break;
					}
				case 261:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						// The current value is passed as the target of the nested Read overload.
						// StartSubItem and EndSubItem limit that read to this field's
						// length-delimited payload, and the field is only replaced when the
						// returned value is non-null.
						PersistentVector2<long> tmp = obj.rotationRandomness;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentVector2<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.rotationRandomness = value;
						break;
					}
				case 262:
					{
						if(obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						var value = source.ReadBoolean();
						obj.multiplyDragByParticleSize = value;
						break;
					}
				case 263:
					{
						if(obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						var value = source.ReadBoolean();
						obj.multiplyDragByParticleVelocity = value;
						break;
					}
				case 264:
					{
						if(obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						// vectorField is a plain long in this model, so it is read as an Int64
						// varint rather than as a nested message.
						var value = source.ReadInt64();
						obj.vectorField = value;
						break;
					}
				case 265:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						// Fields 265 to 273 all repeat the nested pattern of field 261, each with
						// a PersistentParticleSystemNestedMinMaxCurve<long> property as the
						// target.
						PersistentParticleSystemNestedMinMaxCurve<long> tmp = obj.directionX;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentParticleSystemNestedMinMaxCurve<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.directionX = value;
						break;
					}
				case 266:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						PersistentParticleSystemNestedMinMaxCurve<long> tmp = obj.directionY;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentParticleSystemNestedMinMaxCurve<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.directionY = value;
						break;
					}
				case 267:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						PersistentParticleSystemNestedMinMaxCurve<long> tmp = obj.directionZ;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentParticleSystemNestedMinMaxCurve<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.directionZ = value;
						break;
					}
				case 268:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						PersistentParticleSystemNestedMinMaxCurve<long> tmp = obj.gravity;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentParticleSystemNestedMinMaxCurve<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.gravity = value;
						break;
					}
				case 269:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						PersistentParticleSystemNestedMinMaxCurve<long> tmp = obj.rotationSpeed;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentParticleSystemNestedMinMaxCurve<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.rotationSpeed = value;
						break;
					}
				case 270:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						PersistentParticleSystemNestedMinMaxCurve<long> tmp = obj.rotationAttraction;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentParticleSystemNestedMinMaxCurve<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.rotationAttraction = value;
						break;
					}
				case 271:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						PersistentParticleSystemNestedMinMaxCurve<long> tmp = obj.drag;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentParticleSystemNestedMinMaxCurve<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.drag = value;
						break;
					}
				case 272:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						PersistentParticleSystemNestedMinMaxCurve<long> tmp = obj.vectorFieldSpeed;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentParticleSystemNestedMinMaxCurve<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.vectorFieldSpeed = value;
						break;
					}
				case 273:
					{
						if (obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						PersistentParticleSystemNestedMinMaxCurve<long> tmp = obj.vectorFieldAttraction;
						SubItemToken token = ProtoReader.StartSubItem(source);
						PersistentParticleSystemNestedMinMaxCurve<long> value = Read(tmp, source);
						ProtoReader.EndSubItem(token, source);
						if (value != null)
							obj.vectorFieldAttraction = value;
						break;
					}
				default:
					{
						// Unrecognised field numbers still cause the object to be created, and
						// SkipField then moves past the payload whatever its wire type, so newer
						// or unknown data does not stop the read.
						if(obj == null)
						{
							object newObj = new PersistentParticleSystemForceField<long>();
							ProtoReader.NoteObject(newObj, source);
							obj = (PersistentParticleSystemForceField<long>)newObj;
						}
						source.SkipField();
						break;
					}
			}
		
		// This covers a message with no fields at all: the loop never runs, so a fresh registered
		// instance is returned instead of null.
		if(obj == null)
		{
			object newObj = new PersistentParticleSystemForceField<long>();
			ProtoReader.NoteObject(newObj, source);
			obj = (PersistentParticleSystemForceField<long>)newObj;
		}
		return obj;
	}
	private static void Write(PersistentButton<long> obj, ProtoWriter dest)
	{
		// The exact-type check rejects any subclass of PersistentButton<long>, so a derived type
		// must get its own writer rather than being written through this one.
		Type type = obj.GetType();
		if (type != typeof(PersistentButton<long>))
			TypeModel.ThrowUnexpectedSubtype(typeof(PersistentButton<long>), type);
		
		{
			// A null onClick writes nothing, so the reader keeps whatever onClick the target
			// object already holds.
			PersistentButtonNestedButtonClickedEvent<long> tmp = obj.onClick;
			if (tmp != null)
			{
				// WireType.String marks a length-delimited field; the nested event is written
				// inside a sub-item so that its length prefix is filled in when EndSubItem runs.
				ProtoWriter.WriteFieldHeader(258, WireType.String, dest);
				SubItemToken token = ProtoWriter.StartSubItem(tmp, dest);
				// onClick is written through the PersistentUnityEventBase<long> overload, so only
				// the base event's fields go onto the wire for field 258.
				Write((PersistentUnityEventBase<long>) tmp, dest);
				ProtoWriter.EndSubItem(token, dest);
			}
		}
	}

	
	/// <summary>
	/// Mirrors the button Write above: field 258 is decoded through the base event Read and cast
	/// back to the nested click-event type, and every other field number is skipped.
	/// </summary>
	private static PersistentButton<long> Read(PersistentButton<long> obj, ProtoReader source)
	{
		int num;
		while ((num = source.ReadFieldHeader()) > 0)
			switch(num)
			{
				case 258: {
					if (obj == null)
					{
						object newObj = new PersistentButton<long>();
						ProtoReader.NoteObject(newObj, source);
						obj = (PersistentButton<long>)newObj;
					}
					// The existing onClick is passed to the nested reader as the target, so a
					// button that was passed in keeps the same event instance if that reader fills
					// it in place.
					var tmp = obj.onClick;
					var token = ProtoReader.StartSubItem(source);
					var newVal = (PersistentButtonNestedButtonClickedEvent<long>)Read((PersistentUnityEventBase<long>) tmp, source);
					ProtoReader.EndSubItem(token, source);
					var val = newVal;
					if (val != null)
						obj.onClick = val;
					break;
					}
				default:
				{
					if (obj == null)
					{
						object newObj = new PersistentButton<long>();
						ProtoReader.NoteObject(newObj, source);
						obj = (PersistentButton<long>)newObj;
					}
					
					// Skipped fields are dropped; they are not kept anywhere, so writing the
					// object again will not reproduce them.
					source.SkipField();					
					break;
				}
			}
		
		if (obj == null)
		{
			object newObj = new PersistentButton<long>();
			ProtoReader.NoteObject(newObj, source);
			obj = (PersistentButton<long>)newObj;
		}
		return obj;
	}
	
	/// <summary>
	/// Writes the subtype part first and then the shared selectable fields 271 to 278 on the same
	/// level. For a PersistentToggle&lt;long&gt;, for example, this gives header 1026, a sub-item
	/// from the toggle writer, then the base fields. The branches are tested in order, so a
	/// subclass of PersistentButton&lt;long&gt; takes the first branch and is then rejected by the
	/// exact-type check in the button writer.
	/// </summary>
	private static void Write(PersistentSelectable<long > obj, ProtoWriter dest)
	{
		
		if (obj is PersistentButton<long>)
		{
			PersistentButton<long> tmp = obj as PersistentButton<long>;
			ProtoWriter.WriteFieldHeader(1025, WireType.String, dest);
			// The subtype sub-item is started with null instead of the object, so no instance is
			// associated with it, unlike the property sub-items further down, which pass their
			// value.
			SubItemToken token = ProtoWriter.StartSubItem(null, dest);
			Write(tmp, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		else if (obj is PersistentToggle<long>)
		{
			PersistentToggle<long> tmp = obj as PersistentToggle<long>;
			ProtoWriter.WriteFieldHeader(1026, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(null, dest);
			Write(tmp, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		else if (obj is PersistentDropdown<long>)
		{
			PersistentDropdown<long> tmp = obj as PersistentDropdown<long>;
			ProtoWriter.WriteFieldHeader(1027, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(null, dest);
			Write(tmp, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		else if (obj is PersistentScrollbar<long>)
		{
			PersistentScrollbar<long> tmp = obj as PersistentScrollbar<long>;
			ProtoWriter.WriteFieldHeader(1028, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(null, dest);
			Write(tmp, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		else
		{
			// Anything that is none of the four known subtypes must be exactly
			// PersistentSelectable<long>; any other derived type throws here before any base field
			// is written.
			Type type = obj.GetType();
			if (type != typeof(PersistentSelectable<long>))
				TypeModel.ThrowUnexpectedSubtype(typeof(PersistentSelectable<long>), type);
		}
		// Reference-typed fields are written only when non-null; a missing field 271, 273, 274 or
		// 275 is how null is represented on the wire.
		if (obj.navigation != null)
		{
			ProtoWriter.WriteFieldHeader(271, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(obj.navigation, dest);
			Write(obj.navigation, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		// Value fields are left out when they equal their default: transition at enum value 0,
		// targetGraphic and image at 0L, and interactable at false. A false interactable is
		// therefore never written, and it is carried only by the field being absent.
		if (obj.transition != default(UnityEngine.UI.Selectable.Transition))
		{
			ProtoWriter.WriteFieldHeader(272, WireType.Variant, dest);
			ProtoWriter.WriteInt32((int)obj.transition, dest);
		}
		if (obj.colors != null)
		{
			ProtoWriter.WriteFieldHeader(273, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(obj.colors, dest);
			Write(obj.colors, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		if (obj.spriteState != null)
		{
			ProtoWriter.WriteFieldHeader(274, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(obj.spriteState, dest);
			Write(obj.spriteState, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		if (obj.animationTriggers != null)
		{
			ProtoWriter.WriteFieldHeader(275, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(obj.animationTriggers, dest);
			Write(obj.animationTriggers, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		// targetGraphic is stored as a long and written as an Int64 varint; a value of 0 is
		// indistinguishable from an unset field.
		if (obj.targetGraphic != 0L)
		{
			ProtoWriter.WriteFieldHeader(276, WireType.Variant, dest);
			ProtoWriter.WriteInt64(obj.targetGraphic, dest);
		}
		if (obj.interactable != false)
		{
			ProtoWriter.WriteFieldHeader(277, WireType.Variant, dest);
			ProtoWriter.WriteBoolean(obj.interactable, dest);
		}
		// image follows the same rule as targetGraphic: it is written as an Int64 varint under
		// field 278 only when it is non-zero.
		if (obj.image != 0L)
		{
			ProtoWriter.WriteFieldHeader(278, WireType.Variant, dest);
			ProtoWriter.WriteInt64(obj.image, dest);
		}
	}
}
