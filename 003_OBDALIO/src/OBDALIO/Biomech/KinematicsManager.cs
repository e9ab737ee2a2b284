/*
 * Turns one frame of estimated bone positions into joint angles for both sides of the body. The
 * constructor fills in default conventions and numerics when none are given and builds one
 * calculator per joint and side, all sharing those settings. ComputeFrame queries the estimator
 * for a fixed bone list, wraps the results in a PoseSnapshot, builds segment frames from it, and
 * passes the same pose and frames to every calculator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBDALIO.Biomech
{    public sealed class KinematicsManager {
        /// <summary>
        /// Supplies bone positions; queried once per listed bone on every ComputeFrame call.
        /// </summary>
        private readonly IHumanBonePositionEstimator _estimator;
        private readonly BiomechConventions _conv;
        private readonly NumericsSettings _num;
        private readonly SegmentFrameBuilder _frameBuilder;

        private readonly ShoulderAnglesCalculator _rShoulder, _lShoulder;
        private readonly ElbowAnglesCalculator    _rElbow,    _lElbow;
        private readonly WristAnglesCalculator    _rWrist,    _lWrist;
        private readonly HipAnglesCalculator      _rHip,      _lHip;
        private readonly KneeAnglesCalculator     _rKnee,     _lKnee;
        private readonly AnkleFootAnglesCalculator _rAnkle,   _lAnkle;

        public KinematicsManager(
            IHumanBonePositionEstimator estimator,
            BiomechConventions conventions = null,
            NumericsSettings numerics = null)
        {
            _estimator = estimator;
            // Null arguments fall back to fresh default settings, which the frame builder and all
            // calculators then share.
            _conv = conventions ?? new BiomechConventions();
            _num = numerics ?? new NumericsSettings();

            _frameBuilder = new SegmentFrameBuilder(_num);

            // Calculators are built once here and reused on every frame; only shoulders and ankles
            // also take the conventions.
            _rShoulder = new ShoulderAnglesCalculator(BodySide.Right, _conv, _num);
            _lShoulder = new ShoulderAnglesCalculator(BodySide.Left,  _conv, _num);
            _rElbow    = new ElbowAnglesCalculator(BodySide.Right,    _num);
            _lElbow    = new ElbowAnglesCalculator(BodySide.Left,     _num);
            _rWrist    = new WristAnglesCalculator(BodySide.Right,    _num);
            _lWrist    = new WristAnglesCalculator(BodySide.Left,     _num);
            _rHip      = new HipAnglesCalculator(BodySide.Right,      _num);
            _lHip      = new HipAnglesCalculator(BodySide.Left,       _num);
            _rKnee     = new KneeAnglesCalculator(BodySide.Right,     _num);
            _lKnee     = new KneeAnglesCalculator(BodySide.Left,      _num);
            _rAnkle    = new AnkleFootAnglesCalculator(BodySide.Right,_conv,_num);
            _lAnkle    = new AnkleFootAnglesCalculator(BodySide.Left, _conv,_num);
        }

        public FullBodyAngles ComputeFrame(){
            // Fixed query list: a bone not listed here never reaches any calculator, even if the
            // estimator could supply it.
            var boneQuery = new HumanBodyBones[]{
                HumanBodyBones.Hips, HumanBodyBones.Neck, HumanBodyBones.UpperChest, HumanBodyBones.Chest,
                HumanBodyBones.Spine,
                HumanBodyBones.LeftShoulder, HumanBodyBones.RightShoulder,
                HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
                HumanBodyBones.RightUpperArm,HumanBodyBones.RightLowerArm,HumanBodyBones.RightHand,
                HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot, HumanBodyBones.LeftToes,
                HumanBodyBones.RightUpperLeg,HumanBodyBones.RightLowerLeg,HumanBodyBones.RightFoot,HumanBodyBones.RightToes
            };

            var buffer = new Dictionary<HumanBodyBones, Vector3>();
            foreach(var bone in boneQuery){
                // Bones the estimator cannot report are left out of the buffer rather than stored
                // with a default value.
                if(_estimator.TryGetPosition(bone, out var pos)) buffer[bone] = pos;
            }
            var pose = new PoseSnapshot(buffer);
            // Without segment frames no joint can be referenced, so a default-constructed
            // FullBodyAngles is returned with no joint results filled in.
            if(!_frameBuilder.TryBuild(pose, out var frames)) return new FullBodyAngles();

            // Every calculator receives the same pose and frames built above.
            return new FullBodyAngles{
                RightShoulder = _rShoulder.Compute(pose, frames),
                LeftShoulder  = _lShoulder.Compute(pose, frames),
                RightElbow    = _rElbow.Compute(pose, frames),
                LeftElbow     = _lElbow.Compute(pose, frames),
                RightWrist    = _rWrist.Compute(pose, frames),
                LeftWrist     = _lWrist.Compute(pose, frames),
                RightHip      = _rHip.Compute(pose, frames),
                LeftHip       = _lHip.Compute(pose, frames),
                RightKnee     = _rKnee.Compute(pose, frames),
                LeftKnee      = _lKnee.Compute(pose, frames),
                RightAnkle    = _rAnkle.Compute(pose, frames),
                LeftAnkle     = _lAnkle.Compute(pose, frames)
            };
        }
    }
}
