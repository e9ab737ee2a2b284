using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// The 67 keypoints of a tracked skeleton: the 25 body joints of OBDALIO.Filters.Joints (ids
    /// 0-24), then 21 left-hand points (25-45) and 21 right-hand points (46-66). Each hand runs
    /// wrist, then thumb, index, middle, ring and pinky with four points each from the palm out.
    /// </summary>
    public static class Joints
    {
        private const int Count = 67;

        public struct JointLine
        {
            public int From;
            public int To;
            public Color Color;

            public JointLine(int from, int to, Color color)
            {
                From = from;
                To = to;
                Color = color;
            }
        }

        private const int LeftHand = 25;
        private const int RightHand = 46;
        private static readonly string[] Fingers = { "Thumb", "Index", "Middle", "Ring", "Pinky" };

        private static readonly string[] _names = CreateNames();
        private static readonly Dictionary<string, int> _idByName = Enumerable.Range(0, Count)
            .ToDictionary(i => _names[i], StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Right side red, left side blue, the middle of the body green.
        /// </summary>
        public static IEnumerable<JointLine> JointLines { get; } = CreateJointLines();

        /// <summary>
        /// The id of a joint label, by name (any case, e.g. "LWrist", "RIndex2") or by number
        /// ("7"). An unknown label throws, like Enum.Parse.
        /// </summary>
        public static int Parse(string jointLabel)
        {
            var label = jointLabel?.Trim() ?? "";
            if (_idByName.TryGetValue(label, out var id))
            {
                return id;
            }
            if (int.TryParse(label, out id) && id >= 0 && id < Count)
            {
                return id;
            }
            throw new ArgumentException($"Unknown joint label: {jointLabel}", nameof(jointLabel));
        }

        /// <summary>
        /// The name of a joint id; an id outside 0-66 gives the number itself.
        /// </summary>
        public static string GetJointName(int jointId)
        {
            return jointId >= 0 && jointId < Count ? _names[jointId] : jointId.ToString();
        }

        private static string[] CreateNames()
        {
            var names = new string[Count];
            foreach (OBDALIO.Filters.Joints joint in Enum.GetValues(typeof(OBDALIO.Filters.Joints)))
            {
                names[(int)joint] = joint.ToString();
            }

            foreach (var (offset, side) in new[] { (LeftHand, "L"), (RightHand, "R") })
            {
                names[offset] = side + "HandWrist";
                for (int f = 0; f < Fingers.Length; f++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        names[offset + 1 + 4 * f + k] = side + Fingers[f] + (k + 1);
                    }
                }
            }
            return names;
        }

        private static JointLine[] CreateJointLines()
        {
            var right = Color.red;
            var left = Color.blue;
            var middle = Color.green;

            var lines = new List<JointLine>
            {
                new JointLine(1, 8, middle),    // Neck - MidHip
                new JointLine(1, 0, middle),    // Neck - Nose
                new JointLine(0, 15, right),    // Nose - REye
                new JointLine(15, 17, right),   // REye - REar
                new JointLine(0, 16, left),     // Nose - LEye
                new JointLine(16, 18, left),    // LEye - LEar
                new JointLine(1, 2, right),     // Neck - RShoulder
                new JointLine(2, 3, right),     // RShoulder - RElbow
                new JointLine(3, 4, right),     // RElbow - RWrist
                new JointLine(1, 5, left),      // Neck - LShoulder
                new JointLine(5, 6, left),      // LShoulder - LElbow
                new JointLine(6, 7, left),      // LElbow - LWrist
                new JointLine(8, 9, right),     // MidHip - RHip
                new JointLine(9, 10, right),    // RHip - RKnee
                new JointLine(10, 11, right),   // RKnee - RAnkle
                new JointLine(11, 22, right),   // RAnkle - RBigToe
                new JointLine(22, 23, right),   // RBigToe - RSmallToe
                new JointLine(11, 24, right),   // RAnkle - RHeel
                new JointLine(8, 12, left),     // MidHip - LHip
                new JointLine(12, 13, left),    // LHip - LKnee
                new JointLine(13, 14, left),    // LKnee - LAnkle
                new JointLine(14, 19, left),    // LAnkle - LBigToe
                new JointLine(19, 20, left),    // LBigToe - LSmallToe
                new JointLine(14, 21, left),    // LAnkle - LHeel
            };

            // Each finger is a chain from the hand's wrist point through its four points.
            foreach (var (offset, color) in new[] { (LeftHand, left), (RightHand, right) })
            {
                for (int f = 0; f < Fingers.Length; f++)
                {
                    var previous = offset;
                    for (int k = 0; k < 4; k++)
                    {
                        var next = offset + 1 + 4 * f + k;
                        lines.Add(new JointLine(previous, next, color));
                        previous = next;
                    }
                }
            }
            return lines.ToArray();
        }
    }
}
