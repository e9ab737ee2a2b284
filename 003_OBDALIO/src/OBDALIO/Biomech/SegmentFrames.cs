/*
 * Builds anatomical coordinate frames from a pose snapshot. Thorax and pelvis get full orthonormal
 * axes, while each limb joint frame gets only an origin copied from its bone position. TryBuild
 * succeeds only if both trunk frames can be orthonormalized and all twelve limb bones exist.
 * Frame.IsValid checks for unit-length, mutually perpendicular axes, so the origin-only joint
 * frames never pass it.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    public struct Frame
    {
        public Vector3 Origin;
        public Vector3 X, Y, Z;

        public bool IsValid
        {
            get
            {
                // A squared length above 0.9 means a length above about 0.95, and a dot below 0.01
                // means within about 0.6 degrees of perpendicular. A default Frame fails.
                const float k = 0.9f;
                return X.sqrMagnitude > k && Y.sqrMagnitude > k && Z.sqrMagnitude > k &&
                       Mathf.Abs(Vector3.Dot(X, Y)) < 0.01f &&
                       Mathf.Abs(Vector3.Dot(Y, Z)) < 0.01f &&
                       Mathf.Abs(Vector3.Dot(Z, X)) < 0.01f;
            }
        }
    }

    public sealed class SegmentFrames
    {
        public Frame Thorax, Pelvis;
        public Frame RightShoulder, RightElbow, RightWrist, RightHip, RightKnee, RightAnkle, RightFoot;
        public Frame LeftShoulder,  LeftElbow,  LeftWrist,  LeftHip,  LeftKnee,  LeftAnkle,  LeftFoot;
    }

    public sealed class SegmentFrameBuilder
    {
        private readonly NumericsSettings _num;
        public SegmentFrameBuilder(NumericsSettings numerics) { _num = numerics; }

        public bool TryBuild(PoseSnapshot pose, out SegmentFrames frames)
        {
            // Steps run in order and stop at the first failure, so a false result may still leave
            // thorax, pelvis or some origins set.
            frames = new SegmentFrames();
            if (!TryBuildThorax(pose, out frames.Thorax)) return false;
            if (!TryBuildPelvis(pose, out frames.Pelvis)) return false;

            if (!pose.TryGet(HumanBodyBones.RightUpperArm, out frames.RightShoulder.Origin) ||
                !pose.TryGet(HumanBodyBones.RightLowerArm, out frames.RightElbow.Origin) ||
                !pose.TryGet(HumanBodyBones.RightHand,     out frames.RightWrist.Origin) ||
                !pose.TryGet(HumanBodyBones.RightUpperLeg, out frames.RightHip.Origin) ||
                !pose.TryGet(HumanBodyBones.RightLowerLeg, out frames.RightKnee.Origin) ||
                !pose.TryGet(HumanBodyBones.RightFoot,     out frames.RightAnkle.Origin)) return false;
            // The foot frame shares the ankle position as its origin.
            frames.RightFoot.Origin = frames.RightAnkle.Origin;

            if (!pose.TryGet(HumanBodyBones.LeftUpperArm,   out frames.LeftShoulder.Origin) ||
                !pose.TryGet(HumanBodyBones.LeftLowerArm,   out frames.LeftElbow.Origin) ||
                !pose.TryGet(HumanBodyBones.LeftHand,       out frames.LeftWrist.Origin) ||
                !pose.TryGet(HumanBodyBones.LeftUpperLeg,   out frames.LeftHip.Origin) ||
                !pose.TryGet(HumanBodyBones.LeftLowerLeg,   out frames.LeftKnee.Origin) ||
                !pose.TryGet(HumanBodyBones.LeftFoot,       out frames.LeftAnkle.Origin)) return false;
            frames.LeftFoot.Origin = frames.LeftAnkle.Origin;

            return true;
        }

        /// <summary>
        /// Y runs from Hips up to the first of Neck, UpperChest or Chest that is found. X is the
        /// left-to-right shoulder line made perpendicular to Y, and the origin is the midpoint of
        /// Hips and that upper bone.
        /// </summary>
        private bool TryBuildThorax(PoseSnapshot pose, out Frame thorax)
        {
            thorax = default;
            Vector3 pelvis;
            if (!pose.TryGet(HumanBodyBones.Hips, out pelvis))
                return false;

            Vector3 upper;
            if (!pose.TryGet(HumanBodyBones.Neck, out upper)
                && !pose.TryGet(HumanBodyBones.UpperChest, out upper)
                && !pose.TryGet(HumanBodyBones.Chest, out upper))
                return false;

            Vector3 lShoulder;
            if (!pose.TryGet(HumanBodyBones.LeftShoulder,  out lShoulder)) return false;
            Vector3 rShoulder;
            if (!pose.TryGet(HumanBodyBones.RightShoulder, out rShoulder)) return false;

            Vector3 yAxis = (upper - pelvis);
            Vector3 xHint = (rShoulder - lShoulder);
            Vector3 z     = Vector3.Cross(yAxis, xHint);

            // Fails when the trunk or shoulder vector is shorter than Eps in squared length, or
            // when the shoulder line is parallel to the trunk.
            return KinematicsMath.Orthonormalize((pelvis + upper) * 0.5f, ref yAxis, ref xHint, ref z, _num.Eps, out thorax);
        }

        /// <summary>
        /// Same construction with Hips as origin and the hip line as X hint, but the upper bone is
        /// taken from Spine first, then Chest, then UpperChest.
        /// </summary>
        private bool TryBuildPelvis(PoseSnapshot pose, out Frame pelvis)
        {
            pelvis = default;
            Vector3 origin;
            if (!pose.TryGet(HumanBodyBones.Hips, out origin))
                return false;

            Vector3 lHip, rHip;
            if (!pose.TryGet(HumanBodyBones.LeftUpperLeg,  out lHip)) return false;
            if (!pose.TryGet(HumanBodyBones.RightUpperLeg, out rHip)) return false;

            Vector3 upper;
            if (!pose.TryGet(HumanBodyBones.Spine,   out upper)
                && !pose.TryGet(HumanBodyBones.Chest,  out upper)
                && !pose.TryGet(HumanBodyBones.UpperChest, out upper))
                return false;

            Vector3 yAxis = (upper - origin);
            Vector3 xHint = (rHip - lHip);
            Vector3 z     = Vector3.Cross(yAxis, xHint);

            return KinematicsMath.Orthonormalize(origin, ref yAxis, ref xHint, ref z, _num.Eps, out pelvis);
        }
    }
}
