using UnityEngine;

namespace OBDALIO.Biomech
{
    public static class KinematicsMath
    {
        /// <summary>
        /// eps is compared with the squared length, so 1e-6 rejects vectors shorter than 0.001.
        /// </summary>
        public static bool SafeNormalize(ref Vector3 v, float eps)
        {
            var m2 = v.sqrMagnitude;
            if (m2 < eps) return false;
            v *= 1.0f / Mathf.Sqrt(m2);
            return true;
        }

        /// <summary>
        /// Gram-Schmidt: a becomes Y, b becomes X after removing its part along a, and c is always
        /// recomputed as b cross a, which in the engine's left-handed axes points forward when Y is up
        /// and X is right.
        /// </summary>
        public static bool Orthonormalize(Vector3 origin, ref Vector3 a, ref Vector3 b, ref Vector3 c, float eps, out OBDALIO.Biomech.Frame frame)
        {
            frame = new OBDALIO.Biomech.Frame();
            if (!SafeNormalize(ref a, eps)) return false;
            b = b - Vector3.Dot(b, a) * a;
            if (!SafeNormalize(ref b, eps)) return false;
            c = Vector3.Cross(b, a);
            if (!SafeNormalize(ref c, eps)) return false;

            frame = new OBDALIO.Biomech.Frame { Origin = origin, X = b, Y = a, Z = c };
            return true;
        }

        public static float Wrap0To360(float deg)
        {
            // C# % keeps the sign of the input, so -30 gives -30 and then 330.
            deg %= 360f;
            if (deg < 0f) deg += 360f;
            return deg;
        }

        public static float DeadBand(float deg, float band)
        {
            if (Mathf.Abs(deg) <= band) return 0f;
            // Values within the band of 180 snap to 180 with the same sign, so 179 gives 180 and
            // -179 gives -180.
            if (Mathf.Abs(180f - Mathf.Abs(deg)) <= band) return Mathf.Sign(deg) * 180f;
            return deg;
        }
    }
}
