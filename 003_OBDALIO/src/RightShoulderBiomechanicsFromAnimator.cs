using UnityEngine;

/// <summary>
/// Computes six mutually exclusive, positive-only humeral angles:
///  - Flexion (+)  sagittal, forward
///  - Extension (+) sagittal, backward
///  - Abduction (+) frontal, away from body
///  - Adduction (+) frontal, across body
///  - External Rotation (+) axial, outward twist
///  - Internal Rotation (+) axial, inward twist
///
/// Plus a continuous 0..360° abduction convention:
///  - 0/360 = arm down along trunk
///  - 90 = T-pose out to the right
///  - 180 = arm up alongside ear (slightly to the right)
///  - 270 = T-pose out to the left
///
/// Axial (internal/external rotation) is measured around the humeral long axis,
/// in the plane normal to it.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(Animator))]
public class RightShoulderBiomechanicsFromAnimator : MonoBehaviour
{
    [Header("Primary (continuous)")]
    [Tooltip("Abduction measured in the coronal plane, by rotating from ARM-DOWN around the trunk FORWARD axis, 0..360°. 0 = arm down; 90 = right T-pose; 180 = arm up; 190 = arm up & slightly to the RIGHT; 270 = left T-pose.")]
    public float Abduction0To360Deg;

    [Header("Six Biomechanics Angles (positive-only pairs)")]
    [Tooltip("Away from body in frontal plane (positive-only).")]
    public float AbductionDeg;                   // +, frontal, away
    [Tooltip("Across body in frontal plane (positive-only).")]
    public float AdductionDeg;                   // +, frontal, across
    [Tooltip("Forward in sagittal plane (positive-only).")]
    public float FlexionDeg;                     // +, sagittal, forward
    [Tooltip("Backward in sagittal plane (positive-only).")]
    public float ExtensionDeg;                   // +, sagittal, backward
    [Tooltip("Twist outward (positive-only).")]
    public float ExternalRotationDeg;            // +, axial, outward
    [Tooltip("Twist inward (positive-only).")]
    public float InternalRotationDeg;            // +, axial, inward

    [Header("Diagnostics")]
    [Tooltip("True if enough geometry exists to compute all angles (axial may still be unobservable in straight elbow).")]
    public bool IsGeometryValid;
    [Tooltip("False if axial rotation is unobservable (forearm colinear with humerus).")]
    public bool IsAxialObservable;

    Animator _anim;
    const float EPS = 1e-6f;

    void Awake(){ _anim = GetComponent<Animator>(); }
    /// <summary>
    /// Reset runs in the editor, so the ExecuteAlways Update has an Animator before play.
    /// </summary>
    void Reset(){ _anim = GetComponent<Animator>(); }

    void Update()
    {
        ComputeAllAnglesFromAnimator(
            _anim,
            out Abduction0To360Deg,
            out AbductionDeg, out AdductionDeg,
            out FlexionDeg,   out ExtensionDeg,
            out ExternalRotationDeg, out InternalRotationDeg,
            out IsGeometryValid, out IsAxialObservable
        );
    }

