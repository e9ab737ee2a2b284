using UnityEngine;

/// <summary>
/// Maps joint indices to a unified skeleton chain.
/// Left and right sides each have their own two-bone chain.
/// A spine chain (configurable length) runs through the middle.
/// </summary>
public static class BoneMapping
{
  // ── Joint indices ──
  // Left leg:   LAnkle=14, LKnee=13, LHip=12
  // Right leg:  RAnkle=11, RKnee=10, RHip=9
  // Left arm:   LWrist=7,  LElbow=6, LShoulder=5
  // Right arm:  RWrist=4,  RElbow=3, RShoulder=2
  // Neck=1, MidHip=8

  public static readonly int[] JointToIndex = new int[76];
  /// <summary>
  /// Position in this array is the solver's compact slot for a joint id; for example, slot 14 holds
  /// BodyPart.Spine0, id 69.
  /// </summary>
  public static readonly int[] IndexToJoint =
  {
        BodyPart.LeftAnkle,
        BodyPart.LeftKnee,
        BodyPart.LeftHip,
        BodyPart.RightAnkle,
        BodyPart.RightKnee,
        BodyPart.RightHip,
        BodyPart.LeftWrist,
        BodyPart.LeftElbow,
        BodyPart.LeftShoulder,
        BodyPart.RightWrist,
        BodyPart.RightElbow,
        BodyPart.RightShoulder,
        BodyPart.Neck,
        BodyPart.MidHip,
        BodyPart.Spine0,
        BodyPart.Spine1,
        BodyPart.Spine2,
        BodyPart.Spine3,
        BodyPart.Spine4,
        BodyPart.Spine5,
        BodyPart.Spine6
    };
  /// <summary>Left leg chain: Ankle(14) → Knee(13) → Hip(12)</summary>
  public static readonly int[] LeftLegChain = { BodyPart.LeftAnkle, BodyPart.LeftKnee, BodyPart.LeftHip };
  /// <summary>Right leg chain: Ankle(11) → Knee(10) → Hip(9)</summary>
  public static readonly int[] RightLegChain = { BodyPart.RightAnkle, BodyPart.RightKnee, BodyPart.RightHip };
  /// <summary>Left arm chain: Wrist(7) → Elbow(6) → Shoulder(5)</summary>
  public static readonly int[] LeftArmChain = { BodyPart.LeftWrist, BodyPart.LeftElbow, BodyPart.LeftShoulder };
  /// <summary>Right arm chain: Wrist(4) → Elbow(3) → Shoulder(2)</summary>
  public static readonly int[] RightArmChain = { BodyPart.RightWrist, BodyPart.RightElbow, BodyPart.RightShoulder };
  /// <summary>Lower triangle: Hip(12) → MidHip(8) → Hip(9)</summary>
  public static readonly int[] LowerTriangleChain = { BodyPart.LeftHip, BodyPart.MidHip, BodyPart.RightHip };

  /// <summary>
  /// Fills the inverse map; the ids must stay unique and below 76, or slots are overwritten or the
  /// write throws.
  /// </summary>
  static BoneMapping()
  {
    for (int i = 0; i < IndexToJoint.Length; i++)
    {
      JointToIndex[IndexToJoint[i]] = i;
    }
  }

  public static int[] GetUpperTriangleChain(int spineBoneCount)
  {
    var triangle = new int[3];
    var j = 0;
    triangle[j++] = BodyPart.LeftShoulder;
    // Top spine joint for the given count, e.g. 69 + 3 - 1 = 71 for three bones.
    triangle[j++] = BodyPart.Spine0 + spineBoneCount - 1;
    triangle[j++] = BodyPart.RightShoulder;

    return triangle;
  }

