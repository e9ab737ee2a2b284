/*
 * Derives ankle dorsiflexion/plantarflexion, subtalar inversion/eversion and foot progression for
 * one leg from bone positions alone, all measured in the caller's pelvis frame. Compute builds a
 * shank vector and a foot vector, projects both onto one pelvis plane per angle, and reads a
 * signed angle about that plane's normal; each validity flag changes only when its projections are
 * non-degenerate.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{   public sealed class AnkleFootAnglesCalculator {
        private readonly NumericsSettings _num; private readonly BodySide _side;
        private readonly BiomechConventions _conv;
        public AnkleFootAnglesCalculator(BodySide side, BiomechConventions conv, NumericsSettings num){ _side=side; _conv=conv; _num=num; }

        public AnkleFootAngles Compute(PoseSnapshot pose, SegmentFrames frames){
            // Subtalar validity starts as valid with low confidence, while the ankle and
            // progression flags start undefined.
            var res = new AnkleFootAngles{ AnkleValid=AngleValidity.Undef, SubtalarValid=new AngleValidity{Valid=true,LowConfidence=true}, FPAValid=AngleValidity.Undef, Notes="Positions-only approximations."};
            var foot  = _side==BodySide.Right ? HumanBodyBones.RightFoot : HumanBodyBones.LeftFoot;
            var toes  = _side==BodySide.Right ? HumanBodyBones.RightToes : HumanBodyBones.LeftToes;
            var shin  = _side==BodySide.Right ? HumanBodyBones.RightLowerLeg : HumanBodyBones.LeftLowerLeg;
            // Without shin and foot positions nothing can be measured, so the result returns with
            // its initial flags.
            if(!pose.TryGet(shin,out var P_sh) || !pose.TryGet(foot,out var P_fo)) return res;

            // The shank vector points from the foot up to the shin; coincident points end the
            // computation here.
            Vector3 f = P_sh - P_fo; if(!KinematicsMath.SafeNormalize(ref f, _num.Eps)) return res;
            // If the toe bone is missing, pelvis Z is used as the foot direction instead.
            Vector3 t = pose.TryGet(toes,out var P_toe) ? P_toe - P_fo : frames.Pelvis.Z;
            KinematicsMath.SafeNormalize(ref t, _num.Eps);

            var P = frames.Pelvis;
            // Both vectors are projected onto the sagittal plane, the plane normal to pelvis X. A
            // signed angle about X below the 90 degree neutral is dorsiflexion.
            var f_lat = f - Vector3.Dot(f,P.X)*P.X; var t_lat = t - Vector3.Dot(t,P.X)*P.X;
            if (KinematicsMath.SafeNormalize(ref f_lat,_num.Eps) && KinematicsMath.SafeNormalize(ref t_lat,_num.Eps)){
                // Example: a signed angle of 80 gives s = 10, so 10 degrees dorsiflexion and 0
                // plantarflexion; 100 gives s = -10, so 10 degrees plantarflexion.
                float s = 90f - Vector3.SignedAngle(f_lat,t_lat,P.X);
                res.DorsiflexionDeg = Mathf.Max(0f,  s);
                res.PlantarflexionDeg= Mathf.Max(0f, -s);
                res.AnkleValid = AngleValidity.Ok;
            }

            // Inversion/eversion uses the frontal plane normal to pelvis Z; a positive signed
            // angle about Z counts as inversion, a negative one as eversion, so only one of the
            // pair is non-zero.
            var f_ap = f - Vector3.Dot(f,P.Z)*P.Z; var t_ap = t - Vector3.Dot(t,P.Z)*P.Z;
            if (KinematicsMath.SafeNormalize(ref f_ap,_num.Eps) && KinematicsMath.SafeNormalize(ref t_ap,_num.Eps)){
                float s2 = Vector3.SignedAngle(f_ap,t_ap,P.Z);
                res.InversionDeg = Mathf.Max(0f,  s2);
                res.EversionDeg  = Mathf.Max(0f, -s2);
                res.SubtalarValid = new AngleValidity{Valid=true,LowConfidence=true};
            }

            // Foot progression is measured against pelvis Z or world forward, chosen by the
            // conventions; both directions are flattened onto the plane normal to pelvis Y and the
            // angle is signed about that up axis.
            Vector3 fwd = _conv.FootProgressionVsPelvis ? P.Z : Vector3.forward;
            var up = P.Y;
            var ft = t - Vector3.Dot(t,up)*up; var fa = fwd - Vector3.Dot(fwd,up)*up;
            if (KinematicsMath.SafeNormalize(ref ft,_num.Eps) && KinematicsMath.SafeNormalize(ref fa,_num.Eps)){
                res.FootProgressionDeg = Vector3.SignedAngle(fa,ft,up);
                res.FPAValid = AngleValidity.Ok;
            }
            return res;
        }
    }
}
