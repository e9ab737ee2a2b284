using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    public static class Utils
    {
        /// <summary>
        /// The rotation whose local x and y axes point along x and y. y is kept exactly and x is made
        /// perpendicular to it; z follows from the two (x cross y).
        /// </summary>
        public static Quaternion CreateRotation(Vector3 x, Vector3 y)
        {
            return Quaternion.LookRotation(Vector3.Cross(x, y), y);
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
