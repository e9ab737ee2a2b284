/*
 * Builds characters from a dictionary of world positions, one named child GameObject per bone, so
 * every expected angle follows from plain geometry, then checks joint angles, FABRIK IK and the
 * shoulder and hip components on them. Each test resets the World first. Some then call
 * KinematicsManager.ComputeFrame on an AnimatorBoneEstimator directly; others add a component and
 * call World.Step so it computes, and a few then move bones with Bone and step again on the same
 * character. The trunk runs up +Y from hips at height 1 to neck at 1.5, so a limb raised along X
 * reads as abduction and one along Z as flexion.
 */
using System.Collections.Generic;
using System.Linq;
using OBDALIO.Biomech;
using UnityEngine;
using Xunit;

// Joint angles, full-body FABRIK IK and the shoulder/hip angle components, driven over a
// character whose humanoid bones are placeholder transforms, facing +Z with its right side at +X.
public class BiomechanicsTests
{
    // Right arm raised sideways with the elbow bent 90 degrees forward, left arm hanging straight,
    // right knee bent 90 degrees, left leg straight.
    static Dictionary<HumanBodyBones, Vector3> Pose() => new Dictionary<HumanBodyBones, Vector3>
    {
        [HumanBodyBones.Hips] = new Vector3(0f, 1f, 0f),
        [HumanBodyBones.Spine] = new Vector3(0f, 1.1f, 0f),
        [HumanBodyBones.Chest] = new Vector3(0f, 1.3f, 0f),
        [HumanBodyBones.UpperChest] = new Vector3(0f, 1.4f, 0f),
        [HumanBodyBones.Neck] = new Vector3(0f, 1.5f, 0f),
        [HumanBodyBones.LeftShoulder] = new Vector3(-0.1f, 1.45f, 0f),
        [HumanBodyBones.RightShoulder] = new Vector3(0.1f, 1.45f, 0f),
        [HumanBodyBones.LeftUpperArm] = new Vector3(-0.2f, 1.45f, 0f),
        [HumanBodyBones.LeftLowerArm] = new Vector3(-0.2f, 1.15f, 0f),
        [HumanBodyBones.LeftHand] = new Vector3(-0.2f, 0.85f, 0f),
        [HumanBodyBones.RightUpperArm] = new Vector3(0.2f, 1.45f, 0f),
        [HumanBodyBones.RightLowerArm] = new Vector3(0.5f, 1.45f, 0f),
        [HumanBodyBones.RightHand] = new Vector3(0.5f, 1.45f, 0.3f),
        [HumanBodyBones.LeftUpperLeg] = new Vector3(-0.1f, 0.95f, 0f),
        [HumanBodyBones.LeftLowerLeg] = new Vector3(-0.1f, 0.5f, 0f),
        [HumanBodyBones.LeftFoot] = new Vector3(-0.1f, 0.05f, 0f),
        [HumanBodyBones.RightUpperLeg] = new Vector3(0.1f, 0.95f, 0f),
        [HumanBodyBones.RightLowerLeg] = new Vector3(0.1f, 0.5f, 0f),
        [HumanBodyBones.RightFoot] = new Vector3(0.1f, 0.5f, -0.4f),
    };

    // A character as the scene holds it: an Animator whose bones are named child transforms.
    static GameObject Character(Dictionary<HumanBodyBones, Vector3> pose)
    {
        var character = new GameObject("Character");
        // A bone missing from the dictionary gets no child, which is how the missing-pelvis tests
        // take the hips away.
        foreach (var bone in pose)
        {
            var t = new GameObject(bone.Key.ToString()).transform;
            t.SetParent(character.transform, false);
            t.position = bone.Value;
        }
        return character;
    }

    /// <summary>
    /// Looks the bone up through the character's Animator, so one must already be on the character;
    /// it lets a test change the pose and step again without rebuilding the character.
    /// </summary>
    static void Bone(GameObject character, HumanBodyBones bone, Vector3 position) =>
        character.GetComponent<Animator>().GetBoneTransform(bone).position = position;

