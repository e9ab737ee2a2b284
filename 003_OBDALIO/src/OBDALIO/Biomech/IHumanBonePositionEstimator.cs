/*
 * Source of world bone positions; false means the bone is unavailable.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    public interface IHumanBonePositionEstimator
    {
        bool TryGetPosition(HumanBodyBones bone, out Vector3 position);
    }
}
