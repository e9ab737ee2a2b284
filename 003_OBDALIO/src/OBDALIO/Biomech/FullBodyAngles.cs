/*
 * Serializable container that pairs a right and a left angle record for each of six joints, filled
 * each frame by the visualizer.
 */
using System;

namespace OBDALIO.Biomech
{
    [Serializable]
    public sealed class FullBodyAngles
    {
        public ShoulderAngles RightShoulder, LeftShoulder;
        public ElbowAngles    RightElbow,    LeftElbow;
        public WristAngles    RightWrist,    LeftWrist;
        public HipAngles      RightHip,      LeftHip;
        public KneeAngles     RightKnee,     LeftKnee;
        public AnkleFootAngles RightAnkle,   LeftAnkle;
    }
}