    [Fact]
    public void JointAnglesOfAKnownPose()
    {
        World.Reset();
        var animator = Character(Pose()).AddComponent<Animator>();

        var angles = new KinematicsManager(new AnimatorBoneEstimator(animator)).ComputeFrame();

        // The right upper arm runs from (0.2,1.45,0) to (0.5,1.45,0), straight out along +X, so
        // abduction is 90 and flexion 0; the forearm then runs 0.3 along +Z at right angles, so
        // the elbow reads 90. The left arm drops in two collinear 0.3 segments, giving 0 at
        // shoulder and elbow.
        Assert.Equal(90f, angles.RightShoulder.AbductionDeg, 2);
        Assert.Equal(0f, angles.RightShoulder.FlexionDeg, 2);
        Assert.Equal(0f, angles.LeftShoulder.AbductionDeg, 2);
        Assert.Equal(90f, angles.RightElbow.FlexionDeg, 2);
        Assert.Equal(0f, angles.LeftElbow.FlexionDeg, 2);
        // With the left upper arm and forearm on one line, the test expects the elbow's reading to
        // carry LowConfidence, while the right knee, bent 90 degrees, must be Valid.
        Assert.True(angles.LeftElbow.FlexionValid.LowConfidence);
        // The right thigh runs (0,-0.45,0) and the shin runs 0.4 back along -Z to the foot at
        // (0.1,0.5,-0.4), so the knee reads 90; the left leg's three points share x and z, so it
        // reads 0.
        Assert.Equal(90f, angles.RightKnee.FlexionDeg, 2);
        Assert.Equal(0f, angles.LeftKnee.FlexionDeg, 2);
        Assert.True(angles.RightKnee.FlexionValid.Valid);
    }

    // With the legs straight, a knee moved 4 cm inward reads valgus and one moved 4 cm outward
    // reads varus, on either leg.
    [Fact]
    public void AKneeKnockedInReadsValgusAndOneBowedOutVarusOnEitherLeg()
    {
        foreach (var rightInward in new[] { true, false })
        {
            World.Reset();
            var pose = Pose();
            // Both feet end at x ±0.1 under the hips, so only the knee leaves the hip-to-foot
            // line. With a shift of -0.04 the right knee moves from x 0.1 to 0.06, toward the
            // midline, and the left from -0.1 to -0.14, away from it; +0.04 swaps the roles.
            var shift = rightInward ? -0.04f : 0.04f;
            pose[HumanBodyBones.RightLowerLeg] = new Vector3(0.1f + shift, 0.5f, 0f);
            // The right foot goes straight below the right hip, straightening the leg that Pose
            // bends 90 degrees.
            pose[HumanBodyBones.RightFoot] = new Vector3(0.1f, 0.05f, 0f);
            pose[HumanBodyBones.LeftLowerLeg] = new Vector3(-0.1f + shift, 0.5f, 0f);
            var angles = new KinematicsManager(new AnimatorBoneEstimator(Character(pose).AddComponent<Animator>())).ComputeFrame();

            // Picking the pair by side lets the same two assertions cover valgus on the right and
            // varus on the left, then the reverse.
            var (knockedIn, bowedOut) = rightInward ? (angles.RightKnee, angles.LeftKnee) : (angles.LeftKnee, angles.RightKnee);
            Assert.True(knockedIn.ValgusDeg > 0f && knockedIn.VarusDeg == 0f);
            Assert.True(bowedOut.VarusDeg > 0f && bowedOut.ValgusDeg == 0f);
        }
    }

