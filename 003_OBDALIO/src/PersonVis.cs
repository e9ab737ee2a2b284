/*
 * Draws a floor-level overlay for one animated humanoid, built from the bone positions its
 * Animator reports each frame. A ground marker sits between the ankles, a marker sits under each
 * foot, and a line, circle and degree label mark the hips and the shoulders. Update runs the steps
 * in a fixed order because the hip and shoulder angles are measured against the ground marker's
 * right axis, which UpdateGround sets earlier in the same frame. ExecuteInEditMode makes the
 * overlay refresh in the editor as well as in play mode.
 */
using OBDALIO.Unity.SDK;
using UnityEngine;

[ExecuteInEditMode]
public class PersonVis : MonoBehaviour {
    public Animator Animator;
    public Transform Ground;
    public Transform LeftFoot;
    public Transform RightFoot;
    public GizmoMesh HipsLine;
    public GizmoCircle HipsCircle;
    public GizmoMesh ShouldersLine;
    public GizmoCircle ShouldersCircle;
    public ProjectedLabel HipsLabel;
    public ProjectedLabel ShouldersLabel;

    public float HipsLineScale = 1.2f;
    public float ShouldersLineScale = 1.2f;

    /// <summary>
    /// Places the ground marker at floor height midway between the ankles, oriented so its right
    /// axis runs from the left ankle to the right ankle.
    /// </summary>
    public void UpdateGround() {
        var leftAnkle = Animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        var rightAnkle = Animator.GetBoneTransform(HumanBodyBones.RightFoot);

        var forward = (rightAnkle.position - leftAnkle.position).normalized;
        var position = 0.5f * (leftAnkle.position + rightAnkle.position);

        // The floor is taken to be world height 0, so the marker lies flat there whatever the
        // ankle heights are.
        position.y = 0f;

        Ground.transform.position = position;
        Ground.transform.rotation = Utils.CreateRotation(forward, Vector3.up);
    }

    void UpdateFoot(Transform t, Transform foot, Transform toe) {
        var forward = (toe.position - foot.position).normalized;
        // Crossing up with the ankle-to-toe direction gives a horizontal vector pointing to the
        // foot's right: for forward (0,0,1) the result is (1,0,0).
        var right = Vector3.Cross(Vector3.up, forward);

        var pos = foot.position;
        // Like the ground marker, each foot marker is dropped to world height 0.
        pos.y = 0f;

        t.position = pos;
        t.rotation = Utils.CreateRotation(right, Vector3.up);
    }

    public void UpdateFeet() {
        var leftAnkle = Animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        var leftToe = Animator.GetBoneTransform(HumanBodyBones.LeftToes);
        var rightAnkle = Animator.GetBoneTransform(HumanBodyBones.RightFoot);
        var rightToe = Animator.GetBoneTransform(HumanBodyBones.RightToes);

        UpdateFoot(LeftFoot, leftAnkle, leftToe);
        UpdateFoot(RightFoot, rightAnkle, rightToe);
    }

    /// <summary>
    /// The hip line is centred on the hip midpoint and spans the hip width times HipsLineScale.
    /// </summary>
    public void UpdateHips() {
        var rightHip = Animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        var leftHip = Animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        var rightShoulder = Animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
        var leftShoulder = Animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);

        var shoulderCenter = 0.5f * (rightShoulder.position + leftShoulder.position);
        var hipCenter = 0.5f * (rightHip.position + leftHip.position);
        var leftToRight = rightHip.position - leftHip.position;

        // Worked example: hips at (-0.1,1,0) and (0.1,1,0) with scale 1.2 give leftToRight
        // (0.2,0,0) and end points (0.12,1,0) and (-0.12,1,0). Lines[0] is the end on the
        // right-hip side.
        HipsLine.Lines = new Vector3[] {
            hipCenter + (leftToRight / 2f) * HipsLineScale,
            hipCenter - (leftToRight / 2f) * HipsLineScale,
        };
        HipsLine.Refresh();


        var forward = (shoulderCenter - hipCenter).normalized;
        var right = leftToRight.normalized;

        HipsCircle.transform.position = hipCenter;
        HipsCircle.transform.rotation = Utils.CreateRotation(right, forward);
        // SignedAngle returns the full 3D angle between the two vectors and uses the up axis only
        // to choose the sign, so hip tilt adds to the value. The range is -180 to 180.
        HipsCircle.Angle = Vector3.SignedAngle(Ground.right, leftToRight.normalized, Vector3.up);

        // The label shows only the magnitude, rounded by N0: -12.6 appears as "13°".
        HipsLabel.Text = string.Format("{0:N0}°", Mathf.Abs(HipsCircle.Angle));
        HipsLabel.transform.position = HipsLine.Lines[0];
    }

    public void UpdateShoulders() {
        // A missing or destroyed Unity object tests false here, so the method does nothing until
        // all three references are set.
        if (!Animator || !ShouldersCircle || !ShouldersLine) {
            return;
        }

        var rightShoulder = Animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
        var leftShoulder = Animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
        var neck = Animator.GetBoneTransform(HumanBodyBones.Neck);

        var shoulderCenter = 0.5f * (rightShoulder.position + leftShoulder.position);
        var leftToRight = rightShoulder.position - leftShoulder.position;

        ShouldersLine.Lines = new Vector3[] {
            shoulderCenter + (leftToRight / 2f) * ShouldersLineScale,
            shoulderCenter - (leftToRight / 2f) * ShouldersLineScale,
        };
        ShouldersLine.Refresh();

        // The circle's second axis runs up the torso, from the midpoint between the shoulders to
        // the neck.
        var forward = (neck.position - shoulderCenter).normalized;
        var right = leftToRight.normalized;

        ShouldersCircle.transform.position = shoulderCenter;
        ShouldersCircle.transform.rotation = Utils.CreateRotation(right, forward);
        ShouldersCircle.Angle = Vector3.SignedAngle(Ground.right, leftToRight.normalized, Vector3.up);

        ShouldersLabel.Text = string.Format("{0:N0}°", Mathf.Abs(ShouldersCircle.Angle));
        ShouldersLabel.transform.position = ShouldersLine.Lines[0];
    }

    void Update() {
        if (!Animator) {
            return;
        }

        UpdateGround();
        UpdateFeet();
        UpdateHips();
        UpdateShoulders();
    }
}
