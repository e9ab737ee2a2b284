/*
 * Reads world-space bone positions from an Animator's bone transforms, and reports failure when no
 * animator is set or the bone is not mapped on its avatar.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    public sealed class AnimatorBoneEstimator : IHumanBonePositionEstimator
    {
        private readonly Animator _anim;

        public AnimatorBoneEstimator(Animator animator)
        {
            _anim = animator;
        }

        public bool TryGetPosition(HumanBodyBones bone, out Vector3 position)
        {
            position = default;
            if (_anim == null) return false;

            var t = _anim.GetBoneTransform(bone);
            if (t == null) return false;

            position = t.position;
            return true;
        }
    }
}
