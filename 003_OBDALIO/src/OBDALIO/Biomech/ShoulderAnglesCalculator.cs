/*
 * Expresses one upper arm's direction in the thorax frame as elevation E and plane angle phi, then
 * splits them into abduction/adduction and flexion/extension. It also adds a continuous 0–360
 * abduction angle and an axial rotation derived from the forearm. Left-side signs are mirrored so
 * both arms read alike. Axial rotation also needs the hand and a bent, non-vertical arm; otherwise
 * it is NaN and undefined.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    public sealed class ShoulderAnglesCalculator
    {
        private readonly BiomechConventions _conv;
        private readonly NumericsSettings _num;
        private readonly BodySide _side;

        public ShoulderAnglesCalculator(BodySide side, BiomechConventions conv, NumericsSettings num)
        {
            _side = side;
            _conv = conv;
            _num = num;
        }

        public ShoulderAngles Compute(PoseSnapshot pose, SegmentFrames frames)
        {
            var outg = new ShoulderAngles
            {
                AbductionValid = AngleValidity.Undef,
                FlexionValid   = AngleValidity.Undef,
                AxialValid     = AngleValidity.Undef,
                Notes          = "Thorax-referenced (positions-only). Elevation/Plane decomposition with side-aware signs."
            };

            HumanBodyBones shoulder = _side == BodySide.Right ? HumanBodyBones.RightUpperArm : HumanBodyBones.LeftUpperArm;
            HumanBodyBones elbow    = _side == BodySide.Right ? HumanBodyBones.RightLowerArm : HumanBodyBones.LeftLowerArm;
            HumanBodyBones wrist    = _side == BodySide.Right ? HumanBodyBones.RightHand : HumanBodyBones.LeftHand;

            Vector3 pU, pF, pH;
            if (!pose.TryGet(shoulder, out pU) || !pose.TryGet(elbow, out pF) || !pose.TryGet(wrist, out pH))
            {
                outg.Notes += " Missing upper/forearm/hand.";
                return outg;
            }

            Frame ms = frames.Thorax;
            Vector3 yT = ms.Y;
            Vector3 xT = ms.X;
            Vector3 zT = ms.Z;

            Vector3 uHat = (pF - pU);
            if (!KinematicsMath.SafeNormalize(ref uHat, _num.Eps)) return outg;
            Vector3 vHat = (pH - pF);
            bool haveHand = KinematicsMath.SafeNormalize(ref vHat, _num.Eps);

            // Thorax X points to the right shoulder, so sign makes lateral read positive on either
            // side.
            float sign = _side == BodySide.Right ? +1f : -1f;
            float dy = Vector3.Dot(uHat, yT);
            float dx = Vector3.Dot(uHat, xT);
            float dz = Vector3.Dot(uHat, zT);

            // Measured from straight down: a hanging arm (dy=-1) gives 0, a level arm 90 and an
            // overhead arm 180.
            float E = Mathf.Acos(Mathf.Clamp(-dy, -1f, 1f)) * Mathf.Rad2Deg;
            E = KinematicsMath.DeadBand(E, _num.DeadBandDeg);

            // phi is 0 for lateral, 90 forward, -90 backward and ±180 across the body.
            float xSide = sign * dx;
            float phi = Mathf.Atan2(dz, xSide) * Mathf.Rad2Deg; // + anterior
            phi = KinematicsMath.DeadBand(phi, _num.DeadBandDeg);

            float cP = Mathf.Cos(phi * Mathf.Deg2Rad);
            float sP = Mathf.Sin(phi * Mathf.Deg2Rad);

            // An arm level and forward gives E=90 and phi=90, so flexion is 90 and abduction near
            // 0. An arm straight out sideways gives phi=0 and abduction 90, and across the chest
            // phi=180 puts E into adduction.
            float abd  = Mathf.Max(0f,  E * cP);
            float add  = Mathf.Max(0f, -E * cP);
            float flex = Mathf.Max(0f,  E * sP);
            float ext  = Mathf.Max(0f, -E * sP);

            outg.AbductionDeg = abd;
            outg.AdductionDeg = add;
            outg.FlexionDeg   = flex;
            outg.ExtensionDeg = ext;

            outg.AbductionValid = AngleValidity.Ok;
            outg.FlexionValid   = AngleValidity.Ok;
            outg.Notes += $"  E={E:0.##}°, φ={phi:0.##}°";

            // Stays NaN when the arm points almost straight forward or back, because its
            // frontal-plane projection falls under ProjectionMin.
            outg.Abduction0to360Deg = float.NaN;
            {
                Vector3 barA = sign > 0 ? zT : -zT;
                Vector3 barD = -yT;

                // Removing the forward component leaves the arm's frontal-plane projection. It is
                // measured from straight down, around the forward axis for the right arm and the
                // backward axis for the left.
                Vector3 uYZ = (uHat - dz * zT);
                if (KinematicsMath.SafeNormalize(ref uYZ, _num.ProjectionMin))
                {
                    float signed = Vector3.SignedAngle(barD, uYZ, barA);
                    if (signed < 0f) signed += 360f; // align with continuity [0,360)
                    outg.Abduction0to360Deg = KinematicsMath.Wrap0To360(signed);
                }

                // A hanging arm is pinned to 0, since near straight down the projected angle could
                // otherwise land just under 360.
                if (dy < -0.999f && Mathf.Abs(xSide) < 0.02f)
                    outg.Abduction0to360Deg = 0f;
            }

            // n0 fails when the arm lies along thorax Y and n1 fails with a straight elbow; a
            // missing hand also skips this step.
            Vector3 n0 = Vector3.Cross(yT, uHat);
            Vector3 n1 = Vector3.Cross(uHat, vHat);

            bool ok0 = KinematicsMath.SafeNormalize(ref n0, _num.Eps);
            bool ok1 = haveHand && KinematicsMath.SafeNormalize(ref n1, _num.Eps);
            if (ok0 && ok1)
            {
                // Compares the plane through the trunk and arm with the plane through the arm and
                // forearm, measured around the upper arm and mirrored for the left arm.
                float tau = sign * Vector3.SignedAngle(n0, n1, uHat);
                tau = KinematicsMath.DeadBand(tau, _num.DeadBandDeg);

                outg.ExternalRotationDeg = Mathf.Max(0f, tau);
                outg.InternalRotationDeg = Mathf.Max(0f, -tau);
                outg.AxialValid = AngleValidity.Ok;
                outg.IsAxialObservable = true;
            }
            else
            {
                outg.ExternalRotationDeg = float.NaN;
                outg.InternalRotationDeg = float.NaN;
                outg.AxialValid = AngleValidity.Undef;
                outg.IsAxialObservable = false;
            }

            return outg;
        }
    }
}