    // -------------------------------------------------------------
    // Core compute
    // -------------------------------------------------------------
    static void ComputeAllAnglesFromAnimator(
        Animator animator,
        out float abduction0To360Deg,
        out float abductionDeg,
        out float adductionDeg,
        out float flexionDeg,
        out float extensionDeg,
        out float externalRotationDeg,
        out float internalRotationDeg,
        out bool isGeometryValid,
        out bool isAxialObservable)
    {
        // --- Defaults ---
        abduction0To360Deg   = 0f;
        abductionDeg         = 0f;
        adductionDeg         = 0f;
        flexionDeg           = 0f;
        extensionDeg         = 0f;
        // Axial angles default to NaN rather than 0, so "not measurable" is distinguishable from
        // "no rotation".
        externalRotationDeg  = float.NaN;
        internalRotationDeg  = float.NaN;
        isGeometryValid      = false;
        isAxialObservable    = false;

        if (animator == null) return;

        // --- Thorax axes (Up/Right/Forward from torso) ---
        if (!TryBuildThoraxAxes(animator,
                out Vector3 upT, out Vector3 rightT, out Vector3 fwdT))
            return;

        // --- RIGHT arm positions ---
        if (!TryGetRightArm(animator,
                out Vector3 rUpperArm, out Vector3 rElbow, out Vector3 rWrist))
            return;

        // Set before the segment-length checks. A zero-length upper arm or forearm returns with
        // this still true and every angle at its default.
        isGeometryValid = true;

        // Humeral line + forearm direction
        Vector3 h_u = (rElbow - rUpperArm);
        // EPS applies to the squared length, so segments shorter than 1e-3 units are rejected.
        if (h_u.sqrMagnitude < EPS) return;
        h_u.Normalize();

        Vector3 h_r = (rWrist - rElbow);
        if (h_r.sqrMagnitude < EPS) return;
        h_r.Normalize();

        // --- Project humerus onto thorax axes ---
        float x  = Vector3.Dot(h_u, upT);     // up
        float y  = Vector3.Dot(h_u, rightT);  // right
        float zf = Vector3.Dot(h_u, fwdT);    // + forward

        // --- 1) Sagittal plane: Flex/Ext, signed ---
        float yawFromDownSigned = Mathf.Atan2(zf, -x) * Mathf.Rad2Deg;
        // The sagittal angle is measured from arm-down toward the forward axis, using the up and
        // forward components only. Arm down (x=-1, zf=0) gives 0; arm along fwdT (x=0, zf=1) gives
        // 90 flexion; arm straight up gives 180. Only a negative zf gives extension.
        flexionDeg   = Mathf.Max(0f, yawFromDownSigned);
        extensionDeg = Mathf.Max(0f, -yawFromDownSigned);

        // --- 2) Frontal (coronal) plane: Abd/Add, signed ---
        float abdSigned = Mathf.Atan2(y, -x) * Mathf.Rad2Deg;
        // Same scheme in the up–right plane. A right T-pose (x=0, y=1) gives 90 abduction, and a
        // humerus with a negative right component gives adduction.
        abductionDeg = Mathf.Max(0f, abdSigned);
        adductionDeg = Mathf.Max(0f, -abdSigned);

        // --- 3) Continuous 0..360 abduction, measured from DOWN around FWD ---
        Vector3 downRef = -upT;                                   // 0 when humerus is here
        // Removes the forward component so only the right–up part of the humerus is measured.
        Vector3 h_u_h = h_u - zf * fwdT;                          // project onto right–up
        float abd0to360 = float.NaN;
        // When the humerus lies almost along fwdT, its projection has no usable direction and the
        // 0..360 value stays NaN.
        if (h_u_h.sqrMagnitude > EPS)
        {
            h_u_h.Normalize();
            // The axis is fwdT, so swinging from down toward rightT is positive. A right T-pose
            // gives +90, arm up gives ±180, and a left T-pose gives -90.
            float delta = Vector3.SignedAngle(downRef, h_u_h, fwdT);
            // Wraps negative angles into 0..360, so -90 (left T-pose) becomes 270.
            if (delta < 0f) delta += 360f;
            abd0to360 = delta;
        }
        AbductionClampArmDownSingularity(ref abdSigned, ref abd0to360, x, y);
        abduction0To360Deg = abd0to360;

        // --- 4) Axial (true humeral long axis, axial only) ---
        Vector3 humBP = Vector3.Cross(upT, h_u);   // glenohumeral plane normal
        // This is zero when the elbow is straight. Either degenerate normal makes the axial angles
        // NaN.
        Vector3 humEP = Vector3.Cross(h_u, h_r);   // elbow-humerus plane normal
        if (humBP.sqrMagnitude > EPS && humEP.sqrMagnitude > EPS)
        {
            humBP.Normalize();
            humEP.Normalize();
            // Measured around the humerus itself, so only twist about the long axis contributes.
            float m = Vector3.SignedAngle(humBP, humEP, h_u);
            externalRotationDeg = Mathf.Max(0f, m);
            internalRotationDeg = Mathf.Max(0f, -m);
            isAxialObservable = true;
        }
        else
        {
            externalRotationDeg = internalRotationDeg = float.NaN;
            isAxialObservable = false;
        }
    }