    // A foot flat on the ground under a straight shin is the ankle's neutral: no dorsi- or plantarflexion.
    [Fact]
    public void AFootFlatUnderAStraightShinReadsNoAnkleFlexion()
    {
        World.Reset();
        var pose = Pose();
        // The toe lies 0.15 ahead of the left foot at the same height, and the left shin drops
        // straight down from (-0.1,0.5,0) to (-0.1,0.05,0), so foot and shin meet at right angles.
        pose[HumanBodyBones.LeftToes] = new Vector3(-0.1f, 0.05f, 0.15f);
        var angles = new KinematicsManager(new AnimatorBoneEstimator(Character(pose).AddComponent<Animator>())).ComputeFrame();

        Assert.Equal(0f, angles.LeftAnkle.DorsiflexionDeg, 1);
        Assert.Equal(0f, angles.LeftAnkle.PlantarflexionDeg, 1);
    }

    [Fact]
    public void MissingPelvisGivesTheEmptyResult()
    {
        World.Reset();
        var pose = Pose();
        pose.Remove(HumanBodyBones.Hips);
        var animator = Character(pose).AddComponent<Animator>();

        // Without a pelvis, every reading is expected to fall back to defaults: invalid flags,
        // null notes and 0 degrees.
        var angles = new KinematicsManager(new AnimatorBoneEstimator(animator)).ComputeFrame();

        Assert.False(angles.RightElbow.FlexionValid.Valid);
        Assert.False(angles.RightShoulder.AbductionValid.Valid);
        Assert.Null(angles.RightKnee.Notes);
        Assert.Equal(0f, angles.RightElbow.FlexionDeg);
    }

    // A person facing +z with the right arm and thigh forward, the left arm 45 degrees back and
    // down and the feet straight reads flexion forward, extension back and no foot progression, and draws the
    // flexion arc forward; then with both upper arms out 20 degrees and the forearms forward, both shoulders
    // name their twist alike.
    [Fact]
    public void FlexionIsForwardAndMirroredArmsTwistAlike()
    {
        World.Reset();
        var pose = Pose();
        // The right upper arm now points 0.3 straight along +Z for flexion 90, with the hand
        // continuing in line.
        pose[HumanBodyBones.RightLowerArm] = new Vector3(0.2f, 1.45f, 0.3f);
        pose[HumanBodyBones.RightHand] = new Vector3(0.2f, 1.45f, 0.6f);
        // The left arm's segment (0,-0.2121,-0.2121) is 0.3 long and points 45 degrees below
        // horizontal toward -Z, so it reads as extension 45.
        pose[HumanBodyBones.LeftLowerArm] = new Vector3(-0.2f, 1.2379f, -0.2121f);
        pose[HumanBodyBones.LeftHand] = new Vector3(-0.2f, 1.0257f, -0.4243f);
        // The right thigh runs 0.45 along +Z for hip flexion 90 and the shin drops straight to the
        // foot; both toes lie 0.15 further along +Z than their feet, so neither foot turns and
        // progression reads 0.
        pose[HumanBodyBones.RightLowerLeg] = new Vector3(0.1f, 0.95f, 0.45f);
        pose[HumanBodyBones.RightFoot] = new Vector3(0.1f, 0.5f, 0.45f);
        pose[HumanBodyBones.RightToes] = new Vector3(0.1f, 0.45f, 0.6f);
        pose[HumanBodyBones.LeftToes] = new Vector3(-0.1f, 0f, 0.15f);
        var character = Character(pose);
        var prototype = character.AddComponent<RightShoulderBiomechanicsFromAnimator>();
        var visualizer = character.AddComponent<BiomechVisualizer>();
        var draw = new GameObject("Draw").AddComponent<RuntimeDrawManager>();
        visualizer.runtimeDrawManager = draw;
        visualizer.rightShoulder.showFlexion = visualizer.rightShoulder.showValidityBadges = true;
        visualizer.leftShoulder.showValidityBadges = visualizer.rightHip.showValidityBadges = true;
        World.Step();

        // The visualizer's labels are expected as TextMesh texts under the draw manager's object.
        var labels = draw.GetComponentsInChildren<TextMesh>().Select(t => t.text).ToList();
        Assert.Contains("R-SH Flex:90", labels);
        Assert.Contains("L-SH Ext:45", labels);
        Assert.Contains("R-HIP Flex:90", labels);
        Assert.Equal(90f, prototype.FlexionDeg, 1);
        Assert.Equal(0f, visualizer.currentAngles.RightAnkle.FootProgressionDeg, 1);
        Assert.Equal(0f, visualizer.currentAngles.LeftAnkle.FootProgressionDeg, 1);
        var arcs = new List<ArcSpec>();
        // The frames come from the same pose dictionary, which still matches the transforms at
        // this point, and the drawer is called directly to get its arc specs.
        new SegmentFrameBuilder(new NumericsSettings()).TryBuild(new PoseSnapshot(pose), out var frames);
        var context = new DrawerContext { Estimator = new AnimatorBoneEstimator(visualizer.animator), Frames = frames, Angles = visualizer.currentAngles, Num = new NumericsSettings(), Palette = visualizer.palette, GlobalRadiusScale = 1 };
        ShoulderDrawer.Build(context, BodySide.Right, visualizer.rightShoulder, arcs, new List<LabelSpec>());
        // Rotating the arc's start direction by its sweep about its normal gives where the arc
        // ends; the test expects that to be +Z, where the flexed upper arm points, within 0.01.
        Assert.True((Quaternion.AngleAxis(arcs[0].sweepDegrees, arcs[0].planeNormal) * arcs[0].startDirection - Vector3.forward).magnitude < 0.01f);

        // outward is 0.3 long and lies 20 degrees from straight down toward +X (0.1026/0.2819 is
        // tan 20), so each upper arm keeps its rest length while raised 20 degrees sideways; the
        // left side negates x.
        var outward = new Vector3(0.1026f, -0.2819f, 0f);
        Bone(character, HumanBodyBones.RightLowerArm, new Vector3(0.2f, 1.45f, 0f) + outward);
        // Each forearm then runs 0.3 along +Z, at right angles to its upper arm, which the test
        // expects both sides to read as IR 90.
        Bone(character, HumanBodyBones.RightHand, new Vector3(0.2f, 1.45f, 0.3f) + outward);
        Bone(character, HumanBodyBones.LeftLowerArm, new Vector3(-0.2f - outward.x, 1.45f + outward.y, 0f));
        Bone(character, HumanBodyBones.LeftHand, new Vector3(-0.2f - outward.x, 1.45f + outward.y, 0.3f));
        World.Step();

        labels = draw.GetComponentsInChildren<TextMesh>().Select(t => t.text).ToList();
        Assert.Contains("R-SH Abd:20 IR:90", labels);
        Assert.Contains("L-SH Abd:20 IR:90", labels);
    }

