// Stand-in for the Unity engine (UnityEngine): Animator mapping humanoid bones onto the placeholder hierarchy, plays nothing; only the members the project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        LeftShoulder = 11,
        RightShoulder = 12,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18,
        LeftToes = 19,
        RightToes = 20,
        LeftIndexDistal = 29,
        RightIndexDistal = 44,
        UpperChest = 54,
    }

    // A bone maps to the transform set for it with MediaHost.MapBone, else to the first transform
    // (breadth first, the animator's own included) whose name equals the bone's name, e.g. "Hips", "LeftUpperArm".
    public partial class Animator : Behaviour
    {
        internal readonly Dictionary<HumanBodyBones, Transform> BoneMap = new Dictionary<HumanBodyBones, Transform>();

        // Humanoid when the hips map to a transform.
        public bool isHuman => GetBoneTransform(HumanBodyBones.Hips) != null;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (BoneMap.TryGetValue(humanBoneId, out var mapped) && mapped != null)
            {
                return mapped;
            }
            var name = humanBoneId.ToString();
            var queue = new Queue<Transform>();
            queue.Enqueue(transform);
            while (queue.Count > 0)
            {
                var t = queue.Dequeue();
                if (t.name == name)
                {
                    return t;
                }
                for (int i = 0; i < t.childCount; i++)
                {
                    queue.Enqueue(t.GetChild(i));
                }
            }
            return null;
        }
    }
}
