/*
 * Protobuf surrogate for a particle force field. It holds the field's shape and ranges, two flags
 * for scaling drag, a vector field referenced by id, and nested curve surrogates for direction,
 * gravity, rotation, drag, and vector-field speed and attraction.
 */
using ProtoBuf;

namespace UnityEngine.Battlehub.SL2
{
    [ProtoContract]
    public partial class PersistentParticleSystemForceField<TID> : PersistentBehaviour<TID>
    {
        [ProtoMember(256)]
        public global::UnityEngine.ParticleSystemForceFieldShape shape;

        [ProtoMember(257)]
        public float startRange;

        [ProtoMember(258)]
        public float endRange;

        [ProtoMember(259)]
        public float length;

        [ProtoMember(260)]
        public float gravityFocus;

        [ProtoMember(261)]
        public PersistentVector2<TID> rotationRandomness;

        /// <summary>
        /// These are two independent flags that decide whether drag scales with particle size and
        /// with particle velocity.
        /// </summary>
        [ProtoMember(262)]
        public bool multiplyDragByParticleSize;

        [ProtoMember(263)]
        public bool multiplyDragByParticleVelocity;

        /// <summary>
        /// Holds the id of the referenced vector field object, not the object itself.
        /// </summary>
        [ProtoMember(264)]
        public TID vectorField;

        /// <summary>
        /// Each curve is a nested surrogate with its own contract, and a null curve is written as
        /// an absent field.
        /// </summary>
        [ProtoMember(265)]
        public PersistentParticleSystemNestedMinMaxCurve<TID> directionX;

        [ProtoMember(266)]
        public PersistentParticleSystemNestedMinMaxCurve<TID> directionY;

        [ProtoMember(267)]
        public PersistentParticleSystemNestedMinMaxCurve<TID> directionZ;

        [ProtoMember(268)]
        public PersistentParticleSystemNestedMinMaxCurve<TID> gravity;

        [ProtoMember(269)]
        public PersistentParticleSystemNestedMinMaxCurve<TID> rotationSpeed;

        [ProtoMember(270)]
        public PersistentParticleSystemNestedMinMaxCurve<TID> rotationAttraction;

        [ProtoMember(271)]
        public PersistentParticleSystemNestedMinMaxCurve<TID> drag;

        [ProtoMember(272)]
        public PersistentParticleSystemNestedMinMaxCurve<TID> vectorFieldSpeed;

        [ProtoMember(273)]
        public PersistentParticleSystemNestedMinMaxCurve<TID> vectorFieldAttraction;
    }
}
