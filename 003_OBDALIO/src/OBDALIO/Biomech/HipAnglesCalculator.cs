/*
 * Computes hip angles for one leg in the pelvis frame from hip, knee and foot positions. The thigh
 * direction is split into an elevation from straight down and an azimuth around pelvis Y, which
 * combine into abduction/adduction and flexion/extension; axial rotation compares the plane of
 * vertical and thigh with the plane of thigh and shank.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    public sealed class HipAnglesCalculator {
        private readonly NumericsSettings _num;
        private readonly BodySide _side;

        public HipAnglesCalculator(BodySide side, NumericsSettings num){ _side=side; _num=num; }

        public HipAngles Compute(PoseSnapshot pose, SegmentFrames frames){
            var res = new HipAngles
            {
                AbductionValid   = AngleValidity.Undef,
                FlexionValid     = AngleValidity.Undef,
                AxialValid = AngleValidity.Undef,
                Notes = "Pelvis-referenced. Elevation/Plane decomposition; side-aware; stabilized near singularities."
            };

            var hip   = _side==BodySide.Right? HumanBodyBones.RightUpperLeg: HumanBodyBones.LeftUpperLeg;
            var knee  = _side==BodySide.Right? HumanBodyBones.RightLowerLeg: HumanBodyBones.LeftLowerLeg;

            if(!pose.TryGet(hip,out var PH) || !pose.TryGet(knee,out var PK)) return res;

            var P = frames.Pelvis;
            Vector3 vUp=P.Y, vRight=P.X, vLat=P.Z;

            Vector3 d = PK - PH; if(!KinematicsMath.SafeNormalize(ref d,_num.Eps)) return res;

            // Flips the pelvis X component for the left leg so one sign means the same
            // side-relative direction on both legs.
            var sMul = _side==BodySide.Right? +1f : -1f;
            float dUp = Vector3.Dot(d,vUp), dRight = Vector3.Dot(d,vRight), dLat=Vector3.Dot(d,vLat);
            float dR = sMul*dRight;

            // Elevation of the thigh from straight down: dUp = -1 gives 0 degrees and a horizontal
            // thigh gives 90.
            float angVert = Mathf.Acos(Mathf.Clamp(-dUp, -1f, 1f)) * Mathf.Rad2Deg;
            angVert = KinematicsMath.DeadBand(angVert, _num.DeadBandDeg);

            // Azimuth of the thigh around pelvis Y, measured from the side-adjusted X component
            // toward Z.
            float phi = Mathf.Atan2(dLat, dR) * Mathf.Rad2Deg;
            phi = KinematicsMath.DeadBand(phi, _num.DeadBandDeg);

            float cosPhi = Mathf.Cos(phi * Mathf.Deg2Rad);
            float sinPhi = Mathf.Sin(phi * Mathf.Deg2Rad);

            // angVert is non-negative, so the signs of cosine and sine pick each pair: with
            // angVert 30, phi 0 gives 30 abduction, phi 180 gives 30 adduction, phi 90 gives 30
            // flexion and phi -90 gives 30 extension.
            float abdPos = Mathf.Max(0f, angVert * cosPhi);
            float addPos = Mathf.Max(0f, -angVert * cosPhi);
            float flxPos = Mathf.Max(0f, angVert * sinPhi);
            float extPos = Mathf.Max(0f, -angVert * sinPhi);

            res.AbductionDeg = abdPos; res.AdductionDeg = addPos; res.FlexionDeg = flxPos; res.ExtensionDeg = extPos;
            res.AbductionValid = AngleValidity.Ok; res.FlexionValid = AngleValidity.Ok;

            // Near straight down or straight up the azimuth is unstable, so both pairs are flagged
            // low confidence.
            if (Mathf.Sin(angVert*Mathf.Deg2Rad) < 0.02f){
                res.AbductionValid = new AngleValidity{Valid=true, LowConfidence=true};
                res.FlexionValid  = new AngleValidity{Valid=true, LowConfidence=true};
                res.Notes += " Plane ill-defined near vertical (low confidence for Abd/Add & Flex/Ext).";
            }

            // If the foot is missing or the shank is degenerate, AxialValid stays Undef; if either
            // plane normal collapses (thigh along vertical, or a straight knee) it is marked
            // undefined instead.
            if(pose.TryGet(knee,out var P_kp)){
                if(pose.TryGet(_side==BodySide.Right?HumanBodyBones.RightFoot:HumanBodyBones.LeftFoot,out var P_foot)){
                    var z_shank = P_foot - P_kp;
                    if(KinematicsMath.SafeNormalize(ref z_shank,_num.Eps)){
                        var pelvisPlane = Vector3.Cross(vUp, d);
                        var shankPlane  = Vector3.Cross(d, z_shank);
                        bool ok1 = KinematicsMath.SafeNormalize(ref pelvisPlane,_num.Eps);
                        bool ok2 = KinematicsMath.SafeNormalize(ref shankPlane,_num.Eps);
                        if(ok1 && ok2){
                            // Rotation is signed about the thigh direction: positive is reported
                            // as external, negative as internal.
                            float signedAxial = Vector3.SignedAngle(pelvisPlane, shankPlane, d);
                            signedAxial = KinematicsMath.DeadBand(signedAxial, _num.DeadBandDeg);
                            res.ExternalRotationDeg = Mathf.Max(0f,  signedAxial);
                            res.InternalRotationDeg = Mathf.Max(0f, -signedAxial);
                            res.AxialValid = AngleValidity.Ok;
                        } else res.AxialValid = new AngleValidity{Valid=false, Undefined=true};
                    }
                }
            }
            return res;
        }
    }
}
