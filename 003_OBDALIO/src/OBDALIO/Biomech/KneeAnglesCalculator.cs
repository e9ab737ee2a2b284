/*
 * Computes knee angles for one leg from the hip, knee and ankle positions and the pelvis frame.
 * Flexion comes from the thigh–shank angle, while varus/valgus and tibial rotation compare those
 * vectors with pelvis axes and stay low confidence. A missing bone or a zero-length segment
 * returns early with the defaults.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    public sealed class KneeAnglesCalculator
    {
        private readonly NumericsSettings _num;
        private readonly BodySide _side;

        public KneeAnglesCalculator(BodySide side, NumericsSettings num)
        {
            _side = side;
            _num = num;
        }

        public KneeAngles Compute(PoseSnapshot pose, SegmentFrames frames)
        {
            // SecondaryValid starts as valid with low confidence, even on early return.
            var outg = new KneeAngles
            {
                FlexionValid = AngleValidity.Undef,
                SecondaryValid = new AngleValidity { Valid = true, LowConfidence = true },
                Notes = "Positions-only. Flexion=0 at extension; secondary DOFs low confidence."
            };

            HumanBodyBones hip   = _side == BodySide.Right ? HumanBodyBones.RightUpperLeg : HumanBodyBones.LeftUpperLeg;
            HumanBodyBones knee  = _side == BodySide.Right ? HumanBodyBones.RightLowerLeg : HumanBodyBones.LeftLowerLeg;
            HumanBodyBones ankle = _side == BodySide.Right ? HumanBodyBones.RightFoot : HumanBodyBones.LeftFoot;

            Vector3 pHip, pKnee, pAnkle;
            if (!pose.TryGet(hip, out pHip) || !pose.TryGet(knee, out pKnee) || !pose.TryGet(ankle, out pAnkle))
                return outg;

            // Both vectors leave the knee, u toward the hip and v toward the ankle.
            Vector3 u = pHip - pKnee;
            Vector3 v = pAnkle - pKnee;
            if (!KinematicsMath.SafeNormalize(ref u, _num.Eps) || !KinematicsMath.SafeNormalize(ref v, _num.Eps))
                return outg;

            // A straight leg gives theta 180 and flexion 0, and theta 100 gives 80. DeadBand
            // zeroes flexion within 2 degrees of 0 and snaps values within 2 of 180 to 180.
            float thetaDeg = Mathf.Acos(Mathf.Clamp(Vector3.Dot(u, v), -1f, 1f)) * Mathf.Rad2Deg;
            float flexion  = Mathf.Max(0f, 180f - thetaDeg);
            outg.FlexionDeg  = KinematicsMath.DeadBand(flexion, _num.DeadBandDeg);
            outg.ExtensionDeg = 0f;
            outg.FlexionValid = AngleValidity.Ok;

            // A sine below 0.02 means theta lies within about 1.15 degrees of 0 or 180, where the
            // thigh–shank plane is ill-defined, so flexion is downgraded.
            float sinTheta = Mathf.Sin(thetaDeg * Mathf.Deg2Rad);
            if (Mathf.Abs(sinTheta) < 0.02f)
            {
                outg.FlexionValid = new AngleValidity { Valid = true, LowConfidence = true };
                outg.Notes += " Near-straight singularity (hinge axis unstable).";
            }

            var pel = frames.Pelvis;
            Vector3 mPelvY = pel.Y;
            Vector3 mPelvZ = -pel.Z;

            // Only gates the varus/valgus step, which is skipped when the thigh is parallel to
            // pelvis Y.
            Vector3 hingeAxis = Vector3.Cross(u, mPelvY);
            if (KinematicsMath.SafeNormalize(ref hingeAxis, _num.Eps))
            {
                // Backward pelvis Z and the shank are both projected onto the plane normal to the
                // thigh before they are compared.
                Vector3 uProj = mPelvZ - Vector3.Dot(mPelvZ, u) * u;
                Vector3 vProj = v - Vector3.Dot(v, u) * u;
                if (KinematicsMath.SafeNormalize(ref uProj, _num.Eps) && KinematicsMath.SafeNormalize(ref vProj, _num.Eps))
                {
                    // Signed around the thigh and mirrored for the side, so a knee knocked in reads
                    // valgus (+) on either leg.
                    float varValg = Vector3.SignedAngle(uProj, vProj, u) * (_side == BodySide.Right ? -1f : 1f);
                    // Unlike flexion, these are not dead-banded, and at most one of the pair is
                    // nonzero.
                    outg.ValgusDeg = Mathf.Max(0f, varValg);
                    outg.VarusDeg  = Mathf.Max(0f, -varValg);
                }
            }

            // Compares a lateral axis built from pelvis Y and the thigh with the thigh–shank plane
            // normal, so this step is skipped on a straight or fully folded leg.
            Vector3 tibX = Vector3.Cross(mPelvY, u);
            Vector3 tFootX = Vector3.Cross(u, v);
            if (KinematicsMath.SafeNormalize(ref tibX, _num.Eps) && KinematicsMath.SafeNormalize(ref tFootX, _num.Eps))
            {
                float yaw = Vector3.SignedAngle(tibX, tFootX, u);
                outg.TibialExternalDeg = Mathf.Max(0f, yaw);
                outg.TibialInternalDeg = Mathf.Max(0f, -yaw);
            }

            return outg;
        }
    }
}
