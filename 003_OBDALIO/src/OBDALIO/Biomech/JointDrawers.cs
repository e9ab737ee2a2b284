/*
 * Turns joint angle values into arc and label descriptions for a renderer to draw later. Each
 * drawer's Build reads one side's angle record and bone positions from the shared DrawerContext
 * and appends ArcSpec and LabelSpec items to lists the caller owns. A drawer returns without
 * adding anything when a bone position it needs, or a usable radius, is missing. Shoulder, hip and
 * ankle arcs are oriented by thorax or pelvis frame axes and sized by RadiusResolver. Elbow and
 * knee arcs take their plane from three limb points and their size from the distal segment. Paired
 * motions share a plane and start direction, so the opposite motion gets a negated sweep and a
 * smaller radius multiplier to keep the arcs apart.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBDALIO.Biomech
{
    // ---------------- Shoulder arcs ----------------

    public static class ShoulderDrawer
    {
        /// <summary>
        /// Shoulder arcs all start from thorax-down and are sized from shoulder width; each arc is
        /// added only when its flag is on, its validity gate passes and its value is positive.
        /// </summary>
        public static void Build(DrawerContext ctx, BodySide side, ShoulderVisualFlags flags, List<ArcSpec> arcs, List<LabelSpec> labels)
        {
            // The sign choices on these thorax axes set which way a positive sweep turns; flipping
            // one reverses every arc built on it.
            var th = ctx.Frames.Thorax;
            var upThorax = th.Y;   // cranial
            var anterior = -th.X;  // turns down toward forward
            var medial = -th.Z;
            var sh = side == BodySide.Right ? ctx.Angles.RightShoulder : ctx.Angles.LeftShoulder;
            var shoulder = side == BodySide.Right ? HumanBodyBones.RightUpperArm : HumanBodyBones.LeftUpperArm;
            // Without an upper-arm position nothing is added for this side, not even the badge
            // label.
            if (!ctx.Estimator.TryGetPosition(shoulder, out var origin)) return;
            float radius = RadiusResolver.ShoulderRadius(ctx.Estimator, ctx.GlobalRadiusScale, flags.localRadiusScale);
            // A zero global or local scale gives a zero radius, which skips the arcs and also the
            // badge.
            if (radius < 1e-6f) return;
            var defaultDir = -upThorax; // start aligned with downward
            // The normal is mirrored between sides (+Z on the right, -Z on the left), so the same
            // positive abduction value sweeps in mirrored directions on the two arms.
            var planeNormal = side == BodySide.Right ? -medial : medial;
            // Abduction and adduction are both gated by AbductionValid; adduction reuses the plane
            // with a negated sweep, so it turns the opposite way from the same start.
            if (flags.showAbduction && sh.AbductionValid.Valid && sh.AbductionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=planeNormal, startDirection=defaultDir, sweepDegrees=sh.AbductionDeg, radius=radius, color=ctx.Palette.abduction, valid=true });
            if (flags.showAdduction && sh.AbductionValid.Valid && sh.AdductionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=planeNormal, startDirection=defaultDir, sweepDegrees=-sh.AdductionDeg, radius=radius*0.9f, color=ctx.Palette.adduction, valid=true });
            // Flexion and extension rotate about the anterior axis from the same downward start,
            // at 0.8 and 0.7 of the radius, so they sit inside the ab/adduction arcs.
            if (flags.showFlexion && sh.FlexionValid.Valid && sh.FlexionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=anterior, startDirection=defaultDir, sweepDegrees=sh.FlexionDeg, radius=radius*0.8f, color=ctx.Palette.flexion, valid=true });
            if (flags.showExtension && sh.FlexionValid.Valid && sh.ExtensionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=anterior, startDirection=defaultDir, sweepDegrees=-sh.ExtensionDeg, radius=radius*0.7f, color=ctx.Palette.extension, valid=true });
            // The continuous arc is gated only on NaN, not on a validity flag, so it can sweep up
            // to a full turn (e.g. 270°) at 1.05× radius, drawn in abduction colour at 0.6 alpha
            // just outside the other arcs.
            if (flags.showAbductionContinuous360 && !float.IsNaN(sh.Abduction0to360Deg))
                arcs.Add(new ArcSpec { origin=origin, planeNormal=planeNormal, startDirection=defaultDir, sweepDegrees=sh.Abduction0to360Deg, radius=radius*1.05f, color=new Color(ctx.Palette.abduction.r, ctx.Palette.abduction.g, ctx.Palette.abduction.b, 0.6f), valid=true });

            if (flags.showValidityBadges)
            {
                var tag = (side == BodySide.Right ? "R-SH" : "L-SH");
                var parts = new List<string>();
                // Values at or below 0.5° are left out; "0" formatting rounds to whole degrees,
                // e.g. 37.6 prints as "Abd:38".
                if (sh.AbductionDeg > 0.5f) parts.Add("Abd:" + sh.AbductionDeg.ToString("0"));
                if (sh.AdductionDeg > 0.5f) parts.Add("Add:" + sh.AdductionDeg.ToString("0"));
                if (sh.FlexionDeg > 0.5f) parts.Add("Flex:" + sh.FlexionDeg.ToString("0"));
                if (sh.ExtensionDeg > 0.5f) parts.Add("Ext:" + sh.ExtensionDeg.ToString("0"));
                // Rotation values are added to the badge only when the axial rotation is flagged
                // observable.
                if (sh.IsAxialObservable)
                {
                    if (sh.InternalRotationDeg > 0.5f) parts.Add("IR:" + sh.InternalRotationDeg.ToString("0"));
                    if (sh.ExternalRotationDeg > 0.5f) parts.Add("ER:" + sh.ExternalRotationDeg.ToString("0"));
                }
                var text = tag + " " + string.Join(" ", parts);
                // The badge floats above the joint along thorax-up at 1.2× the arc radius, clear
                // of the outermost 1.05× arc.
                labels.Add(new LabelSpec { worldPos=origin + upThorax*(radius*1.2f), text=text, color=ctx.Palette.Label, billboard=true, size=0.05f, valid=true });
            }
        }
    }

    // ---------------- Elbow arcs ----------------

    public static class ElbowDrawer
    {
        /// <summary>
        /// Elbow arcs lie in the plane of shoulder, elbow and wrist, so they follow the arm's own
        /// orientation rather than a body frame.
        /// </summary>
        public static void Build(DrawerContext ctx, BodySide side, ElbowVisualFlags flags, List<ArcSpec> arcs, List<LabelSpec> labels)
        {
            var el = side == BodySide.Right ? ctx.Angles.RightElbow : ctx.Angles.LeftElbow;
            var shoulder = side == BodySide.Right ? HumanBodyBones.RightUpperArm : HumanBodyBones.LeftUpperArm;
            var elbow = side == BodySide.Right ? HumanBodyBones.RightLowerArm : HumanBodyBones.LeftLowerArm;
            var wrist = side == BodySide.Right ? HumanBodyBones.RightHand : HumanBodyBones.LeftHand;
            // All three points are required; if any is missing, no arc or badge is produced.
            if (!ctx.Estimator.TryGetPosition(shoulder, out var sP) || !ctx.Estimator.TryGetPosition(elbow, out var eP) || !ctx.Estimator.TryGetPosition(wrist, out var wP)) return;

            // v1 points from the elbow to the shoulder and v2 from the elbow to the wrist.
            var v1 = sP - eP; var v2 = wP - eP;
            if (!KinematicsMath.SafeNormalize(ref v1, ctx.Num.Eps) || !KinematicsMath.SafeNormalize(ref v2, ctx.Num.Eps)) return;
            // The normal of the arm plane; a straight arm makes v1 and v2 opposite and the cross
            // product zero, and the method returns when SafeNormalize rejects it.
            var n = Vector3.Cross(v2, v1); if (!KinematicsMath.SafeNormalize(ref n, ctx.Num.Eps)) return;
            // The start direction continues the upper arm past the elbow, i.e. the straight-arm
            // line, so a flexion sweep turns from full extension toward the forearm.
            var baseDir = -v1;
            // Removing any component along n keeps the start direction in the arc plane; v1 is
            // already perpendicular to n, so this only corrects rounding.
            baseDir = baseDir - Vector3.Dot(baseDir, n)*n;
            if (!KinematicsMath.SafeNormalize(ref baseDir, ctx.Num.Eps)) return;

            // The radius is half the elbow-to-wrist distance times both scales, e.g. 0.26 m with
            // scales of 1 gives 0.13 m.
            float ulnLen = Vector3.Distance(wP, eP);
            float radius = Mathf.Max(1e-6f, 0.5f * ulnLen * ctx.GlobalRadiusScale * flags.localRadiusScale);
            if (radius < 1e-6f) return;

            // Flexion at or below 0.5°, or with an invalid flag, becomes 0 so no flexion arc is
            // drawn.
            float flex = (el.FlexionValid.Valid && el.FlexionDeg > 0.5f) ? el.FlexionDeg : 0f;
            if (flags.showFlexion && flex > 0f)
                arcs.Add(new ArcSpec { origin=eP, planeNormal=n, startDirection=baseDir, sweepDegrees=flex, radius=radius, color=ctx.Palette.flexion, valid=true });
            // Extension uses the same plane and start with a negated sweep, at 0.9× radius.
            if (flags.showExtension && el.ExtensionDeg > 0.5f && el.FlexionValid.Valid)
                arcs.Add(new ArcSpec { origin=eP, planeNormal=n, startDirection=baseDir, sweepDegrees=-el.ExtensionDeg, radius=radius*0.9f, color=ctx.Palette.extension, valid=true });

            if (flags.showValidityBadges)
            {
                var tag = (side == BodySide.Right ? "R-EL" : "L-EL");
                // Badges based on angles only
                var parts = new List<string>();
                if (el.FlexionDeg > 0.5f) parts.Add("Flex:" + el.FlexionDeg.ToString("0"));
                if (el.ExtensionDeg > 0.5f) parts.Add("Ext:" + el.ExtensionDeg.ToString("0"));
                // An elbow with neither value above 0.5° still gets a badge, reading "Flex:0".
                var text = tag + (parts.Count > 0 ? (" " + string.Join(" ", parts)) : " Flex:0");
                // The label is lifted along thorax-up by half the radius, not along the arm plane.
                var thx = ctx.Frames.Thorax; var up = thx.Y;
                labels.Add(new LabelSpec { worldPos=eP + up*(radius*0.5f), text=text, color=ctx.Palette.Label, billboard=true, size=0.04f, valid=true });
            }
        }
    }

    // ---------------- Wrist arcs (badges only for now) ----------------

    public static class WristDrawer
    {
        /// <summary>
        /// Builds no arcs whatever the flags are; only an optional fixed yellow label is added,
        /// 0.05 m above the hand along thorax-up.
        /// </summary>
        public static void Build(DrawerContext ctx, BodySide side, WristVisualFlags flags, List<ArcSpec> arcs, List<LabelSpec> labels)
        {
            var up = ctx.Frames.Thorax.Y;
            var wr = side == BodySide.Right ? ctx.Angles.RightWrist : ctx.Angles.LeftWrist;
            var hand = side == BodySide.Right ? HumanBodyBones.RightHand : HumanBodyBones.LeftHand;
            // Without a hand position even the label is skipped.
            if (!ctx.Estimator.TryGetPosition(hand, out var handPos)) return;

            // No robust anatomic joint centers yet; avoid drawing misleading arcs.
            if (flags.showValidityBadges)
            {
                var tag = (side == BodySide.Right ? "R" : "L") + " Wrist (low conf)";
                labels.Add(new LabelSpec { worldPos=handPos + up*0.05f, text=tag, color=Color.yellow, billboard=true, size=0.035f, valid=true });
            }
        }
    }

    // ---------------- Hip/Knee/Ankle arcs (simple, extensible) ----------------

    public static class HipDrawer
    {
        /// <summary>
        /// Same scheme as the shoulder, but oriented by the pelvis frame and sized from the
        /// distance between the two upper-leg positions.
        /// </summary>
        public static void Build(DrawerContext ctx, BodySide side, HipVisualFlags flags, List<ArcSpec> arcs, List<LabelSpec> labels)
        {
            var pv = ctx.Frames.Pelvis;
            var up = pv.Y;
            // Same sign conventions as the thorax axes in ShoulderDrawer: anterior is -X and
            // medial is -Z.
            var anterior = -pv.X;
            var medial = -pv.Z;
            var hip = side == BodySide.Right ? ctx.Angles.RightHip : ctx.Angles.LeftHip;
            var upleg = side == BodySide.Right ? HumanBodyBones.RightUpperLeg : HumanBodyBones.LeftUpperLeg;
            if (!ctx.Estimator.TryGetPosition(upleg, out var origin)) return;
            float radius = RadiusResolver.HipRadius(ctx.Estimator, ctx.GlobalRadiusScale, flags.localRadiusScale);
            if (radius < 1e-6f) return;
            var startDir = -up; // neutral aligned with pelvis down
            // Mirrored between sides like the shoulder, so equal abduction values sweep in
            // mirrored directions on each leg.
            var planeNormal = side == BodySide.Right ? -medial : medial; // coronal plane for ab/add
            if (flags.showAbduction && hip.AbductionValid.Valid && hip.AbductionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=planeNormal, startDirection=startDir, sweepDegrees=hip.AbductionDeg, radius=radius, color=ctx.Palette.abduction, valid=true });
            if (flags.showAdduction && hip.AbductionValid.Valid && hip.AdductionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=planeNormal, startDirection=startDir, sweepDegrees=-hip.AdductionDeg, radius=radius*0.9f, color=ctx.Palette.adduction, valid=true });
            // Flexion and extension turn about the pelvis anterior axis at 0.85× and 0.75× radius,
            // inside the ab/adduction arcs.
            if (flags.showFlexion && hip.FlexionValid.Valid && hip.FlexionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=anterior, startDirection=startDir, sweepDegrees=hip.FlexionDeg, radius=radius*0.85f, color=ctx.Palette.flexion, valid=true });
            if (flags.showExtension && hip.FlexionValid.Valid && hip.ExtensionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=anterior, startDirection=startDir, sweepDegrees=-hip.ExtensionDeg, radius=radius*0.75f, color=ctx.Palette.extension, valid=true });

            if (flags.showValidityBadges)
            {
                var tag = (side == BodySide.Right ? "R-HIP" : "L-HIP");
                var parts = new List<string>();
                if (hip.AbductionDeg > 0.5f) parts.Add("Abd:" + hip.AbductionDeg.ToString("0"));
                if (hip.AdductionDeg > 0.5f) parts.Add("Add:" + hip.AdductionDeg.ToString("0"));
                if (hip.FlexionDeg > 0.5f) parts.Add("Flex:" + hip.FlexionDeg.ToString("0"));
                if (hip.ExtensionDeg > 0.5f) parts.Add("Ext:" + hip.ExtensionDeg.ToString("0"));
                // Unlike the shoulder badge, hip rotation values are added without an
                // observability check.
                if (hip.InternalRotationDeg > 0.5f) parts.Add("IR:" + hip.InternalRotationDeg.ToString("0"));
                if (hip.ExternalRotationDeg > 0.5f) parts.Add("ER:" + hip.ExternalRotationDeg.ToString("0"));
                // With no value above 0.5° the text reads e.g. "R-HIP 0".
                var text = parts.Count > 0 ? (tag + " " + string.Join(" ", parts)) : tag + " 0";
                // The hip badge sits below the joint, half a radius along pelvis-down.
                labels.Add(new LabelSpec { worldPos=origin - up*(radius*0.5f), text=text, color=ctx.Palette.Label, billboard=true, size=0.04f, valid=true });
            }
        }
    }

    public static class KneeDrawer
    {
        /// <summary>
        /// Built like the elbow from hip, knee and foot points; only flexion gets an arc, and
        /// extension appears in the badge only.
        /// </summary>
        public static void Build(DrawerContext ctx, BodySide side, KneeVisualFlags flags, List<ArcSpec> arcs, List<LabelSpec> labels)
        {
            var kn = side == BodySide.Right ? ctx.Angles.RightKnee : ctx.Angles.LeftKnee;
            var hip = side == BodySide.Right ? HumanBodyBones.RightUpperLeg : HumanBodyBones.LeftUpperLeg;
            var knee = side == BodySide.Right ? HumanBodyBones.RightLowerLeg : HumanBodyBones.LeftLowerLeg;
            var foot = side == BodySide.Right ? HumanBodyBones.RightFoot : HumanBodyBones.LeftFoot;
            if (!ctx.Estimator.TryGetPosition(hip, out var hP) || !ctx.Estimator.TryGetPosition(knee, out var kP) || !ctx.Estimator.TryGetPosition(foot, out var fP)) return;

            var femur = hP - kP; var tibia = fP - kP;
            if (!KinematicsMath.SafeNormalize(ref femur, ctx.Num.Eps) || !KinematicsMath.SafeNormalize(ref tibia, ctx.Num.Eps)) return;
            // As at the elbow, a fully straight leg gives a zero normal and the method returns
            // before any arc or badge is added.
            var n = Vector3.Cross(tibia, femur); if (!KinematicsMath.SafeNormalize(ref n, ctx.Num.Eps)) return;
            // The femur line continued past the knee, projected into the leg plane, is the
            // zero-flexion start.
            var baseDir = -femur - Vector3.Dot(-femur, n)*n; if (!KinematicsMath.SafeNormalize(ref baseDir, ctx.Num.Eps)) return;

            float tibLen = Vector3.Distance(fP, kP);
            // Half the knee-to-foot distance times both scales, e.g. a 0.42 m shank gives 0.21 m.
            float radius = Mathf.Max(1e-6f, 0.5f*tibLen * ctx.GlobalRadiusScale * flags.localRadiusScale);
            if (radius < 1e-6f) return;

            if (flags.showFlexion && kn.FlexionValid.Valid && kn.FlexionDeg > 0.5f)
                arcs.Add(new ArcSpec { origin=kP, planeNormal=n, startDirection=baseDir, sweepDegrees=kn.FlexionDeg, radius=radius, color=ctx.Palette.flexion, valid=true });
            if (flags.showValidityBadges)
            {
                var tag = (side == BodySide.Right ? "R-KN" : "L-KN");
                var parts = new List<string>();
                if (kn.FlexionDeg > 0.5f) parts.Add("Flex:" + kn.FlexionDeg.ToString("0"));
                if (kn.ExtensionDeg > 0.5f) parts.Add("Ext:" + kn.ExtensionDeg.ToString("0"));
                var text = parts.Count > 0 ? (tag + " " + string.Join(" ", parts)) : tag + " Flex:0";
                var pv = ctx.Frames.Pelvis; var up = pv.Y;
                // The label goes half a radius below the knee along pelvis-down.
                labels.Add(new LabelSpec { worldPos=kP - up*(radius*0.5f), text=text, color=ctx.Palette.Label, billboard=true, size=0.035f, valid=true });
            }
        }
    }

    public static class AnkleDrawer
    {
        /// <summary>
        /// Ankle and foot arcs use pelvis axes directly, without the side mirroring used at the hip
        /// and shoulder.
        /// </summary>
        public static void Build(DrawerContext ctx, BodySide side, AnkleFootVisualFlags flags, List<ArcSpec> arcs, List<LabelSpec> labels)
        {
            var pv = ctx.Frames.Pelvis;
            var up = pv.Y;
            // Anterior and lateral here are +X and +Z, the opposite signs from the hip drawer, and
            // the same normals serve both sides, so equal values sweep the same world direction on
            // the left and right foot.
            var anterior = pv.X;
            var lateral = pv.Z;
            var af = side == BodySide.Right ? ctx.Angles.RightAnkle : ctx.Angles.LeftAnkle;
            var foot = side == BodySide.Right ? HumanBodyBones.RightFoot : HumanBodyBones.LeftFoot;
            if (!ctx.Estimator.TryGetPosition(foot, out var origin)) return;
            float radius = RadiusResolver.AnkleRadius(ctx.Estimator, side, ctx.GlobalRadiusScale, flags.localRadiusScale);
            if (radius < 1e-6f) return;
            // Every ankle arc starts from pelvis-down at the foot position.
            var startDirDown = -up; // neutral aligned with pelvis down
            // Dorsiflexion and plantarflexion share the anterior axis with opposite sweep signs;
            // they reuse the flexion and extension palette colours.
            if (flags.showDorsiflexion && af.AnkleValid.Valid && af.DorsiflexionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=anterior, startDirection=startDirDown, sweepDegrees=af.DorsiflexionDeg, radius=radius, color=ctx.Palette.flexion, valid=true });
            if (flags.showPlantarflexion && af.AnkleValid.Valid && af.PlantarflexionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=anterior, startDirection=startDirDown, sweepDegrees=-af.PlantarflexionDeg, radius=radius*0.9f, color=ctx.Palette.extension, valid=true });
            // Inversion and eversion turn about the lateral axis at 0.8× and 0.7× radius, in the
            // abduction and adduction colours.
            if (flags.showInversion && af.SubtalarValid.Valid && af.InversionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=lateral, startDirection=startDirDown, sweepDegrees=af.InversionDeg, radius=radius*0.8f, color=ctx.Palette.abduction, valid=true });
            if (flags.showEversion && af.SubtalarValid.Valid && af.EversionDeg > 0f)
                arcs.Add(new ArcSpec { origin=origin, planeNormal=lateral, startDirection=startDirDown, sweepDegrees=-af.EversionDeg, radius=radius*0.7f, color=ctx.Palette.adduction, valid=true });

            // The foot progression angle is shown as text only, placed one radius out along +Z.
            if (flags.showFPA && af.FPAValid.Valid)
                labels.Add(new LabelSpec { worldPos=origin + lateral*(radius*1.0f), text="FPA "+af.FootProgressionDeg.ToString("0") + "°", color=ctx.Palette.Label, billboard=true, size=0.035f, valid=true });
        }
    }

    // ---------------- Radii helpers ----------------

    public static class RadiusResolver
    {
        /// <summary>
        /// Each helper returns half the distance between a bone pair times both scales, or a fixed
        /// fallback in metres times the scales when either bone is missing; e.g. shoulders 0.36 m
        /// apart give 0.18 m at scale 1.
        /// </summary>
        public static float ShoulderRadius(IHumanBonePositionEstimator est, float globalScale, float localScale)
        {
            if (est.TryGetPosition(HumanBodyBones.LeftShoulder, out var pL) && est.TryGetPosition(HumanBodyBones.RightShoulder, out var pR))
            {
                float d = Vector3.Distance(pL,pR);
                return d * globalScale * localScale * 0.5f;
            }
            return 0.2f * globalScale * localScale;
        }

        /// <summary>
        /// Half the upper-arm to lower-arm distance, with 0.15 m as the fallback.
        /// </summary>
        public static float ElbowRadius(IHumanBonePositionEstimator est, BodySide side, float globalScale, float localScale)
        {
            var a = side == BodySide.Right ? HumanBodyBones.RightUpperArm : HumanBodyBones.LeftUpperArm;
            var b = side == BodySide.Right ? HumanBodyBones.RightLowerArm : HumanBodyBones.LeftLowerArm;
            if (est.TryGetPosition(a, out var p) && est.TryGetPosition(b, out var q))
            {
                float d = Vector3.Distance(p,q);
                return d * globalScale * localScale * 0.5f;
            }
            return 0.15f * globalScale * localScale;
        }

        /// <summary>
        /// Half the distance between the two upper-leg positions; e.g. 0.2 m apart gives 0.1 m,
        /// with 0.25 m as the fallback.
        /// </summary>
        public static float HipRadius(IHumanBonePositionEstimator est, float globalScale, float localScale)
        {
            if (est.TryGetPosition(HumanBodyBones.LeftUpperLeg, out var l) && est.TryGetPosition(HumanBodyBones.RightUpperLeg, out var r))
            {
                float d = Vector3.Distance(l,r);
                return d * globalScale * localScale * 0.5f;
            }
            return 0.25f * globalScale * localScale;
        }

        /// <summary>
        /// Half the upper-leg to lower-leg distance, with 0.2 m as the fallback.
        /// </summary>
        public static float KneeRadius(IHumanBonePositionEstimator est, BodySide side, float globalScale, float localScale)
        {
            var a = side == BodySide.Right ? HumanBodyBones.RightUpperLeg : HumanBodyBones.LeftUpperLeg;
            var b = side == BodySide.Right ? HumanBodyBones.RightLowerLeg : HumanBodyBones.LeftLowerLeg;
            if (est.TryGetPosition(a, out var p) && est.TryGetPosition(b, out var q))
            {
                float d = Vector3.Distance(p,q);
                return d * globalScale * localScale * 0.5f;
            }
            return 0.2f * globalScale * localScale;
        }

        /// <summary>
        /// Half the lower-leg to foot distance for the given side, e.g. 0.4 m gives 0.2 m, with
        /// 0.15 m as the fallback.
        /// </summary>
        public static float AnkleRadius(IHumanBonePositionEstimator est, BodySide side, float globalScale, float localScale)
        {
            var a = side == BodySide.Right ? HumanBodyBones.RightLowerLeg : HumanBodyBones.LeftLowerLeg;
            var b = side == BodySide.Right ? HumanBodyBones.RightFoot : HumanBodyBones.LeftFoot;
            if (est.TryGetPosition(a, out var p) && est.TryGetPosition(b, out var q))
            {
                float d = Vector3.Distance(p,q);
                return d * globalScale * localScale * 0.5f;
            }
            return 0.15f * globalScale * localScale;
        }
    }
}