    // Bone lengths from the character's rest pose, as FabrikComponent measures them.
    sealed class RestPoseLengths : IBoneLengthEstimator
    {
        readonly Animator _animator;
        public RestPoseLengths(Animator animator) { _animator = animator; }
        /// <summary>
        /// Each call reads the two joints' current transform positions through BoneMapping, so
        /// lengths follow the pose at call time; the FABRIK test never moves the transforms, so
        /// they stay the rest lengths.
        /// </summary>
        Vector3 At(int joint) => _animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(joint)).position;
        public float GetLength(int from, int to) => (At(from) - At(to)).magnitude;
    }

    [Fact]
    public void FabrikMovesTheArmOntoTheWristTarget()
    {
        World.Reset();
        var pose = Pose();
        // A hand at x 0.8 straightens the right arm along +X into two 0.3 segments, 0.2 to 0.5 to
        // 0.8, which are the lengths the solver must keep.
        pose[HumanBodyBones.RightHand] = new Vector3(0.8f, 1.45f, 0f);
        var animator = Character(pose).AddComponent<Animator>();
        var rest = SkeletonData.FromAnimator(animator);
        var solver = new FabrikFullBodyIK(new RestPoseLengths(animator), rest, 3);

        var target = rest.Clone();
        // The target is about 0.42 from the upper-arm point at (0.2,1.45,0), within the arm's 0.6
        // reach, so the solver can land on it by bending the elbow.
        target.RWrist = new Vector3(0.5f, 1.45f, 0.3f);
        var result = solver.Solve(target);

        Assert.True((result.RWrist - target.RWrist).magnitude < 0.01f);
        Assert.Equal(0.3f, (result.RElbow - result.RShoulder).magnitude, 2);
        Assert.Equal(0.3f, (result.RWrist - result.RElbow).magnitude, 2);
        // The arm's root and the untouched left wrist must stay at their rest points, so only the
        // right arm chain moves.
        Assert.True((result.RShoulder - rest.RShoulder).magnitude < 0.01f);
        Assert.True((result.LWrist - rest.LWrist).magnitude < 0.01f);
    }

    [Fact]
    public void RightShoulderComponentReadsARaisedArm()
    {
        World.Reset();
        var character = Character(Pose());
        var shoulder = character.AddComponent<RightShoulderBiomechanicsFromAnimator>();

        World.Step();

        Assert.True(shoulder.IsGeometryValid);
        Assert.Equal(90f, shoulder.AbductionDeg, 2);
        Assert.Equal(90f, shoulder.Abduction0To360Deg, 2);
        Assert.True(shoulder.IsAxialObservable);

        // Lowered along the trunk, the arm reads 0 on the continuous scale, not 360.
        Bone(character, HumanBodyBones.RightLowerArm, new Vector3(0.2f, 1.15f, 0f));
        Bone(character, HumanBodyBones.RightHand, new Vector3(0.2f, 0.85f, 0f));
        World.Step();

        Assert.Equal(0f, shoulder.Abduction0To360Deg, 2);
        Assert.Equal(0f, shoulder.AbductionDeg, 2);
        // With the arm along the trunk, the test expects rotation about the arm's own axis to be
        // reported as not observable and its value as NaN rather than 0.
        Assert.False(shoulder.IsAxialObservable);
        Assert.True(float.IsNaN(shoulder.ExternalRotationDeg));
    }

    [Fact]
    public void RightShoulderComponentWithoutABodyReadsNothing()
    {
        World.Reset();
        var pose = Pose();
        pose.Remove(HumanBodyBones.Hips);
        var shoulder = Character(pose).AddComponent<RightShoulderBiomechanicsFromAnimator>();

        World.Step();

        // Without hips the component flags invalid geometry yet keeps abduction at 0, while
        // rotation reads NaN, so the two defaults differ.
        Assert.False(shoulder.IsGeometryValid);
        Assert.Equal(0f, shoulder.AbductionDeg);
        Assert.True(float.IsNaN(shoulder.InternalRotationDeg));
    }

    [Fact]
    public void AutoExtractReadsArmsRaisedForwardAndSideways()
    {
        World.Reset();
        var pose = Pose();
        // The right upper arm points 0.3 forward along +Z and the left upper arm 0.3 out along -X.
        pose[HumanBodyBones.RightLowerArm] = new Vector3(0.2f, 1.45f, 0.3f);
        pose[HumanBodyBones.LeftLowerArm] = new Vector3(-0.5f, 1.45f, 0f);
        var character = Character(pose);
        var extract = character.AddComponent<ShoulderBiomechanicsAutoExtract>();
        // The test sets the component's Animator field itself.
        extract._animator = character.AddComponent<Animator>();

        World.Step();

        Assert.Equal(90f, extract.RightShoulderAngles.FlexionExtension, 2);
        Assert.Equal(0f, extract.RightShoulderAngles.AbductionAdduction, 2);
        Assert.Equal(90f, extract.LeftShoulderAngles.AbductionAdduction, 2);
        Assert.Equal(0f, extract.LeftShoulderAngles.FlexionExtension, 2);
        // In Pose the right thigh hangs straight down, so hip flexion is 0 even though the knee
        // below it is bent.
        Assert.Equal(0f, extract.RightHipAngles.FlexionExtension, 2);
    }
}
