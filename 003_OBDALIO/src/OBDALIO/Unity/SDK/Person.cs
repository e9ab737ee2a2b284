using System;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// A tracked person: the last skeleton received for its id, the raw keypoints of it, and the
    /// character model that shows it.
    /// </summary>
    public class Person
    {
        // Keypoints in the order of OBDALIO.Filters.Joints.
        private const int Nose = 0, Neck = 1, RShoulder = 2, RElbow = 3, RWrist = 4, LShoulder = 5, LElbow = 6, LWrist = 7, MidHip = 8;
        private static readonly int[] HeadKeypoints = { 0, 15, 16, 17, 18 };

        /// <summary>
        /// An arm is held out as in an A-pose when the upper arm is this many degrees from the
        /// body's down axis...
        /// </summary>
        public const float APoseMinArmAngle = 20f, APoseMaxArmAngle = 60f;

        /// <summary>
        /// ...and bent at the elbow by less than this.
        /// </summary>
        public const float APoseMaxElbowBend = 30f;

        public Person(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public AR51Character Character { get; internal set; }

        public GameObject Model => Character ? Character.gameObject : null;

        public bool IsModelGameObjectActive => Model && Model.activeSelf;

        public Skeleton LastSkeleton { get; private set; }

        /// <summary>
        /// The keypoints of the last skeleton, world positions in joint order.
        /// </summary>
        public Vector3[] RawPositions { get; private set; } = Array.Empty<Vector3>();

        /// <summary>
        /// One confidence (0-1) per raw position; 1 where the server sent none.
        /// </summary>
        public float[] Confidence { get; private set; } = Array.Empty<float>();

        /// <summary>
        /// The middle of the head keypoints (nose, eyes, ears) that were seen.
        /// </summary>
        public Vector3 HeadPosition { get; private set; }

        /// <summary>
        /// Both arms straight and held out from the body by 20 to 60 degrees.
        /// </summary>
        public bool IsAPose { get; private set; }

        // The prefab the character was made from, and the one chosen for this person by hand.
        internal AR51Character CharacterPrefab { get; set; }
        internal AR51Character OverridePrefab { get; set; }
        internal GameObject SkeletonGizmo { get; set; }
        internal Skeleton SolvedSkeleton { get; set; }

        /// <summary>
        /// The raw position of a keypoint; zero for a keypoint the skeleton does not have.
        /// </summary>
        public Vector3 GetRawPosition(int index)
        {
            return index >= 0 && index < RawPositions.Length ? RawPositions[index] : Vector3.zero;
        }

        /// <summary>
        /// True when the keypoint exists and was seen (confidence above 0).
        /// </summary>
        internal bool IsSeen(int index)
        {
            return index < RawPositions.Length && Confidence[index] > 0f;
        }

        internal void SetSkeleton(Skeleton skeleton)
        {
            LastSkeleton = skeleton;
            var reply = skeleton.skeletonReply;
            RawPositions = reply.Positions.ConvertToArray();
            var confidence = new float[RawPositions.Length];
            for (int i = 0; i < confidence.Length; i++)
            {
                confidence[i] = i < reply.Confidences.Count ? reply.Confidences[i] : 1f;
            }
            Confidence = confidence;

            var head = Vector3.zero;
            var count = 0;
            foreach (var i in HeadKeypoints)
            {
                if (IsSeen(i))
                {
                    head += RawPositions[i];
                    count++;
                }
            }
            HeadPosition = count > 0 ? head / count : GetRawPosition(Neck);

            IsAPose = IsArmInAPose(LShoulder, LElbow, LWrist) && IsArmInAPose(RShoulder, RElbow, RWrist);
        }

        private bool IsArmInAPose(int shoulder, int elbow, int wrist)
        {
            if (!IsSeen(shoulder) || !IsSeen(elbow) || !IsSeen(wrist) || !IsSeen(Neck) || !IsSeen(MidHip))
            {
                return false;
            }
            var down = RawPositions[MidHip] - RawPositions[Neck];
            var upperArm = RawPositions[elbow] - RawPositions[shoulder];
            var forearm = RawPositions[wrist] - RawPositions[elbow];
            var armAngle = Vector3.Angle(down, upperArm);
            return armAngle >= APoseMinArmAngle && armAngle <= APoseMaxArmAngle && Vector3.Angle(upperArm, forearm) < APoseMaxElbowBend;
        }
    }

    public class PersonEventArgs : EventArgs
    {
        public PersonEventArgs(Person person)
        {
            Person = person;
        }

        public Person Person { get; }
    }

    public class SkeletonEventArgs : EventArgs
    {
        public SkeletonEventArgs(Skeleton skeleton)
        {
            Skeleton = skeleton;
        }

        public Skeleton Skeleton { get; }
    }
}
