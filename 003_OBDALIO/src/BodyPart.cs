/// <summary>
/// Joint ids of the IK skeleton buffer, as BoneMapping numbers them: the body ids follow
/// OBDALIO.Filters.Joints, and the spine runs from 69 upwards in consecutive ids, so
/// Spine0 + i is the i-th spine joint.
/// </summary>
public static class BodyPart
{
    public const int Neck = 1;
    public const int RightShoulder = 2;
    public const int RightElbow = 3;
    public const int RightWrist = 4;
    public const int LeftShoulder = 5;
    public const int LeftElbow = 6;
    public const int LeftWrist = 7;
    public const int MidHip = 8;
    public const int RightHip = 9;
    public const int RightKnee = 10;
    public const int RightAnkle = 11;
    public const int LeftHip = 12;
    public const int LeftKnee = 13;
    public const int LeftAnkle = 14;

    public const int Spine0 = 69;
    public const int Spine1 = 70;
    public const int Spine2 = 71;
    public const int Spine3 = 72;
    public const int Spine4 = 73;
    public const int Spine5 = 74;
    public const int Spine6 = 75;
}
