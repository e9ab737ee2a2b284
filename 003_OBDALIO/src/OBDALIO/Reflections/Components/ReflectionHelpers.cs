/*
 * Extends Unity's Vector3 to build a Vector4 from its x, y and z plus a w given by the caller.
 */
using UnityEngine;

namespace OBDALIO.Reflections.Components
{
    public static class ReflectionHelpers
    {
        public static Vector4 ToVector4(this Vector3 vector, float w)
        {
            return new Vector4(vector.x, vector.y, vector.z, w);
        }
    }
}