    // -------------------------------------------------------------
    // Thorax / Arm geometry
    // -------------------------------------------------------------
    static bool TryBuildThoraxAxes(
        Animator a,
        out Vector3 upT, out Vector3 rightT, out Vector3 fwdT)
    {
        upT = rightT = fwdT = default;

        // Core anchors
        if (!TryGetThorax(a,
                out var hips, out var neckLike,
                out var lSh, out var rSh))
            return false;

        Vector3 upBT    = (neckLike - hips);
        Vector3 rightBT = (rSh - lSh);
        if (upBT.sqrMagnitude < EPS || rightBT.sqrMagnitude < EPS) return false;

        upBT.Normalize();
        rightBT.Normalize();

        // Forward = cross(Right, Up) in the engine's left-handed axes
        Vector3 fwd = Vector3.Cross(rightBT, upBT);
        if (fwd.sqrMagnitude < EPS) return false;
        fwd.Normalize();
        // Right is rebuilt from fwd and up, so the three axes are orthonormal while up stays
        // exactly hips-to-neck.
        rightBT = Vector3.Cross(upBT, fwd).normalized;

        upT    = upBT;
        rightT = rightBT;
        fwdT   = fwd;
        return true;
    }

    static bool TryGetThorax(
        Animator a,
        out Vector3 hips, out Vector3 neckLike, out Vector3 lSh, out Vector3 rSh)
    {
        hips = neckLike = lSh = rSh = default;
        if (!TryBone(a, HumanBodyBones.Hips,      out hips     )) return false;
        // Falls back through Neck, UpperChest and Chest because an avatar may leave some of these
        // bones unmapped.
        if (!TryBone(a, HumanBodyBones.Neck,      out neckLike ))
            if (!TryBone(a, HumanBodyBones.UpperChest, out neckLike ))
                if (!TryBone(a, HumanBodyBones.Chest,     out neckLike )) return false;
        if (!TryBone(a, HumanBodyBones.LeftUpperArm,  out lSh      )) return false;
        if (!TryBone(a, HumanBodyBones.RightUpperArm, out rSh      )) return false;
        return true;
    }

    static bool TryGetRightArm(
        Animator a,
        out Vector3 rUpperArm, out Vector3 rElbow, out Vector3 rWrist)
    {
        rUpperArm = rElbow = rWrist = default;
        if (!TryBone(a, HumanBodyBones.RightUpperArm, out rUpperArm)) return false;
        if (!TryBone(a, HumanBodyBones.RightLowerArm, out rElbow    )) return false;
        if (!TryBone(a, HumanBodyBones.RightHand,     out rWrist    )) return false;
        return true;
    }

    static bool TryBone(Animator a, HumanBodyBones b, out Vector3 pos)
    {
        // The Unity bool conversion also treats a destroyed Animator as missing. GetBoneTransform
        // yields null for unmapped bones.
        var t = a ? a.GetBoneTransform(b) : null;
        if (!t) { pos = default; return false; }
        pos = t.position;
        return true;
    }

    // Pins abduction to 0° when the humerus points straight down along the trunk
    // (up component ~ -1, right component ~ 0).
    static void AbductionClampArmDownSingularity(
        ref float abdSigned, ref float abd0to360, float h_u_up, float h_u_right)
    {
        const float armDownThreshold = 0.999f;     // up component ~ -1
        const float lateralThreshold = 0.02f;      // right component ~ 0
        if (h_u_up < -armDownThreshold && Mathf.Abs(h_u_right) < lateralThreshold)
        {
            abdSigned = 0f;
            if (float.IsNaN(abd0to360)) abd0to360 = 0f;
        }
    }
}
