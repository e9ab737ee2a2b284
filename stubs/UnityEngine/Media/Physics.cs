// Stand-in for the Unity engine (UnityEngine): colliders and ray casts against their shapes (box, sphere, capsule, mesh triangles), no simulation; only the members the project calls.
using System;

namespace UnityEngine
{
    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider { get; set; }

        /// <summary>
        /// Always the collider's own transform here. Unity instead gives the transform of the
        /// collider's attached Rigidbody when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var direction = ray.direction.normalized;
            if (!Intersect(ray.origin, direction, out float distance, out Vector3 normal) || distance > maxDistance)
            {
                return false;
            }
            hitInfo = new RaycastHit
            {
                point = ray.origin + direction * distance,
                normal = normal,
                distance = distance,
                collider = this,
            };
            return true;
        }

        // World-space ray (unit direction) against the shape: the first hit in front of the origin.
        internal virtual bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        // A normal given in the collider's local space, brought to world space.
        internal Vector3 LocalNormalToWorld(Vector3 n)
        {
            var w = transform.worldToLocalMatrix;
            return new Vector3(w.m00 * n.x + w.m10 * n.y + w.m20 * n.z, w.m01 * n.x + w.m11 * n.y + w.m21 * n.z, w.m02 * n.x + w.m12 * n.y + w.m22 * n.z).normalized;
        }

        internal static bool SphereHit(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float distance)
        {
            var oc = origin - center;
            float b = Vector3.Dot(oc, direction);
            float c = Vector3.Dot(oc, oc) - radius * radius;
            float h = b * b - c;
            distance = h < 0f ? 0f : -b - Mathf.Sqrt(h);
            return h >= 0f && c > 0f && distance >= 0f;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var toLocal = transform.worldToLocalMatrix;
            // The local direction is not normalized, so the ray parameter stays the world distance.
            var o = toLocal.MultiplyPoint3x4(origin) - center;
            var d = toLocal.MultiplyVector(direction);
            var half = size * 0.5f;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -half[i] || o[i] > half[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    axis = i;
                }
                tFar = Math.Min(tFar, t2);
            }
            if (axis < 0 || tNear > tFar || tNear < 0f)
            {
                return false;
            }
            var n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            distance = tNear;
            normal = LocalNormalToWorld(n);
            return true;
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        // The radius scales with the largest axis of the transform's scale.
        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            var c = transform.TransformPoint(center);
            normal = Vector3.zero;
            if (!SphereHit(origin, direction, c, r, out distance))
            {
                return false;
            }
            normal = (origin + direction * distance - c).normalized;
            return true;
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // 0, 1, 2: the capsule's axis is the transform's local X, Y or Z.
        public int direction { get; set; } = 1;

        internal override bool Intersect(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var s = transform.lossyScale;
            var scale = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            float axisScale = scale[direction];
            float r = radius * Math.Max(scale[(direction + 1) % 3], scale[(direction + 2) % 3]);
            float half = Math.Max(0f, height * 0.5f * axisScale - r);
            var axisLocal = Vector3.zero;
            axisLocal[direction] = 1f;
            var axis = (transform.rotation * axisLocal).normalized;
            var c = transform.TransformPoint(center);
            var a = c - axis * half;
            var b = c + axis * half;

            var ba = b - a;
            var oa = origin - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa);
            float rdoa = Vector3.Dot(dir, oa), oaoa = Vector3.Dot(oa, oa);
            float qa = baba - bard * bard;
            if (baba > 1e-12f && qa > 1e-12f)
            {
                float qb = baba * rdoa - baoa * bard;
                float qc = baba * oaoa - baoa * baoa - r * r * baba;
                float h = qb * qb - qa * qc;
                if (h < 0f)
                {
                    return false;
                }
                float t = (-qb - Mathf.Sqrt(h)) / qa;
                float y = baoa + t * bard;
                if (y > 0f && y < baba)
                {
                    if (t < 0f)
                    {
                        return false;
                    }
                    distance = t;
                    var p = origin + dir * t;
                    normal = (p - (a + ba * (y / baba))).normalized;
                    return true;
                }
            }
            // The ends: the nearer of the two spheres that the ray hits.
            bool hitA = SphereHit(origin, dir, a, r, out float ta);
            bool hitB = SphereHit(origin, dir, b, r, out float tb);
            if (!hitA && !hitB)
            {
                return false;
            }
            var end = hitA && (!hitB || ta <= tb) ? a : b;
            distance = end == a ? ta : tb;
            normal = (origin + dir * distance - end).normalized;
            return true;
        }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            if (sharedMesh == null)
            {
                return false;
            }
            var toWorld = transform.localToWorldMatrix;
            var v = sharedMesh.vertices;
            var tris = sharedMesh.triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var p0 = toWorld.MultiplyPoint3x4(v[tris[i]]);
                var p1 = toWorld.MultiplyPoint3x4(v[tris[i + 1]]);
                var p2 = toWorld.MultiplyPoint3x4(v[tris[i + 2]]);
                var e1 = p1 - p0;
                var e2 = p2 - p0;
                var pv = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, pv);
                if (Math.Abs(det) < 1e-12f)
                {
                    continue;
                }
                var tv = origin - p0;
                float u = Vector3.Dot(tv, pv) / det;
                if (u < 0f || u > 1f)
                {
                    continue;
                }
                var qv = Vector3.Cross(tv, e1);
                float w = Vector3.Dot(direction, qv) / det;
                if (w < 0f || u + w > 1f)
                {
                    continue;
                }
                float t = Vector3.Dot(e2, qv) / det;
                // This stub hits both faces of a triangle and turns the normal to face the ray. By
                // default Unity ignores the back faces of mesh colliders, because
                // Physics.queriesHitBackfaces is false.
                if (t >= 0f && t < distance)
                {
                    distance = t;
                    normal = Vector3.Cross(e1, e2).normalized;
                    if (Vector3.Dot(normal, direction) > 0f)
                    {
                        normal = -normal;
                    }
                }
            }
            return !float.IsPositiveInfinity(distance);
        }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);

        // The nearest hit among the enabled colliders of active objects whose layer is in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            foreach (var collider in Object.FindAll<Collider>(false))
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (collider.Raycast(ray, out var hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }
}
