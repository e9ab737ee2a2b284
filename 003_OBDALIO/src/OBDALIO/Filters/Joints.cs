/*
 * Indexes 25 body keypoints, from Nose at 0 to RHeel at 24. The numbers are fixed, so casting an
 * int such as 8 gives MidHip, and the foot points at 19 to 24 list the left foot before the right.
 */
namespace OBDALIO.Filters
{
    public enum Joints
    {
        Nose = 0,
        Neck = 1,
        RShoulder = 2,
        RElbow = 3,
        RWrist = 4,
        LShoulder = 5,
        LElbow = 6,
        LWrist = 7,
        MidHip = 8,
        RHip = 9,
        RKnee = 10,
        RAnkle = 11,
        LHip = 12,
        LKnee = 13,
        LAnkle = 14,
        REye = 15,
        LEye = 16,
        REar = 17,
        LEar = 18,
        LBigToe = 19,
        LSmallToe = 20,
        LHeel = 21,
        RBigToe = 22,
        RSmallToe = 23,
        RHeel = 24,
    }
}
