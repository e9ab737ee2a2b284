/*
 * Extension helpers that copy Assimp values into Autodesk FBX SDK types, scale metre values to
 * centimetres by 100, and walk FBX node trees. The scale helpers return new values rather than
 * changing their input.
 */
using System.Collections.Generic;
using System.Linq;
using Assimp;
using Autodesk.Fbx;

namespace OBDALIO.Unity.SDK.Autodesk
{
    public static class FbxHelper
    {
        public const int MetersToCmConst = 100;

        //Global scale conversion
        public static FbxVector4 MetersToCm(this FbxVector4 v) => v * MetersToCmConst;

        //Global scale conversion
        public static FbxDouble4 MetersToCm(this FbxDouble4 v) => new FbxDouble4(v.X * MetersToCmConst, v.Y * MetersToCmConst, v.Z * MetersToCmConst, v.W * MetersToCmConst);

        //Global scale conversion
        public static FbxDouble3 MetersToCm(this FbxDouble3 v) => new FbxDouble3(v.X * MetersToCmConst, v.Y * MetersToCmConst, v.Z * MetersToCmConst);

        //Global scale conversion
        public static VectorKey MetersToCm(this VectorKey key) => new VectorKey(key.Time, key.Value * MetersToCmConst);

        //Global scale conversion
        public static List<VectorKey> MetersToCm(this List<VectorKey> keys) => keys.Select(MetersToCm).ToList();

        public static FbxDouble2 ToFbxDouble2(this FbxVector2 v) => new FbxDouble2(v.X, v.Y);

        public static FbxDouble3 ToFbxDouble3(this FbxVector4 v) => new FbxDouble3(v.X, v.Y, v.Z);

        /// <summary>
        /// Here w defaults to 0, while the Vector3D overload below sets it to 1.0.
        /// </summary>
        public static FbxVector4 ToFbxVector4(this FbxDouble3 v, double w = 0) => new FbxVector4(v.X, v.Y, v.Z, w);

        public static FbxDouble4 ToFbxDouble4(this FbxVector4 v) => new FbxDouble4(v.X, v.Y, v.Z, v.W);

        public static FbxDouble2 ToFbxDouble2(this Vector2D v) => new FbxDouble2(v.X, v.Y);

        public static FbxVector2 ToFbxVector2(this Vector2D v) => new FbxVector2(v.X, v.Y);

        public static FbxVector2 ToFbxVector2(this Vector3D v) => new FbxVector2(v.X, v.Y);

        public static FbxDouble3 ToFbxDouble3(this Vector3D v) => new FbxDouble3(v.X, v.Y, v.Z);

        public static FbxVector4 ToFbxVector4(this Vector3D v) => new FbxVector4(v.X, v.Y, v.Z, 1.0);

        public static FbxQuaternion ToFbxQuaternion(this Quaternion q)
            => new FbxQuaternion(q.X, q.Y, q.Z, q.W);

        public static FbxQuaternion ToFbxQuaternion(this FbxVector4 q)
            => new FbxQuaternion(q.X, q.Y, q.Z, q.W);

        /// <summary>
        /// Decomposes the quaternion into XYZ spherical angles and keeps the first three components
        /// of the resulting vector.
        /// </summary>
        public static FbxDouble3 ToEulerAngles(this FbxQuaternion q) => q.DecomposeSphericalXYZ().ToFbxDouble3();

        /// <summary>
        /// Arguments are passed column by column of the Assimp matrix, whose letter names the row
        /// and whose digit names the column, so A1, B1, C1 and D1 come first.
        /// </summary>
        public static FbxMatrix ToFbxMatrix(this Matrix4x4 m) => new FbxMatrix(m.A1, m.B1, m.C1, m.D1,
                                                                               m.A2, m.B2, m.C2, m.D2,
                                                                               m.A3, m.B3, m.C3, m.D3,
                                                                               m.A4, m.B4, m.C4, m.D4);

        /// <summary>
        /// Lazy pre-order walk: a root R with children A (which has a child C) and B yields R, A,
        /// C, B.
        /// </summary>
        public static IEnumerable<FbxNode> DFS(this FbxNode node)
        {
            yield return node;
            for (var i = 0; i < node.GetChildCount(); i++)
            {
                foreach (var next in node.GetChild(i).DFS())
                {
                    yield return next;
                }
            }
        }
        
        /// <summary>
        /// Climbs the parent nodes while each parent carries a skeleton and returns the topmost
        /// one; a null input returns null.
        /// </summary>
        public static FbxSkeleton GetSkeletonRoot(this FbxSkeleton skeleton)
        {
            if (skeleton?.GetNode()?.GetParent()?.GetSkeleton() != null)
            {
                return GetSkeletonRoot(skeleton.GetNode().GetParent().GetSkeleton());
            }

            return skeleton;
        }
    }
}
