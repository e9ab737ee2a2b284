/*
 * Measures elbow flexion for one arm as the angle between the upper-arm and forearm vectors
 * meeting at the elbow, using positions only; pronation and supination are always returned
 * undefined, and each early exit appends its reason to Notes.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{   public sealed class ElbowAnglesCalculator {
        private readonly NumericsSettings _num; private readonly BodySide _side;
        public ElbowAnglesCalculator(BodySide side, NumericsSettings num){ _side=side; _num=num; }

        public ElbowAngles Compute(PoseSnapshot pose, SegmentFrames frames){
            var res = new ElbowAngles{ FlexionValid=AngleValidity.Undef, PronationValid=AngleValidity.Undef, Notes="Positions-only. Flexion=0 at full extension; hinge axis low confidence near straight." };
            var upper = _side==BodySide.Right? HumanBodyBones.RightUpperArm: HumanBodyBones.LeftUpperArm;
            var fore  = _side==BodySide.Right? HumanBodyBones.RightLowerArm: HumanBodyBones.LeftLowerArm;
            var hand  = _side==BodySide.Right? HumanBodyBones.RightHand    : HumanBodyBones.LeftHand;

            if(!pose.TryGet(upper,out var Pu)||!pose.TryGet(fore,out var Pf)||!pose.TryGet(hand,out var Ph)){ res.Notes+=" Missing bones."; return res; }

            // Both vectors start at the elbow, so a straight arm makes them opposite and gives a
            // raw angle of 180 degrees.
            Vector3 ua = Pu - Pf; Vector3 fh = Ph - Pf;
            if(!KinematicsMath.SafeNormalize(ref ua,_num.Eps) || !KinematicsMath.SafeNormalize(ref fh,_num.Eps)){ res.Notes+=" Degenerate segment vectors."; return res; }

            float rawDeg = Mathf.Acos(Mathf.Clamp(Vector3.Dot(ua, fh), -1f, 1f)) * Mathf.Rad2Deg;
            // Example: raw 90 gives 90 degrees flexion and raw 180 gives 0; Acos never exceeds
            // 180, so the extension value computed next stays 0.
            float flex = Mathf.Max(0f, 180f - rawDeg);
            float ext = Mathf.Max(0f, rawDeg - 180f);
            flex = KinematicsMath.DeadBand(flex, _num.DeadBandDeg);

            res.FlexionDeg   = flex;
            res.ExtensionDeg = ext;
            res.FlexionValid = AngleValidity.Ok;

            // The sine drops below 0.02 within about 1.15 degrees of fully straight or fully
            // folded, where the hinge plane is poorly defined.
            if (Mathf.Sin(rawDeg * Mathf.Deg2Rad) < 0.02f){
                res.FlexionValid = new AngleValidity{Valid=true, LowConfidence=true};
                res.Notes += " Near-straight singularity (low hinge-axis confidence).";
            }

            res.PronationDeg = 0f; res.SupinationDeg = 0f; // requires palm/hand frame
            res.PronationValid = new AngleValidity{Valid=false, Undefined=true};
            res.Notes += " Pronation/Supination undefined (requires palm/hand frame).";
            return res;
        }
    }
}
