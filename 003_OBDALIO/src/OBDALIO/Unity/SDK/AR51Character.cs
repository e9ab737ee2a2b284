using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// The root of a character model: a humanoid whose bones are posed onto a tracked person's
    /// keypoints. The model's pose when it is first posed is taken as its rest pose (T-pose,
    /// facing +z): each bone keeps the twist it has there and is turned only as far as it takes to
    /// point at its next keypoint.
    /// </summary>
    public class AR51Character : MonoBehaviour
    {
        // Keypoints in the order of OBDALIO.Filters.Joints, then 21 per hand (see Joints).
        private const int Nose = 0, Neck = 1, RShoulder = 2, RElbow = 3, RWrist = 4, LShoulder = 5, LElbow = 6, LWrist = 7,
            MidHip = 8, RHip = 9, RKnee = 10, RAnkle = 11, LHip = 12, LKnee = 13, LAnkle = 14, REar = 17, LEar = 18,
            LBigToe = 19, LSmallToe = 20, RBigToe = 22, RSmallToe = 23, LeftHand = 25, RightHand = 46, HandCount = 21;
        // Within a hand: the index finger's third point and tip, the middle finger's base.
        private const int Index3 = 7, IndexTip = 8, Middle1 = 9;

        private static readonly (HumanBodyBones, HumanBodyBones)[] LimbPairs =
        {
            (HumanBodyBones.LeftShoulder, HumanBodyBones.RightShoulder),
            (HumanBodyBones.LeftUpperArm, HumanBodyBones.RightUpperArm),
            (HumanBodyBones.LeftLowerArm, HumanBodyBones.RightLowerArm),
            (HumanBodyBones.LeftHand, HumanBodyBones.RightHand),
            (HumanBodyBones.LeftUpperLeg, HumanBodyBones.RightUpperLeg),
            (HumanBodyBones.LeftLowerLeg, HumanBodyBones.RightLowerLeg),
            (HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot),
        };

        private static readonly HumanBodyBones[] SpineBones = { HumanBodyBones.Spine, HumanBodyBones.Chest, HumanBodyBones.UpperChest };

        public Animator Animator;

        private readonly Dictionary<HumanBodyBones, RestBone> _rest = new Dictionary<HumanBodyBones, RestBone>();
        private bool _isRestCaptured;

        private struct RestBone
        {
            public Transform Transform;
            public Vector3 Position;
            public Quaternion LocalRotation;
            public Quaternion RootRotation;
            // Where the bone points at rest, in its own space: toward the bone that follows it.
            public Vector3 AimDirection;
        }

        public Person Person { get; internal set; }

        /// <summary>
        /// Which of the feet's six points touch the ground.
        /// </summary>
        public StickyFootContact FootContactSticky { get; } = new StickyFootContact();

        /// <summary>
        /// The left and right bones of each limb, from the body outwards.
        /// </summary>
        public static (HumanBodyBones, HumanBodyBones)[] GetOrderedLimbPairs()
        {
            return ((HumanBodyBones, HumanBodyBones)[])LimbPairs.Clone();
        }

        private void Awake()
        {
            if (!Animator)
            {
                Animator = GetComponentInChildren<Animator>();
            }
        }

        /// <summary>
        /// Poses the bones onto the person's keypoints: each bone whose keypoints were seen is
        /// placed on its keypoint and pointed at the next one; the others follow their parents.
        /// </summary>
        public void Solve(Person person)
        {
            if (!Animator)
            {
                return;
            }
            CaptureRestPose();

            var p = person.RawPositions;
            bool Seen(params int[] keypoints) => Array.TrueForAll(keypoints, person.IsSeen);

            if (Seen(MidHip, LHip, RHip, Neck))
            {
                Place(HumanBodyBones.Hips, p[MidHip], null, Frame(p[RHip] - p[LHip], p[Neck] - p[MidHip]));
            }

            if (Seen(MidHip, Neck))
            {
                // The spine bones keep their rest places along the line from the hips to the neck.
                var hips = Rest(HumanBodyBones.Hips);
                var neck = Rest(HumanBodyBones.Neck);
                var spine = new List<(HumanBodyBones bone, Vector3 position)>();
                foreach (var bone in SpineBones)
                {
                    if (_rest.ContainsKey(bone))
                    {
                        spine.Add((bone, Vector3.Lerp(p[MidHip], p[Neck], Fraction(hips.Position, neck.Position, Rest(bone).Position))));
                    }
                }
                for (int i = 0; i < spine.Count; i++)
                {
                    var next = i + 1 < spine.Count ? spine[i + 1].position : p[Neck];
                    Quaternion? frame = spine[i].bone == HumanBodyBones.UpperChest && Seen(LShoulder, RShoulder)
                        ? Frame(p[RShoulder] - p[LShoulder], p[Neck] - p[MidHip]) : null;
                    Place(spine[i].bone, spine[i].position, next, frame);
                }
            }

            if (Seen(Neck))
            {
                Vector3? head = Seen(LEar, REar) ? 0.5f * (p[LEar] + p[REar]) : Seen(Nose) ? p[Nose] : null;
                Place(HumanBodyBones.Neck, p[Neck], head);
            }

            SolveArm(person, HumanBodyBones.LeftShoulder, HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
                HumanBodyBones.LeftIndexDistal, LShoulder, LElbow, LWrist, LeftHand);
            SolveArm(person, HumanBodyBones.RightShoulder, HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand,
                HumanBodyBones.RightIndexDistal, RShoulder, RElbow, RWrist, RightHand);
            SolveLeg(person, HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot, HumanBodyBones.LeftToes,
                LHip, LKnee, LAnkle, LBigToe, LSmallToe);
            SolveLeg(person, HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot, HumanBodyBones.RightToes,
                RHip, RKnee, RAnkle, RBigToe, RSmallToe);
        }

        private void SolveArm(Person person, HumanBodyBones clavicle, HumanBodyBones upperArm, HumanBodyBones lowerArm, HumanBodyBones hand,
            HumanBodyBones indexDistal, int shoulder, int elbow, int wrist, int handKeypoints)
        {
            var p = person.RawPositions;
            if (person.IsSeen(Neck) && person.IsSeen(shoulder) && _rest.ContainsKey(clavicle) && _rest.ContainsKey(upperArm))
            {
                var f = Fraction(Rest(HumanBodyBones.Neck).Position, Rest(upperArm).Position, Rest(clavicle).Position);
                Place(clavicle, Vector3.Lerp(p[Neck], p[shoulder], f), p[shoulder]);
            }
            if (person.IsSeen(shoulder) && person.IsSeen(elbow))
            {
                Place(upperArm, p[shoulder], p[elbow]);
            }
            if (person.IsSeen(elbow) && person.IsSeen(wrist))
            {
                Place(lowerArm, p[elbow], p[wrist]);
            }
            if (person.IsSeen(wrist))
            {
                // Without the hand's keypoints the hand goes on along the forearm.
                var middle = handKeypoints + Middle1;
                Vector3? aim = person.IsSeen(middle) ? p[middle] : person.IsSeen(elbow) ? 2 * p[wrist] - p[elbow] : null;
                Place(hand, p[wrist], aim);
            }
            if (person.IsSeen(handKeypoints + Index3) && person.IsSeen(handKeypoints + IndexTip))
            {
                Place(indexDistal, p[handKeypoints + Index3], p[handKeypoints + IndexTip]);
            }
        }

        private void SolveLeg(Person person, HumanBodyBones upperLeg, HumanBodyBones lowerLeg, HumanBodyBones foot, HumanBodyBones toes,
            int hip, int knee, int ankle, int bigToe, int smallToe)
        {
            var p = person.RawPositions;
            if (person.IsSeen(hip) && person.IsSeen(knee))
            {
                Place(upperLeg, p[hip], p[knee]);
            }
            if (person.IsSeen(knee) && person.IsSeen(ankle))
            {
                Place(lowerLeg, p[knee], p[ankle]);
            }
            var isToesSeen = person.IsSeen(bigToe) && person.IsSeen(smallToe);
            var toesCenter = isToesSeen ? 0.5f * (p[bigToe] + p[smallToe]) : Vector3.zero;
            if (person.IsSeen(ankle))
            {
                Place(foot, p[ankle], isToesSeen ? toesCenter : null);
            }
            if (isToesSeen)
            {
                Place(toes, toesCenter, null);
            }
        }

        /// <summary>
        /// Puts the bone at position and turns it as its rest pose under its parent's present
        /// rotation, or as the frame when one is given; then swings it to point at aim.
        /// </summary>
        private void Place(HumanBodyBones bone, Vector3 position, Vector3? aim, Quaternion? frame = null)
        {
            if (!_rest.TryGetValue(bone, out var rest) || !rest.Transform)
            {
                return;
            }
            var t = rest.Transform;
            t.position = position;
            var rotation = frame.HasValue ? frame.Value * rest.RootRotation
                : t.parent ? t.parent.rotation * rest.LocalRotation : rest.LocalRotation;
            if (aim.HasValue && rest.AimDirection != Vector3.zero)
            {
                var direction = aim.Value - position;
                if (direction.sqrMagnitude > 1e-10f)
                {
                    rotation = Quaternion.FromToRotation(rotation * rest.AimDirection, direction) * rotation;
                }
            }
            t.rotation = rotation;
        }

        // The rotation that turns the body's rest axes (x right, y up, z forward) onto the given
        // right and up directions; up is made square to right.
        private static Quaternion Frame(Vector3 right, Vector3 up)
        {
            var forward = Vector3.Cross(right, up);
            return forward.sqrMagnitude > 1e-12f ? Quaternion.LookRotation(forward, up) : Quaternion.identity;
        }

        // How far along from a to b the point lies, from 0 to 1.
        private static float Fraction(Vector3 a, Vector3 b, Vector3 point)
        {
            var ab = b - a;
            return ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
        }

        private RestBone Rest(HumanBodyBones bone)
        {
            return _rest.TryGetValue(bone, out var rest) ? rest : default;
        }

        private void CaptureRestPose()
        {
            if (_isRestCaptured)
            {
                return;
            }
            _isRestCaptured = true;

            // The bone each one points at, where it has one.
            var aimBones = new Dictionary<HumanBodyBones, HumanBodyBones[]>
            {
                [HumanBodyBones.Spine] = new[] { HumanBodyBones.Chest, HumanBodyBones.UpperChest, HumanBodyBones.Neck },
                [HumanBodyBones.Chest] = new[] { HumanBodyBones.UpperChest, HumanBodyBones.Neck },
                [HumanBodyBones.UpperChest] = new[] { HumanBodyBones.Neck },
                [HumanBodyBones.LeftShoulder] = new[] { HumanBodyBones.LeftUpperArm },
                [HumanBodyBones.LeftUpperArm] = new[] { HumanBodyBones.LeftLowerArm },
                [HumanBodyBones.LeftLowerArm] = new[] { HumanBodyBones.LeftHand },
                [HumanBodyBones.RightShoulder] = new[] { HumanBodyBones.RightUpperArm },
                [HumanBodyBones.RightUpperArm] = new[] { HumanBodyBones.RightLowerArm },
                [HumanBodyBones.RightLowerArm] = new[] { HumanBodyBones.RightHand },
                [HumanBodyBones.LeftUpperLeg] = new[] { HumanBodyBones.LeftLowerLeg },
                [HumanBodyBones.LeftLowerLeg] = new[] { HumanBodyBones.LeftFoot },
                [HumanBodyBones.LeftFoot] = new[] { HumanBodyBones.LeftToes },
                [HumanBodyBones.RightUpperLeg] = new[] { HumanBodyBones.RightLowerLeg },
                [HumanBodyBones.RightLowerLeg] = new[] { HumanBodyBones.RightFoot },
                [HumanBodyBones.RightFoot] = new[] { HumanBodyBones.RightToes },
            };

            var rootInverse = Quaternion.Inverse(transform.rotation);
            foreach (HumanBodyBones bone in Enum.GetValues(typeof(HumanBodyBones)))
            {
                var t = Animator.GetBoneTransform(bone);
                if (!t)
                {
                    continue;
                }

                // Bones with no bone to point at go on the way their parent points at them (the
                // neck up to the head, the hand along the forearm); a finger's last bone points at
                // its tip.
                var aim = Vector3.zero;
                var target = aimBones.TryGetValue(bone, out var candidates)
                    ? candidates.Select(b => (HumanBodyBones?)b).FirstOrDefault(b => Animator.GetBoneTransform(b.Value)) : null;
                if (target.HasValue)
                {
                    aim = Animator.GetBoneTransform(target.Value).position - t.position;
                }
                else if ((bone == HumanBodyBones.LeftIndexDistal || bone == HumanBodyBones.RightIndexDistal) && t.childCount == 1)
                {
                    aim = t.GetChild(0).position - t.position;
                }
                else if (t.parent && bone != HumanBodyBones.Hips)
                {
                    aim = t.position - t.parent.position;
                }

                _rest[bone] = new RestBone
                {
                    Transform = t,
                    Position = t.position,
                    LocalRotation = t.localRotation,
                    RootRotation = rootInverse * t.rotation,
                    AimDirection = aim == Vector3.zero ? Vector3.zero : Quaternion.Inverse(t.rotation) * aim.normalized,
                };
            }
        }
    }

    /// <summary>
    /// Ground contact of the six foot points (left heel, big toe, small toe, then the same on the
    /// right). A point touches down when it is low and slow, and stays down until it rises above
    /// the release height: the gap between the two heights keeps the contact from flickering.
    /// </summary>
    public class StickyFootContact
    {
        // Left heel, big toe, small toe; right heel, big toe, small toe.
        private static readonly int[] Keypoints = { 21, 19, 20, 24, 22, 23 };

        private readonly Vector3[] _previous = new Vector3[6];
        private double _previousTime = double.NaN;

        public bool[] IsContact { get; } = new bool[6];

        public void Update(Person person, FootContactSettings settings)
        {
            var time = person.LastSkeleton?.CaptureTimestamp ?? 0;
            var dt = time - _previousTime;
            for (int i = 0; i < Keypoints.Length; i++)
            {
                if (!person.IsSeen(Keypoints[i]))
                {
                    IsContact[i] = false;
                    continue;
                }
                var position = person.RawPositions[Keypoints[i]];
                if (IsContact[i])
                {
                    IsContact[i] = position.y <= settings.ReleaseHeight;
                }
                else
                {
                    // The speed is known from the second skeleton on; till then only the height counts.
                    var isSlow = !(dt > 0) || (position - _previous[i]).magnitude / dt <= settings.MaxContactSpeed;
                    IsContact[i] = position.y <= settings.ContactHeight && isSlow;
                }
                _previous[i] = position;
            }
            _previousTime = time;
        }
    }

    [Serializable]
    public class FootContactSettings
    {
        /// <summary>
        /// Metres above the floor (y = 0) under which a foot point can touch down.
        /// </summary>
        public float ContactHeight = 0.06f;

        /// <summary>
        /// Metres above the floor over which a foot point leaves the ground.
        /// </summary>
        public float ReleaseHeight = 0.09f;

        /// <summary>
        /// Metres per second over which a foot point does not touch down.
        /// </summary>
        public float MaxContactSpeed = 0.5f;
    }
}
