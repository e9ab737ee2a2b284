// Stand-in for the Unity engine (UnityEngine): frustum planes and box tests, only the members the project calls.
namespace UnityEngine
{
    public static partial class GeometryUtility
    {
        // Planes in the engine's order: left, right, bottom, top, near, far; normals point into the frustum.
        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            Vector4 r0 = worldToProjectionMatrix.GetRow(0);
            Vector4 r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2);
            Vector4 r3 = worldToProjectionMatrix.GetRow(3);
            planes[0] = ToPlane(r3 + r0);
            planes[1] = ToPlane(r3 - r0);
            planes[2] = ToPlane(r3 + r1);
            planes[3] = ToPlane(r3 - r1);
            planes[4] = ToPlane(r3 + r2);
            planes[5] = ToPlane(r3 - r2);
        }

        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

        private static Plane ToPlane(Vector4 v)
        {
            Vector3 n = new Vector3(v.x, v.y, v.z);
            float mag = n.magnitude;
            return mag > 0f ? new Plane(n / mag, v.w / mag) : new Plane(n, v.w);
        }
    }
}
