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
  /// Spine1, id 69.
  /// </summary>
  public static readonly int[] IndexToJoint =
  {
        14, // LAnkle
        13, // LKnee
        12, // LHip
        11, // RAnkle
        10, // RKnee
        9,  // RHip
        7,  // LWrist
        6,  // LElbow
        5,  // LShoulder
        4,  // RWrist
        3,  // RElbow
        2,  // RShoulder
        1,  // Neck
        8,  // MidHip
        69,  // Spine1
        70,  // Spine2
        71,  // Spine3
        72,  // Spine4
        73,  // Spine5
        74,  // Spine6
        75   // Spine7
    };
  /// <summary>Left leg chain: Ankle(14) → Knee(13) → Hip(12)</summary>
  public static readonly int[] LeftLegChain = { 14, 13, 12 };
  /// <summary>Right leg chain: Ankle(11) → Knee(10) → Hip(9)</summary>
  public static readonly int[] RightLegChain = { 11, 10, 9 };
  /// <summary>Left arm chain: Wrist(7) → Elbow(6) → Shoulder(5)</summary>
  public static readonly int[] LeftArmChain = { 7, 6, 5 };
  /// <summary>Right arm chain: Wrist(4) → Elbow(3) → Shoulder(2)</summary>
  public static readonly int[] RightArmChain = { 4, 3, 2 };
  /// <summary>Lower triangle: Hip(12) → MidHip(8) → Hip(9)</summary>
  public static readonly int[] LowerTriangleChain = { 12, 8, 9 };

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
    triangle[j++] = 5;
    // Top spine joint for the given count, e.g. 69 + 3 - 1 = 71 for three bones.
    triangle[j++] = 69 + spineBoneCount - 1;
    triangle[j++] = 2;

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
    chain[i++] = 14; // LAnkle
    chain[i++] = 13; // LKnee
    chain[i++] = 12; // LHip

    // Root
    chain[i++] = 8; // MidHip

    // Spine chain
    for (int s = 0; s < spineBoneCount; s++)
    {
      chain[i++] = 69 + s;
    }

    // Left arm
    chain[i++] = 5; // LShoulder
    chain[i++] = 6; // LElbow
    chain[i++] = 7; // LWrist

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
    chain[i++] = 11; // RAnkle
    chain[i++] = 10; // RKnee
    chain[i++] = 9;  // RHip

    // Root
    chain[i++] = 8; // MidHip

    // Spine chain
    for (int s = 0; s < spineBoneCount; s++)
    {
      chain[i++] = 69 + s;
    }

    // Right arm
    chain[i++] = 2; // RShoulder
    chain[i++] = 3; // RElbow
    chain[i++] = 4; // RWrist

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
    chain[i++] = 8; // MidHip

    // Spine chain
    for (int s = 0; s < spineBoneCount; s++)
    {
      chain[i++] = 69 + s;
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
      case 14: return HumanBodyBones.LeftFoot;
      case 13: return HumanBodyBones.LeftLowerLeg;
      case 12: return HumanBodyBones.LeftUpperLeg;

      // Right leg
      case 11: return HumanBodyBones.RightFoot;
      case 10: return HumanBodyBones.RightLowerLeg;
      case 9: return HumanBodyBones.RightUpperLeg;

      // Left arm
      case 7: return HumanBodyBones.LeftHand;
      case 6: return HumanBodyBones.LeftLowerArm;
      case 5: return HumanBodyBones.LeftUpperArm;

      // Right arm
      case 4: return HumanBodyBones.RightHand;
      case 3: return HumanBodyBones.RightLowerArm;
      case 2: return HumanBodyBones.RightUpperArm;

      // Root
      case 1: return HumanBodyBones.Neck;
      case 8: return HumanBodyBones.Hips;

      // Spine
      case 69: return HumanBodyBones.Spine; // Spine1
      case 70: return HumanBodyBones.Chest; // Spine2
      case 71: return HumanBodyBones.UpperChest; // Spine3

      default: return HumanBodyBones.Hips;
    }
  }
}
