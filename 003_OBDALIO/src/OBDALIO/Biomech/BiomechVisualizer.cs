/*
 * Computes whole-body joint angles from an Animator every frame and, in play mode, turns them into
 * arcs and labels for a runtime draw manager. Each Update rebuilds the bone estimator,
 * conventions, numerics and kinematics manager, then stores the angles in currentAngles. When
 * drawing, it samples bone positions into a pose snapshot and builds the trunk frames. It then
 * asks each joint drawer, right side then left, to append specs to shared lists. Because of
 * ExecuteAlways, angle computation also runs in edit mode, where nothing is drawn.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    [ExecuteAlways]
    public sealed class BiomechVisualizer : MonoBehaviour
    {
        [Header("Sources")]
        public Animator animator;

        [Header("Managers")]
        public RuntimeDrawManager runtimeDrawManager;

        [Header("Style")]
        public BiomechStylePalette palette;
        public float globalArcRadiusScale = 1f;

        [Header("Show / Flags (Right)")]
        public ShoulderVisualFlags rightShoulder = new ShoulderVisualFlags();
        public ElbowVisualFlags rightElbow = new ElbowVisualFlags();
        public WristVisualFlags rightWrist = new WristVisualFlags();
        public HipVisualFlags rightHip = new HipVisualFlags();
        public KneeVisualFlags rightKnee = new KneeVisualFlags();
        public AnkleFootVisualFlags rightAnkle = new AnkleFootVisualFlags();

        [Header("Show / Flags (Left)")]
        public ShoulderVisualFlags leftShoulder = new ShoulderVisualFlags();
        public ElbowVisualFlags leftElbow = new ElbowVisualFlags();
        public WristVisualFlags leftWrist = new WristVisualFlags();
        public HipVisualFlags leftHip = new HipVisualFlags();
        public KneeVisualFlags leftKnee = new KneeVisualFlags();
        public AnkleFootVisualFlags leftAnkle = new AnkleFootVisualFlags();

        [Header("Computed Angles (Read-only)")]
        public FullBodyAngles currentAngles = new FullBodyAngles();

        private IHumanBonePositionEstimator _estimator;
        private KinematicsManager _manager;
        private BiomechConventions _conv;
        private NumericsSettings _num;

        /// <summary>
        /// Fills the animator from the same GameObject when the component is edited in the
        /// inspector and the field is empty.
        /// </summary>
        void OnValidate()
        {
            if (!animator) animator = GetComponent<Animator>();
        }

        void Awake()
        {
            EnsureInit();
        }

        void OnEnable()
        {
            EnsureInit();
        }

        /// <summary>
        /// Runs from Awake, OnEnable and every Update, so all helpers are recreated each time and
        /// always carry default NumericsSettings and BiomechConventions values. Only a missing
        /// palette is created once and then kept.
        /// </summary>
        void EnsureInit()
        {
            if (!animator) animator = GetComponent<Animator>();

            _estimator = new AnimatorBoneEstimator(animator);
            _conv      = new BiomechConventions();
            _num       = new NumericsSettings();
            _manager   = new KinematicsManager(_estimator, _conv, _num);

            if (palette == null) palette = ScriptableObject.CreateInstance<BiomechStylePalette>();
        }

        void Update()
        {
            EnsureInit();

            // Вычислим один раз за кадр — пригодится и в авторских сценариях.
            currentAngles = _manager.ComputeFrame();

            // Drawing needs play mode and an assigned manager; without either, only currentAngles
            // is refreshed.
            if (Application.isPlaying && runtimeDrawManager != null)
            {
                DrawAll(runtimeDrawManager);
            }
        }

        /// <summary>
        /// Takes angles from a fresh ComputeFrame call instead of currentAngles, then gathers
        /// positions for the listed bones. Bones the estimator cannot resolve are left out of the
        /// snapshot.
        /// </summary>
        void DrawAll(IBioMechVisualizer drawer)
        {
            var angles = _manager.ComputeFrame();

            var frames = new SegmentFrameBuilder(_num);
            // Neck, UpperChest, Chest and Spine are all listed because the frame builder falls
            // back among them for the trunk axes.
            var bones = new[] {
                HumanBodyBones.Hips, HumanBodyBones.Neck, HumanBodyBones.UpperChest, HumanBodyBones.Chest, HumanBodyBones.Spine,
                HumanBodyBones.LeftShoulder, HumanBodyBones.RightShoulder,
                HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
                HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand,
                HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot, HumanBodyBones.LeftToes,
                HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot, HumanBodyBones.RightToes
            };
            var dict = new System.Collections.Generic.Dictionary<HumanBodyBones, Vector3>();
            foreach (var b in bones)
            {
                if (_estimator.TryGetPosition(b, out var p)) dict[b] = p;
            }
            var pose = new PoseSnapshot(dict);
            // If a trunk or limb bone the frame builder needs is missing, this returns before
            // BeginFrame, so nothing is drawn this frame.
            if (!frames.TryBuild(pose, out var fr)) return;

            // Shared by every joint drawer; GlobalRadiusScale carries globalArcRadiusScale to
            // them.
            var ctx = new DrawerContext
            {
                Estimator = _estimator,
                Frames = fr,
                Angles = angles,
                Num = _num,
                Palette = palette,
                GlobalRadiusScale = globalArcRadiusScale
            };

            // собрать спецификации из всех зон
            var arcs = new System.Collections.Generic.List<ArcSpec>();
            var labels = new System.Collections.Generic.List<LabelSpec>();
            var lines = new System.Collections.Generic.List<LineSpec>();

            // Every call receives the same arc and label lists, so specs accumulate in this call
            // order, with the right side before the left for each joint.
            ShoulderDrawer.Build     (ctx, BodySide.Right,  rightShoulder, arcs, labels);
            ShoulderDrawer.Build     (ctx, BodySide.Left,   leftShoulder,  arcs, labels);
            ElbowDrawer.Build        (ctx, BodySide.Right,  rightElbow,    arcs, labels);
            ElbowDrawer.Build        (ctx, BodySide.Left,   leftElbow,     arcs, labels);
            WristDrawer.Build        (ctx, BodySide.Right,  rightWrist,    arcs, labels);
            WristDrawer.Build        (ctx, BodySide.Left,   leftWrist,     arcs, labels);
            HipDrawer.Build          (ctx, BodySide.Right,  rightHip,      arcs, labels);
            HipDrawer.Build          (ctx, BodySide.Left,   leftHip,       arcs, labels);
            KneeDrawer.Build         (ctx, BodySide.Right,  rightKnee,     arcs, labels);
            KneeDrawer.Build         (ctx, BodySide.Left,   leftKnee,      arcs, labels);
            AnkleDrawer.Build        (ctx, BodySide.Right,  rightAnkle,    arcs, labels);
            AnkleDrawer.Build        (ctx, BodySide.Left,   leftAnkle,     arcs, labels);

            // отрисовать
            drawer.BeginFrame();
            drawer.DrawArcs(arcs);
            drawer.DrawLines(lines);
            drawer.DrawLabels(labels);
            drawer.EndFrame();
        }
    }
}
