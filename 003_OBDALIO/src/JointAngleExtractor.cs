/*
 * Measures the flexion and extension angle of a humanoid shoulder or hip each frame, both in the
 * editor and in play. Start resolves the joint from the chosen bone, then looks up the next two
 * bones of that limb and a body reference bone. Update re-runs that lookup whenever a reference is
 * missing or the bone choice has changed. It then derives the angle from the limb's first segment
 * relative to the reference bone's rotation.
 */
using OBDALIO.Unity.SDK;
using UnityEngine;

[ExecuteAlways]
public class JointAngleExtractor : MonoBehaviour
{
    public Animator animator;
    public HumanBodyBones bone;
    
    public float flexionExtension;
    public float abductionAdduction;
    public float internalExternalRotation;
    
    public Transform joint;        // The joint bone (Shoulder / Hip)
    public Transform childJoint;   // The child bone (Elbow / Knee)
    public Transform grandChildJoint; // The next child bone (Wrist / Ankle)
    public Transform rootReference; // T-pose orientation (Torso / Pelvis)

    public bool isLeftSide;

    void Start()
    {
        if (!animator || !animator.isHuman)
        {
            this.LogError("Animator must be set and be a humanoid!");
            enabled = false;
            return;
        }
        
        // Get transforms based on selected bone
        joint = animator.GetBoneTransform(bone);
        if (!joint)
        {
            this.LogError("Bone not found!");
            enabled = false;
            return;
        }

        // Only the two left bones count as left; any other choice is treated as right.
        isLeftSide = (bone == HumanBodyBones.LeftShoulder || bone == HumanBodyBones.LeftUpperLeg);

        // Bones other than the shoulders and upper legs leave the child, grandchild and reference
        // fields as they were, so the check below depends on their earlier values.
        if (bone == HumanBodyBones.LeftShoulder || bone == HumanBodyBones.RightShoulder)
        {
            // For Shoulders: Joint = Shoulder, child = Elbow, grandChild = Wrist, reference = Torso
            childJoint = animator.GetBoneTransform(isLeftSide ? HumanBodyBones.LeftLowerArm : HumanBodyBones.RightLowerArm);
            grandChildJoint = animator.GetBoneTransform(isLeftSide ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand);
            rootReference = animator.GetBoneTransform(HumanBodyBones.Spine);
        }
        else if (bone == HumanBodyBones.LeftUpperLeg || bone == HumanBodyBones.RightUpperLeg)
        {
            // For Hips: Joint = Hip, child = Knee, grandChild = Ankle, reference = Pelvis
            childJoint = animator.GetBoneTransform(isLeftSide ? HumanBodyBones.LeftLowerLeg : HumanBodyBones.RightLowerLeg);
            grandChildJoint = animator.GetBoneTransform(isLeftSide ? HumanBodyBones.LeftFoot : HumanBodyBones.RightFoot);
            rootReference = animator.GetBoneTransform(HumanBodyBones.Hips);
        }
        
        if (!childJoint || !grandChildJoint || !rootReference)
        {
            Debug.LogError("Hierarchy joints not found!");
            enabled = false;
        }
    }

    void Update()
    {
        if (
            !animator || 
            !joint || 
            !childJoint || 
            !grandChildJoint ||
            !rootReference ||
            joint != animator.GetBoneTransform(bone)
            )
        {
            // Start can disable the component, which stops further Update calls until the
            // component is enabled again.
            Start();
            return;
        }

        // Calculate angles in real-time
        Quaternion torsoRotation = rootReference.rotation;

        // For shoulders, the measured segment starts at the upper arm rather than at the shoulder
        // bone; for hips, it starts at the upper leg itself.
        Vector3 shoulderPos = (bone == HumanBodyBones.LeftShoulder || bone == HumanBodyBones.RightShoulder)
            ? animator.GetBoneTransform(isLeftSide ? HumanBodyBones.LeftUpperArm : HumanBodyBones.RightUpperArm).position
            : joint.position;
        Vector3 elbowPos = childJoint.position;
    
        Vector3 humerusDir = (elbowPos - shoulderPos).normalized;
    
        // Example: a segment pointing along the reference's local down axis gives 0, one along its
        // local forward axis gives +90, and one along its local back axis gives -90.
        Vector3 torsoRight = torsoRotation * Vector3.right;
        
        
        Vector3 projectedX = torsoRight;
        // Projecting removes the component along the reference's right axis. A segment lying along
        // that axis projects to zero, and the signed angle then comes out as 0.
        Vector3 flexionUpperArm = Vector3.ProjectOnPlane(humerusDir, projectedX).normalized;
        // Measured against torso down around torso right, so the value does not depend
        // on the avatar's facing in the scene.
        flexionExtension = Vector3.SignedAngle(flexionUpperArm, torsoRotation * -Vector3.up, torsoRight);
    
        abductionAdduction = 0;
  
        internalExternalRotation = 0;
        
        if (isLeftSide)
        {
            abductionAdduction = -abductionAdduction;
            internalExternalRotation = -internalExternalRotation;
        }
    }
}
