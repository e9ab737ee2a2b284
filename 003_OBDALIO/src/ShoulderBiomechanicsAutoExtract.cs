using OBDALIO.Unity.SDK;
using System.Linq;
using UnityEngine;


public struct AnatomicalPlanes
{
    public readonly Vector3 Sagittal;
    public readonly Vector3 Frontal;
    public readonly Vector3 Transverse;

    public AnatomicalPlanes(Vector3 sagittal, Vector3 frontal, Vector3 transverse)
    {
        Sagittal = sagittal;
        Frontal = frontal;
        Transverse = transverse;
    }
    
    /// <summary>
    /// Returns anatomical planes from this transform's rotation.
    /// Computed as this quaternion * <see cref="Default"/>
    /// </summary>
    /// <param name="t">Reference transform</param>
    /// <returns>Anatomical planes</returns>
    public static AnatomicalPlanes FromTransform(Transform t)
    {
        // Applies the bone's current rotation, so the planes are captured once at that pose
        // rather than tracking the bone.
        return t.rotation * Default;
    }
    
    /// <summary>
    /// Multiplies a quaternion by anatomical planes
    /// </summary>
    /// <param name="q">Quaternion</param>
    /// <param name="planes">Anatomical planes</param>
    /// <returns>Anatomical planes, rotated by the quaternion</returns>
    public static AnatomicalPlanes operator *(Quaternion q, AnatomicalPlanes planes)
    {
        return new AnatomicalPlanes(
            q * planes.Sagittal,
            q * planes.Frontal,
            q * planes.Transverse
        );
    }

    /// <summary>
    /// Default anatomical planes
    /// <list type="bullet">
    /// <item><description>Right represents the sagittal plane</description></item>
    /// <item><description>Up represents the transverse plane</description></item>
    /// <item><description>Forward represents the frontal plane</description></item>
    /// </list>
    /// </summary>
    public static readonly AnatomicalPlanes Default = new (
        Vector3.right,
        Vector3.forward,
        Vector3.up
    );
}

[ExecuteAlways]
public class ShoulderBiomechanicsAutoExtract : MonoBehaviour
{
    [Header("Animator Reference")]
    public Animator _animator;

    [Header("Plans")] 
    public AnatomicalPlanes TorsoPlanes;
    public AnatomicalPlanes HipPlanes;
    
    [Header("Bone Transforms (Auto-assigned)")]
    public Transform _torsoBone;       // Torso
    public Transform _leftShoulder;    // LeftUpperArm
    public Transform _leftElbow;       // LeftLowerArm
    public Transform _rightShoulder;   // RightUpperArm
    public Transform _rightElbow;      // RightLowerArm
    public Transform _hips;            // Hips
    public Transform _leftHip;         // LeftUpperLeg
    public Transform _leftKnee;        // LeftLowerLeg
    public Transform _rightHip;        // RightUpperLeg
    public Transform _rightKnee;       // RightLowerLeg

    [Header("Biomechanics Angles (Degrees)")]
    public BioAngles LeftShoulderAngles;
    public BioAngles RightShoulderAngles;
    public BioAngles LeftHipAngles;
    public BioAngles RightHipAngles;
    
    public Transform[] Bones => new[] {
        _torsoBone, 
        _leftShoulder, 
        _leftElbow, 
        _rightShoulder, 
        _rightElbow,
        _hips,
        _leftHip, 
        _leftKnee, 
        _rightHip, 
        _rightKnee
    };
    public bool IsBoneAssigned => Bones.All(b => b != null);

    Transform GetTorsoBone()
    {
        // Falls back from UpperChest to Chest to Spine, as humanoid rigs may lack the optional
        // chest bones.
        Transform bone = _animator.GetBoneTransform(HumanBodyBones.UpperChest);
        if (bone == null)
        {
            bone = _animator.GetBoneTransform(HumanBodyBones.Chest);
        }

        if (bone == null)
        {
            bone = _animator.GetBoneTransform(HumanBodyBones.Spine);
        }

        return bone;
    }
    
