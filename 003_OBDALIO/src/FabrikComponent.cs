/*
 * Drives a full-body FABRIK solver from fourteen target transforms and draws its result as gizmos,
 * in edit mode as well as play mode. On the first Update with a source animator set, the solver is
 * built with three spine bones from the animator's pose, and any missing targets are created,
 * parented under this object and placed on the matching skeleton joints. Each later Update copies
 * tracked raw positions onto the targets when the root object has an AR51Character, then packs the
 * target positions into a SkeletonData and solves. The gizmo pass reads the solver's Result by
 * joint id along the left and right chains and the neck link.
 */
using OBDALIO.Unity.SDK;
using UnityEngine;

/// <summary>
/// Attach this script to any GameObject in your scene.
/// It will automatically compute bone lengths from your character's
/// rest pose (T-pose) at startup.
/// </summary>
[ExecuteAlways]
public class FabrikComponent : MonoBehaviour
{
  public Vector3 start = new Vector3(-1, 0, 0);
  /// <summary>
  /// Stays null until Initialize gets past its animator check; Update uses that null to run
  /// Initialize lazily, and OnDrawGizmos uses it to skip drawing.
  /// </summary>
  private FabrikFullBodyIK _solver;
  private AnimatorBoneLengthEstimator _boneLengthEstimator;

  /// <summary>
  /// Wraps UnityEngine.Animator to implement IBoneLengthEstimator.
  /// GetBoneTransform returns the rest pose (T-pose) positions,
  /// which is exactly what bone length estimation needs.
  /// </summary>
  private class AnimatorBoneLengthEstimator : IBoneLengthEstimator
  {
    public Animator Animator { get; private set; }
    public AnimatorBoneLengthEstimator(Animator animator)
    {
      Animator = animator;
    }

    /// <summary>
    /// Joint ids without a case in ToHumanBodyBones, such as Spine3 and above, resolve to the Hips
    /// bone.
    /// </summary>
    public Transform GetJointTransform(int jointIndex)
    {
      return Animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(jointIndex));
    }

