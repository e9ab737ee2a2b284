/*
 * Reports placeholder wrist angles for one side. With only the elbow and hand points there is no
 * hand orientation, so when both are present every angle is 0 and both validities are marked valid
 * with low confidence; otherwise they stay undefined.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    public sealed class WristAnglesCalculator
    {
        private readonly NumericsSettings _num;
        private readonly BodySide _side;

        public WristAnglesCalculator(BodySide side, NumericsSettings num)
        {
            _side = side;
            _num = num;
        }

        public WristAngles Compute(PoseSnapshot pose, SegmentFrames frames)
        {
            var outg = new WristAngles
            {
                FlexionValid   = AngleValidity.Undef,
                DeviationValid = AngleValidity.Undef,
                Notes          = "Hand orientation underdetermined with single hand point; reporting 0 with low confidence."
            };

            // Only the elbow and hand are looked up, and the side picks which pair.
            HumanBodyBones elbow = _side == BodySide.Right ? HumanBodyBones.RightLowerArm : HumanBodyBones.LeftLowerArm;
            HumanBodyBones hand  = _side == BodySide.Right ? HumanBodyBones.RightHand : HumanBodyBones.LeftHand;

            Vector3 pElb, pHand;
            if (!pose.TryGet(elbow, out pElb) || !pose.TryGet(hand, out pHand))
                return outg;

            // These zeros mean the angle was not measured, not that the wrist is neutral; only
            // LowConfidence tells the two apart.
            outg.FlexionDeg = 0f;
            outg.ExtensionDeg = 0f;
            outg.UlnarDeviationDeg = 0f;
            outg.RadialDeviationDeg = 0f;
            outg.FlexionValid   = new AngleValidity { Valid = true, LowConfidence = true };
            outg.DeviationValid = new AngleValidity { Valid = true, LowConfidence = true };

            return outg;
        }
    }
}