    void AutoAssignBones()
    {
        _torsoBone = GetTorsoBone();
        _leftShoulder = _animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
        _leftElbow = _animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
        _rightShoulder = _animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
        _rightElbow = _animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
        _hips = _animator.GetBoneTransform(HumanBodyBones.Hips);
        _leftHip = _animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        _leftKnee = _animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
        _rightHip = _animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        _rightKnee = _animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
    }

    void InitPlanes()
    {
        // Planes come from the pose at validation time in the editor or at start in play; later pose
        // changes use these stored planes until OnValidate runs again.
        TorsoPlanes = AnatomicalPlanes.FromTransform(_torsoBone);
        HipPlanes = AnatomicalPlanes.FromTransform(_hips);
    }

    void Initialize()
    {
        AutoAssignBones();
        InitPlanes();
    }
    
    void OnValidate()
    {
        Initialize();
    }

    void Start()
    {
        Initialize();
    }

    void Update()
    {
        CalcBoneAngles();
    }

    void CalcBoneAngles()
    {
        // Any missing bone skips all four readouts, leaving the previous values in place.
        if (!IsBoneAssigned)
        {
            Debug.LogWarning("One or more bones not assigned or found.");
            return;
        }

        LeftShoulderAngles = GetBioAngles(_leftShoulder, _leftElbow, TorsoPlanes);
        LeftHipAngles = GetBioAngles(_leftHip, _leftKnee, HipPlanes);

        RightShoulderAngles = GetBioAngles(_rightShoulder, _rightElbow, TorsoPlanes);
        RightHipAngles = GetBioAngles(_rightHip, _rightKnee, HipPlanes);
    }

    /// <summary>
    /// Angle of the bone within the plane normal to Sagittal, from the downward reference, signed
    /// around Sagittal.
    /// </summary>
    float GetFlexionExtension(Vector3 BV, AnatomicalPlanes planes)
    {
        var referenceDir = -planes.Transverse; // Pointing down at T-pose
        var boneDir = Vector3.ProjectOnPlane(BV, planes.Sagittal);
        var referenceDirSagittal = Vector3.ProjectOnPlane(referenceDir, planes.Sagittal);

        // SignedAngle turns from bone to reference, so the sign is the reverse of measuring
        // reference to bone.
        return Vector3.SignedAngle(boneDir, referenceDirSagittal, planes.Sagittal);
    }
    
    /// <summary>
    /// Same measure as flexion but in the plane normal to Frontal.
    /// </summary>
    float GetAbductionAdduction(Vector3 BV, AnatomicalPlanes planes)
    {
        var referenceDir = -planes.Transverse; // Pointing down at T-pose
        var boneDir = Vector3.ProjectOnPlane(BV, planes.Frontal);
        var referenceDirFrontal = Vector3.ProjectOnPlane(referenceDir, planes.Frontal);
        
        return Vector3.SignedAngle(boneDir, referenceDirFrontal, planes.Frontal);
    }

    float GetInternalExternalRotation(Vector3 BV, AnatomicalPlanes planes)
    {
        var referenceDir = planes.Frontal; // Pointing forward at T-pose
        // The cross product of sagittal and frontal is the transverse axis, up to sign, given the
        // planes are orthonormal.
        var plane = Vector3.Cross(planes.Sagittal, planes.Frontal).normalized;
        
        var boneDir = Vector3.ProjectOnPlane(BV, plane);
        var referenceDirTransverse = Vector3.ProjectOnPlane(referenceDir, plane);
        
        // The forward reference lies within the plane normal to this axis, giving a stable
        // reference for this angle.
        return Vector3.SignedAngle(boneDir, referenceDirTransverse, plane);
    }

    BioAngles GetBioAngles(Transform parent, Transform child, AnatomicalPlanes planes)
    {
        BioAngles result = new BioAngles();

        // Only the direction from parent to child is used; bone twist around its own axis does not
        // affect any of the three angles.
        var boneVector = (child.position - parent.position).normalized;
        
        result.FlexionExtension = GetFlexionExtension(boneVector, planes);
        result.AbductionAdduction = GetAbductionAdduction(boneVector, planes);
        result.InternalExternalRotation = GetInternalExternalRotation(boneVector, planes);
        
        return result;
    }
}