    /// <summary>
    /// World-space distance between the two bones' current transforms. Both ids must map to bones
    /// the rig actually has, because Animator.GetBoneTransform returns null for a missing bone.
    /// </summary>
    public float GetLength(int from, int to)
    {
      return (GetJointTransform(from).position - GetJointTransform(to).position).magnitude;
    }
  }

  // ── Target transforms for each joint ──
  // Create child GameObjects for each target and assign them,
  // or drag existing scene objects in.

  public Animator SourceAnimator;
  public Transform LAnkle, LKnee, LHip;
  public Transform RAnkle, RKnee, RHip;
  public Transform LWrist, LElbow, LShoulder;
  public Transform RWrist, RElbow, RShoulder;
  public Transform Neck, MidHip;

  // ── Lifecycle ──

  private void Initialize()
  {
    if (SourceAnimator == null)
    {
      this.LogError("Could not initialize, source animator is null.");
      return;
    }

    // One snapshot of the animator's joint positions serves two purposes: it is the solver's
    // skeleton profile and the start position for every target below.
    var skeleton = SkeletonData.FromAnimator(SourceAnimator);
    _boneLengthEstimator = new AnimatorBoneLengthEstimator(SourceAnimator);

    // Create the solver with just the skeleton profile
    _solver = new FabrikFullBodyIK(
        boneLengthEstimator: _boneLengthEstimator,
        skeletonData: skeleton,
        spineBoneCount: 3);

    // Unity's overloaded bool check treats destroyed objects as missing too, so only unset or
    // destroyed targets are replaced and targets assigned in the inspector are kept.
    if (!LAnkle)
    {
      LAnkle = new GameObject("LAnkle").transform;
    }
    if (!LKnee)
    {
      LKnee = new GameObject("LKnee").transform;
    }
    if (!LHip)
    {
      LHip = new GameObject("LHip").transform;
    }

    if (!RAnkle)
    {
      RAnkle = new GameObject("RAnkle").transform;
    }
    if (!RKnee)
    {
      RKnee = new GameObject("RKnee").transform;
    }
    if (!RHip)
    {
      RHip = new GameObject("RHip").transform;
    }

    if (!LWrist)
    {
      LWrist = new GameObject("LWrist").transform;
    }
    if (!LElbow)
    {
      LElbow = new GameObject("LElbow").transform;
    }
    if (!LShoulder)
    {
      LShoulder = new GameObject("LShoulder").transform;
    }

    if (!RWrist)
    {
      RWrist = new GameObject("RWrist").transform;
    }
    if (!RElbow)
    {
      RElbow = new GameObject("RElbow").transform;
    }
    if (!RShoulder)
    {
      RShoulder = new GameObject("RShoulder").transform;
    }

    if (!Neck)
    {
      Neck = new GameObject("Neck").transform;
    }
    if (!MidHip)
    {
      MidHip = new GameObject("MidHip").transform;
    }

    // ── Assign parents ──
    LAnkle.SetParent(transform);
    // Each target becomes a child of this object, so in the Update path without an AR51Character
    // they move with it.
    LKnee.SetParent(transform);
    LHip.SetParent(transform);

    RAnkle.SetParent(transform);
    RKnee.SetParent(transform);
    RHip.SetParent(transform);

    LWrist.SetParent(transform);
    LElbow.SetParent(transform);
    LShoulder.SetParent(transform);

    RWrist.SetParent(transform);
    RElbow.SetParent(transform);
    RShoulder.SetParent(transform);

    Neck.SetParent(transform);
    MidHip.SetParent(transform);

    // ── Initialize positions ──
    LAnkle.position = skeleton.LAnkle;
    // Positions are assigned in world space, so the new parent does not offset them.
    LKnee.position = skeleton.LKnee;
    LHip.position = skeleton.LHip;

    RAnkle.position = skeleton.RAnkle;
    RKnee.position = skeleton.RKnee;
    RHip.position = skeleton.RHip;

    LWrist.position = skeleton.LWrist;
    LElbow.position = skeleton.LElbow;
    LShoulder.position = skeleton.LShoulder;

    RWrist.position = skeleton.RWrist;
    RElbow.position = skeleton.RElbow;
    RShoulder.position = skeleton.RShoulder;

    Neck.position = skeleton.Neck;
    MidHip.position = skeleton.MidHip;
  }

  private void Update()
  {
    if (SourceAnimator == null)
      return;

    if (_solver == null)
    {
      Initialize();
    }

    // The lookup runs every frame on the hierarchy root. Without the component, the targets keep
    // whatever positions they already have, for example ones moved by hand in the scene.
    var ar51Character = transform.root.GetComponent<AR51Character>();
    if (ar51Character)
    {
      // RawPositions is indexed by the same BodyPart joint ids the solver uses.
      LAnkle.position = ar51Character.Person.RawPositions[BodyPart.LeftAnkle];
      LKnee.position = ar51Character.Person.RawPositions[BodyPart.LeftKnee];
      LHip.position = ar51Character.Person.RawPositions[BodyPart.LeftHip];

      RAnkle.position = ar51Character.Person.RawPositions[BodyPart.RightAnkle];
      RKnee.position = ar51Character.Person.RawPositions[BodyPart.RightKnee];
      RHip.position = ar51Character.Person.RawPositions[BodyPart.RightHip];

      LWrist.position = ar51Character.Person.RawPositions[BodyPart.LeftWrist];
      LElbow.position = ar51Character.Person.RawPositions[BodyPart.LeftElbow];
      LShoulder.position = ar51Character.Person.RawPositions[BodyPart.LeftShoulder];

      RWrist.position = ar51Character.Person.RawPositions[BodyPart.RightWrist];
      RElbow.position = ar51Character.Person.RawPositions[BodyPart.RightElbow];
      RShoulder.position = ar51Character.Person.RawPositions[BodyPart.RightShoulder];

      Neck.position = ar51Character.Person.RawPositions[BodyPart.Neck];
      MidHip.position = ar51Character.Person.RawPositions[BodyPart.MidHip];
    }

    // The solver sees only these world positions, read after any tracking copy above.
    var data = new SkeletonData
    {
      LAnkle = LAnkle.position,
      LKnee = LKnee.position,
      LHip = LHip.position,

      RAnkle = RAnkle.position,
      RKnee = RKnee.position,
      RHip = RHip.position,

      LWrist = LWrist.position,
      LElbow = LElbow.position,
      LShoulder = LShoulder.position,

      RWrist = RWrist.position,
      RElbow = RElbow.position,
      RShoulder = RShoulder.position,

      Neck = Neck.position,
      MidHip = MidHip.position,
    };

    // Solve fills _solver.Result, which OnDrawGizmos reads by joint id.
    _solver.Solve(data);
  }

  // ── Debug visualization ──

  public void OnDrawGizmos()
  {
    if (_solver == null)
    {
      return;
    }

    // With three spine bones, each side chain has 10 ids: ankle, knee, hip, MidHip, Spine0 to
    // Spine2, then shoulder, elbow, wrist. Consecutive ids are joined with lines.
    int[] leftChain = BoneMapping.GetLeftChain(3);
    for (int i = 0; i < leftChain.Length; i++)
    {
      Gizmos.color = Color.red;
      Gizmos.DrawWireSphere(_solver.Result[leftChain[i]], 0.02f);
      if (i + 1 < leftChain.Length)
      {
        Gizmos.DrawLine(
            _solver.Result[leftChain[i]],
            _solver.Result[leftChain[i + 1]]);
      }
    }

    int[] rightChain = BoneMapping.GetRightChain(3);
    for (int i = 0; i < leftChain.Length; i++)
    {
      Gizmos.color = Color.green;
      Gizmos.DrawWireSphere(_solver.Result[rightChain[i]], 0.02f);
      if (i + 1 < rightChain.Length)
      {
        Gizmos.DrawLine(
            _solver.Result[rightChain[i]],
            _solver.Result[rightChain[i + 1]]);
      }
    }

    // With spineBoneCount 3 this is Spine0 + 2, the Spine2 id. Neck is in neither side chain, so
    // it is joined to the top spine joint here.
    var lastBodyJoint = _solver.SpineBoneCount + BodyPart.Spine0 - 1;
    Gizmos.color = Color.blue;
    Gizmos.DrawWireSphere(_solver.Result[BodyPart.Neck], 0.02f);
    Gizmos.DrawLine(_solver.Result[BodyPart.Neck], _solver.Result[lastBodyJoint]);
  }
}
