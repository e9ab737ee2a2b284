using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    public static class Utils
    {
        /// <summary>
        /// The rotation whose local z axis points along forward and whose y axis is as close to up
        /// as the forward axis allows.
        /// </summary>
        public static Quaternion CreateRotation(Vector3 forward, Vector3 up)
        {
            return Quaternion.LookRotation(forward, up);
        }

        /// <summary>
        /// The rotation whose local axes point along x, y and z. z is kept exactly and y is made
        /// perpendicular to it; x follows from the two, so it is expected to be y cross z.
        /// </summary>
        public static Quaternion CreateRotation(Vector3 x, Vector3 y, Vector3 z)
        {
            return Quaternion.LookRotation(z, y);
        }
    }
}