  /// <summary>
  /// Full left chain: LAnkle → LKnee → LHip → MidHip → Spine[0] → ... → Spine[n-1] → LShoulder → LElbow → LWrist
  /// </summary>
  public static int[] GetLeftChain(int spineBoneCount)
  {
    // Leg 3 + MidHip 1 + spine + arm 3; with spineBoneCount 3 that gives 10 entries. Spine ids run
    // from 69, so counts above 7 pass 75 and go beyond the joint table.
    var chain = new int[3 + 1 + spineBoneCount + 3];
    int i = 0;

    // Left leg
    chain[i++] = BodyPart.LeftAnkle;
    chain[i++] = BodyPart.LeftKnee;
    chain[i++] = BodyPart.LeftHip;

    // Root
    chain[i++] = BodyPart.MidHip;

    // Spine chain
    for (int s = 0; s < spineBoneCount; s++)
    {
      chain[i++] = BodyPart.Spine0 + s;
    }

    // Left arm
    chain[i++] = BodyPart.LeftShoulder;
    chain[i++] = BodyPart.LeftElbow;
    chain[i++] = BodyPart.LeftWrist;

    return chain;
  }

  /// <summary>
  /// Full right chain: RAnkle → RKnee → RHip → MidHip → Spine[0] → ... → Spine[n-1] → RShoulder → RElbow → RWrist
  /// </summary>
  public static int[] GetRightChain(int spineBoneCount)
  {
    var chain = new int[3 + 1 + spineBoneCount + 3];
    int i = 0;

    // Right leg
    chain[i++] = BodyPart.RightAnkle;
    chain[i++] = BodyPart.RightKnee;
    chain[i++] = BodyPart.RightHip;

    // Root
    chain[i++] = BodyPart.MidHip;

    // Spine chain
    for (int s = 0; s < spineBoneCount; s++)
    {
      chain[i++] = BodyPart.Spine0 + s;
    }

    // Right arm
    chain[i++] = BodyPart.RightShoulder;
    chain[i++] = BodyPart.RightElbow;
    chain[i++] = BodyPart.RightWrist;

    return chain;
  }

  /// <summary>
  /// Spine chain between MidHip and Neck: MidHip → Spine[0] → Spine[1] → ... → Spine[n-1]
  /// </summary>
  public static int[] GetSpineChain(int spineBoneCount)
  {
    // Only MidHip and the spine are included; the Neck (1) is not part of this chain.
    var chain = new int[1 + spineBoneCount];
    int i = 0;

    // Root
    chain[i++] = BodyPart.MidHip;

    // Spine chain
    for (int s = 0; s < spineBoneCount; s++)
    {
      chain[i++] = BodyPart.Spine0 + s;
    }

    return chain;
  }

  /// <summary>
  /// Converts our canonical buffer index (0-75) to Unity's HumanBodyBones enum.
  /// </summary>
  public static HumanBodyBones ToHumanBodyBones(int jointIndex)
  {
    // Only spine ids 69 to 71 have a bone of their own; 72 to 75 and any unknown index fall back
    // to Hips, which gives a zero length against MidHip.
    switch (jointIndex)
    {
      // Left leg
      case BodyPart.LeftAnkle: return HumanBodyBones.LeftFoot;
      case BodyPart.LeftKnee: return HumanBodyBones.LeftLowerLeg;
      case BodyPart.LeftHip: return HumanBodyBones.LeftUpperLeg;

      // Right leg
      case BodyPart.RightAnkle: return HumanBodyBones.RightFoot;
      case BodyPart.RightKnee: return HumanBodyBones.RightLowerLeg;
      case BodyPart.RightHip: return HumanBodyBones.RightUpperLeg;

      // Left arm
      case BodyPart.LeftWrist: return HumanBodyBones.LeftHand;
      case BodyPart.LeftElbow: return HumanBodyBones.LeftLowerArm;
      case BodyPart.LeftShoulder: return HumanBodyBones.LeftUpperArm;

      // Right arm
      case BodyPart.RightWrist: return HumanBodyBones.RightHand;
      case BodyPart.RightElbow: return HumanBodyBones.RightLowerArm;
      case BodyPart.RightShoulder: return HumanBodyBones.RightUpperArm;

      // Root
      case BodyPart.Neck: return HumanBodyBones.Neck;
      case BodyPart.MidHip: return HumanBodyBones.Hips;

      // Spine
      case BodyPart.Spine0: return HumanBodyBones.Spine;
      case BodyPart.Spine1: return HumanBodyBones.Chest;
      case BodyPart.Spine2: return HumanBodyBones.UpperChest;

      default: return HumanBodyBones.Hips;
    }
  }
}
