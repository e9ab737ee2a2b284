/*
 * Holds a full-body pose as joint positions and relaxes it with FABRIK so that segment lengths
 * match those reported by an injected IBoneLengthEstimator. SkeletonData maps integer BodyPart
 * indices to its fields, so a chain given as an index array can be read out as positions and
 * written back. Init, which the constructor calls, must run before Solve, because it keeps the
 * reference pose whose spine is carried along with MidHip. Each public Solve call copies the
 * input, then for MaxIterations passes runs leg, hip, arm, shoulder and spine chains in a fixed
 * order. Each chain writes into Result, so later chains start from earlier output.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Plain mutable class, so instances are shared by reference; Clone gives an independent copy.
/// </summary>
public class SkeletonData
{
	public Vector3 LAnkle;
	public Vector3 LKnee;
	public Vector3 LHip;
	public Vector3 RAnkle;
	public Vector3 RKnee;
	public Vector3 RHip;

	public Vector3 LWrist;
	public Vector3 LElbow;
	public Vector3 LShoulder;
	public Vector3 RWrist;
	public Vector3 RElbow;
	public Vector3 RShoulder;
	public Vector3 Neck;
	public Vector3 MidHip;

	public Vector3 Spine0;
	public Vector3 Spine1;
	public Vector3 Spine2;
	public Vector3 Spine3;
	public Vector3 Spine4;
	public Vector3 Spine5;
	public Vector3 Spine6;
	// NOTE: If more spine bones are added, ensure the sequentiality of their indices.

	public Vector3 this[int index]
	{
		// An index that matches no BodyPart constant reads as Vector3.zero instead of throwing.
		get
		{
			return index switch
			{
				BodyPart.LeftAnkle => LAnkle,
				BodyPart.LeftKnee => LKnee,
				BodyPart.LeftHip => LHip,
				BodyPart.RightAnkle => RAnkle,
				BodyPart.RightKnee => RKnee,
				BodyPart.RightHip => RHip,
				BodyPart.LeftWrist => LWrist,
				BodyPart.LeftElbow => LElbow,
				BodyPart.LeftShoulder => LShoulder,
				BodyPart.RightWrist => RWrist,
				BodyPart.RightElbow => RElbow,
				BodyPart.RightShoulder => RShoulder,
				BodyPart.Neck => Neck,
				BodyPart.MidHip => MidHip,
				BodyPart.Spine0 => Spine0,
				BodyPart.Spine1 => Spine1,
				BodyPart.Spine2 => Spine2,
				BodyPart.Spine3 => Spine3,
				BodyPart.Spine4 => Spine4,
				BodyPart.Spine5 => Spine5,
				BodyPart.Spine6 => Spine6,
				_ => Vector3.zero
			};
		}
		set
		{
			// An index that matches no BodyPart constant is ignored, so that position is dropped
			// without error.
			switch (index)
			{
				case BodyPart.LeftAnkle: LAnkle = value; break;
				case BodyPart.LeftKnee: LKnee = value; break;
				case BodyPart.LeftHip: LHip = value; break;
				case BodyPart.RightAnkle: RAnkle = value; break;
				case BodyPart.RightKnee: RKnee = value; break;
				case BodyPart.RightHip: RHip = value; break;
				case BodyPart.LeftWrist: LWrist = value; break;
				case BodyPart.LeftElbow: LElbow = value; break;
				case BodyPart.LeftShoulder: LShoulder = value; break;
				case BodyPart.RightWrist: RWrist = value; break;
				case BodyPart.RightElbow: RElbow = value; break;
				case BodyPart.RightShoulder: RShoulder = value; break;
				case BodyPart.Neck: Neck = value; break;
				case BodyPart.MidHip: MidHip = value; break;
				case BodyPart.Spine0: Spine0 = value; break;
				case BodyPart.Spine1: Spine1 = value; break;
				case BodyPart.Spine2: Spine2 = value; break;
				case BodyPart.Spine3: Spine3 = value; break;
				case BodyPart.Spine4: Spine4 = value; break;
				case BodyPart.Spine5: Spine5 = value; break;
				case BodyPart.Spine6: Spine6 = value; break;
			}
		}
	}

	/// <summary>
	/// The order is fixed by this list: legs, arms, neck, mid hip, then all seven spine slots, 21
	/// entries in all.
	/// </summary>
	public Vector3[] ToArray() => new[]
	{
		LAnkle, LKnee, LHip,
		RAnkle, RKnee, RHip,
		LWrist, LElbow, LShoulder,
		RWrist, RElbow, RShoulder,
		Neck, MidHip,
		Spine0, Spine1, Spine2, Spine3, Spine4, Spine5, Spine6
	};

	public SkeletonData Clone() => new SkeletonData()
	{
		LAnkle = LAnkle,
		LKnee = LKnee,
		LHip = LHip,
		RAnkle = RAnkle,
		RKnee = RKnee,
		RHip = RHip,
		LWrist = LWrist,
		LElbow = LElbow,
		LShoulder = LShoulder,
		RWrist = RWrist,
		RElbow = RElbow,
		RShoulder = RShoulder,
		Neck = Neck,
		MidHip = MidHip,
		Spine0 = Spine0,
		Spine1 = Spine1,
		Spine2 = Spine2,
		Spine3 = Spine3,
		Spine4 = Spine4,
		Spine5 = Spine5,
		Spine6 = Spine6,
	};

	/// <summary>
	/// Returns a new array, so edits to it reach the skeleton only through SetChainPositions;
	/// indexes are read in the given order.
	/// </summary>
	public Vector3[] GetChainPositions(int[] indexes)
	{
		Vector3[] chain = new Vector3[indexes.Length];
		for (int i = 0; i < indexes.Length; i++)
			chain[i] = this[indexes[i]];
		return chain;
	}

	/// <summary>
	/// positions must be at least as long as indexes, and entry i goes to joint indexes[i]; a joint
	/// listed twice keeps the later value.
	/// </summary>
	public void SetChainPositions(int[] indexes, Vector3[] positions)
	{
		for (int i = 0; i < indexes.Length; i++)
			this[indexes[i]] = positions[i];
	}

	/// <summary>
	/// Reads world positions of the mapped bones from a humanoid Animator; only Spine0 to Spine2
	/// are filled, and Spine3 to Spine6 stay at Vector3.zero.
	/// </summary>
	public static SkeletonData FromAnimator(Animator animator) => new SkeletonData()
	{
		LAnkle = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.LeftAnkle)).position,
		LKnee = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.LeftKnee)).position,
		LHip = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.LeftHip)).position,
		RAnkle = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.RightAnkle)).position,
		RKnee = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.RightKnee)).position,
		RHip = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.RightHip)).position,

		LWrist = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.LeftWrist)).position,
		LElbow = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.LeftElbow)).position,
		LShoulder = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.LeftShoulder)).position,
		RWrist = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.RightWrist)).position,
		RElbow = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.RightElbow)).position,
		RShoulder = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.RightShoulder)).position,
		Neck = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.Neck)).position,
		MidHip = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.MidHip)).position,

		Spine0 = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.Spine0)).position,
		Spine1 = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.Spine1)).position,
		Spine2 = animator.GetBoneTransform(BoneMapping.ToHumanBodyBones(BodyPart.Spine2)).position,
	};

	/// <summary>
	/// Indexes the array with BodyPart values directly, so positions must be ordered by BodyPart
	/// and long enough for each; all spine fields stay zero.
	/// </summary>
	public static SkeletonData FromARPose(Vector3[] positions) => new SkeletonData()
	{
		LAnkle = positions[BodyPart.LeftAnkle],
		LKnee = positions[BodyPart.LeftKnee],
		LHip = positions[BodyPart.LeftHip],
		RAnkle = positions[BodyPart.RightAnkle],
		RKnee = positions[BodyPart.RightKnee],
		RHip = positions[BodyPart.RightHip],

		LWrist = positions[BodyPart.LeftWrist],
		LElbow = positions[BodyPart.LeftElbow],
		LShoulder = positions[BodyPart.LeftShoulder],
		RWrist = positions[BodyPart.RightWrist],
		RElbow = positions[BodyPart.RightElbow],
		RShoulder = positions[BodyPart.RightShoulder],
		Neck = positions[BodyPart.Neck],
		MidHip = positions[BodyPart.MidHip],
	};
}

/// <summary>
/// SkeletonData IK solver using FABRIK algorithm
/// Iteratively estimate end effector position from Result
/// </summary>
/// <seealso href="http://irp.cs.uiuc.edu/mediawiki/index.php/FABRIK_Inverse_Kinematics_with_Constraints"/>
public class FabrikFullBodyIK
{
	/// <summary>
	/// Bounds both the passes in the public Solve and the FABRIK loop inside each chain solve, so
	/// the worst-case work grows with its square.
	/// </summary>
	public int MaxIterations { get; set; } = 25;
	/// <summary>
	/// Distance under which the chain end counts as reached; it is compared squared, so 0.001
	/// becomes 0.000001.
	/// </summary>
	public float SolveThreshold { get; set; } = 0.001f;
	public SkeletonData Result { get; private set; } = new SkeletonData();
	public int SpineBoneCount { get; private set; }

	private IBoneLengthEstimator _boneLengthEstimator;

	/// <summary>
	/// Reference pose captured by Init; its spine joints are shifted by however far MidHip has
	/// moved.
	/// </summary>
	private SkeletonData _initSkeletonData;
	private SkeletonData _prevPositions;

	public FabrikFullBodyIK(IBoneLengthEstimator boneLengthEstimator, SkeletonData skeletonData, int spineBoneCount)
	{
		Init(boneLengthEstimator, skeletonData, spineBoneCount);
	}

	/// <summary>
	/// Clones skeletonData, so later edits by the caller do not move the reference spine; calling
	/// it again rebinds the estimator and the reference.
	/// </summary>
	public void Init(IBoneLengthEstimator boneLengthEstimator, SkeletonData skeletonData, int spineBoneCount)
	{
		SpineBoneCount = spineBoneCount;
		_boneLengthEstimator = boneLengthEstimator;
		_initSkeletonData = skeletonData.Clone();
	}

	/// <summary>
	/// Both ends are pinned to start and end. Each pass first pulls the chain toward end, then back
	/// toward start, resizing every segment j to lengths[j]. A zero segment direction normalizes to
	/// zero, so that joint collapses onto its neighbour. With fewer than two joints the input array
	/// itself is returned.
	/// </summary>
	private Vector3[] Solve(Vector3[] positions, float[] lengths, Vector3 start, Vector3 end)
	{
		if (positions == null || positions.Length < 2) return positions;

		int count = positions.Length;
		// Works on a copy, so positions stays intact as the blend target after the loop.
		Vector3[] result = positions.ToArray();

		for (int i = 0; i < MaxIterations; i++)
		{
			// Forward Reaching IK
			result[count - 1] = end;
			for (int j = count - 2; j >= 0; j--)
			{
				// Keeps the current direction from the next joint and only fixes the distance.
				Vector3 dir = (result[j] - result[j + 1]).normalized;
				result[j] = result[j + 1] + dir * lengths[j];
			}

			// Backwards Reaching IK
			result[0] = start;
			for (int j = 1; j < count; j++)
			{
				Vector3 dir = (result[j] - result[j - 1]).normalized;
				result[j] = result[j - 1] + dir * lengths[j - 1];
			}

			// Sufficiently close to target
			if ((result[count - 1] - end).sqrMagnitude < SolveThreshold * SolveThreshold) break;
		}

		// Lerp towards original to maintain natural pose
		for (int i = 0; i < result.Length; i++)
			result[i] = Vector3.Lerp(result[i], positions[i], 0.75f);

		// Each returned joint is 25% solved and 75% original; a solved x of 1.0 and an original x
		// of 0.0 give 0.25.
		return result;
	}

	/// <summary>
	/// Entry i is the length from chain[i] to chain[i+1]; the last entry stays 0 and the solver
	/// never reads it.
	/// </summary>
	private float[] GetLengths(int[] chain)
	{
		float[] lengths = new float[chain.Length];
		for (int i = 0; i < chain.Length - 1; i++)
			lengths[i] = _boneLengthEstimator.GetLength(chain[i], chain[i + 1]);
		return lengths;
	}

	/// <summary>
	/// Reads from skeletonData but writes into Result; callers pass Result, so the update lands in
	/// place. The current first and last joints are the pinned ends, so only inner joints move.
	/// </summary>
	private void Solve(SkeletonData skeletonData, int[] chain)
	{
		Vector3[] chainPositions = skeletonData.GetChainPositions(chain);
		float[] chainLengths = GetLengths(chain);
		Vector3[] newPositions = Solve(chainPositions, chainLengths, chainPositions[0], chainPositions[chainPositions.Length - 1]);
		Result.SetChainPositions(chain, newPositions);
	}

	/// <summary>
	/// Copies the input but replaces the first SpineBoneCount spine joints with the reference
	/// spine, shifted by the MidHip offset. For example, a reference MidHip of (0,1,0) and an input
	/// MidHip of (0,1,2) give an offset of (0,0,2), so a reference Spine0 of (0,1.1,0) becomes
	/// (0,1.1,2).
	/// </summary>
	private SkeletonData Clone(SkeletonData skeletonData)
	{
		SkeletonData result = skeletonData.Clone();
		Vector3 delta = skeletonData.MidHip - _initSkeletonData.MidHip;
		for (int i = 0; i < SpineBoneCount; i++)
			result[BodyPart.Spine0 + i] = _initSkeletonData[BodyPart.Spine0 + i] + delta;
		return result;
	}

	/// <summary>
	/// Returns Result itself, which the next call replaces rather than modifies.
	/// </summary>
	public SkeletonData Solve(SkeletonData skeletonData)
	{
		Result = Clone(skeletonData);

		for (int i = 0; i < MaxIterations; i++)
		{
			Solve(Result, BoneMapping.LeftLegChain);
			Solve(Result, BoneMapping.RightLegChain);
			Solve(Result, BoneMapping.LowerTriangleChain);
			// Solving the reversed chain swaps which pinned end is set last in each FABRIK pass,
			// so both sides of the chain are pulled toward their lengths.
			Solve(Result, BoneMapping.LowerTriangleChain.Reverse().ToArray());
			Solve(Result, BoneMapping.LeftArmChain);
			Solve(Result, BoneMapping.RightArmChain);
			Solve(Result, BoneMapping.GetUpperTriangleChain(SpineBoneCount));
			Solve(Result, BoneMapping.GetUpperTriangleChain(SpineBoneCount).Reverse().ToArray());
			Solve(Result, BoneMapping.GetSpineChain(SpineBoneCount));
			// Links the topmost used spine joint, Spine0 + SpineBoneCount - 1, to each arm;
			// SpineBoneCount must be at least 1 for this to name a spine joint.
			Solve(Result, new[] { BodyPart.Spine0 + SpineBoneCount - 1, BodyPart.LeftShoulder, BodyPart.LeftElbow, BodyPart.LeftWrist });
			Solve(Result, new[] { BodyPart.Spine0 + SpineBoneCount - 1, BodyPart.RightShoulder, BodyPart.RightElbow, BodyPart.RightWrist });
			Solve(Result, BoneMapping.GetUpperTriangleChain(SpineBoneCount));
			Solve(Result, BoneMapping.GetUpperTriangleChain(SpineBoneCount).Reverse().ToArray());
			Solve(Result, BoneMapping.GetSpineChain(SpineBoneCount).Reverse().ToArray());
			// Ends the pass by tying each leg back to MidHip after the spine and triangle chains
			// have moved it.
			Solve(Result, new[] { BodyPart.MidHip, BodyPart.LeftHip, BodyPart.LeftKnee, BodyPart.LeftAnkle });
			Solve(Result, new[] { BodyPart.MidHip, BodyPart.RightHip, BodyPart.RightKnee, BodyPart.RightAnkle });
		}
		return Result;
	}
}
