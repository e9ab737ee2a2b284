using UnityEngine;

namespace OBDALIO.Biomech
{
    public interface IHumanBonePositionEstimator
    {
        /// <summary>
        /// Check the return value before reading position; the bone may have no estimate.
        /// </summary>
        bool TryGetPosition(HumanBodyBones bone, out Vector3 position);
    }
}
