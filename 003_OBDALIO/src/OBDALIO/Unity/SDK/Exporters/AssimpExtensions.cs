/*
 * Converts vectors, matrices, quaternions and keyframes between Unity and Assimp types in two
 * ways: a plain component copy (ToUnity/ToAssimp) and a handedness flip that mirrors the X axis
 * (ToUnityLH/ToAssimpRH). It also walks Assimp node trees, clones meshes with renamed bones, and
 * tags nodes as bones through a metadata entry. The plain array overloads hand the whole array to
 * a generic Convert helper, while the other collection overloads map elements one at a time with
 * LINQ.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OBDALIO.Unity.SDK.Exporters
{
    public static partial class AssimpExtensions
    {
        public static Vector3 ToUnity(this Assimp.Vector3D v)
        {
            return new Vector3(x: v.X, y: v.Y, z: v.Z);
        }

        public static Vector3 ToUnityLH(this Assimp.Vector3D v)
        {
            // Negating X mirrors across the YZ plane and flips handedness; for example (1, 2, 3)
            // becomes (-1, 2, 3).
            return new Vector3(x: -v.X, y: v.Y, z: v.Z);
        }
        public static Vector3[] ToUnityLH(this IEnumerable<Assimp.Vector3D> array)
        {
            return array.Select(ToUnityLH).ToArray();
        }
        public static Vector3[] ToUnity(this Assimp.Vector3D[] array)
        {
            return array.Convert<Assimp.Vector3D, Vector3>();
        }

        public static Vector3[] ToUnity(this IEnumerable<Assimp.Vector3D> array)
        {
            return array.ToArray().Convert<Assimp.Vector3D, Vector3>();
        }

        public static Matrix4x4 ToUnityLH(this Assimp.Matrix4x4 m)
        {
            // This equals S·M·S with S = diag(-1, 1, 1, 1). An entry is negated when exactly one
            // of its row and column is the X axis, so m00 and the entries that do not involve X
            // keep their sign.
            return new Matrix4x4
            {
                m00 = m.A1,  m01 = -m.A2, m02 = -m.A3, m03 = -m.A4,
                m10 = -m.B1, m12 = m.B3,  m13 = m.B4, m11 = m.B2,
                m20 = -m.C1, m22 = m.C3,  m23 = m.C4, m21 = m.C2,
                m30 = -m.D1, m32 = m.D3,  m33 = m.D4, m31 = m.D2,
            };
        }

        public static Assimp.Vector3D ToAssimp(this Vector3 v)
        {
            return new Assimp.Vector3D(x: v.x, y: v.y, z: v.z);
        }

        public static Assimp.Vector3D ToAssimpRH(this Vector3 v)
        {
            return new Assimp.Vector3D(x: -v.x, y: v.y, z: v.z);
        }
        public static Assimp.Vector3D[] ToAssimp(this Vector3[] array)
        {
            return array.Convert<Vector3, Assimp.Vector3D>();
        }
        public static Assimp.Vector3D[] ToAssimpRH(this Vector3[] array)
        {
            return array.Select(ToAssimpRH).ToArray();
        }
        public static Assimp.Vector3D[] ToAssimp(this IEnumerable<Vector3> array)
        {
            return array.Select(ToAssimp).ToArray();
        }
        /// <summary>
        /// Assimp rows A to D map straight onto Unity rows 0 to 3, with no transpose.
        /// </summary>
        public static Assimp.Matrix4x4 ToAssimp(this Matrix4x4 m)
        {
            return new Assimp.Matrix4x4(
                m.m00, m.m01, m.m02, m.m03,
                m.m10, m.m11, m.m12, m.m13,
                m.m20, m.m21, m.m22, m.m23,
                m.m30, m.m31, m.m32, m.m33);
        }
        
        public static Assimp.Matrix4x4 ToAssimpRH(this Matrix4x4 m)
        {
            // Uses the same sign pattern as ToUnityLH, so a matrix sent through both comes back
            // unchanged.
            return new Assimp.Matrix4x4(
                m.m00, -m.m01, -m.m02, -m.m03,
                -m.m10, m.m11, m.m12, m.m13,
                -m.m20, m.m21, m.m22, m.m23,
                -m.m30, m.m31, m.m32, m.m33);
        }
        public static Assimp.Quaternion ToAssimp(this Quaternion q)
        {
            return new Assimp.Quaternion(w: q.w, x: q.x, y: q.y, z: q.z);
        }

        public static Assimp.Quaternion ToAssimpRH(this Quaternion q)
        {
            // Mirroring X keeps w and x and negates y and z, which matches the vector flip in
            // ToAssimpRH.
            return new Assimp.Quaternion(w: q.w, x: q.x, y: -q.y, z: -q.z);
        }

        /// <summary>
        /// The key that IsBone reads and MarkAsBone writes.
        /// </summary>
        public static readonly string IsBoneMetaDataKey = "IsBone";

        public static Assimp.VectorKey ToAssimp(this Recorder.Vector3Keyframe keyframe)
        {
            return new Assimp.VectorKey(keyframe.Time, keyframe.Value.ToAssimp());            
        }

        public static Assimp.VectorKey ToAssimpRH(this Recorder.Vector3Keyframe keyframe)
        {
            return new Assimp.VectorKey(keyframe.Time, keyframe.Value.ToAssimpRH());
        }

        public static List<Assimp.VectorKey> ToAssimp(this List<Recorder.Vector3Keyframe> keyframes)
        {
            return keyframes.Select(ToAssimp).ToList();
        }

        public static List<Assimp.VectorKey> ToAssimpRH(this List<Recorder.Vector3Keyframe> keyframes)
        {
            return keyframes.Select(ToAssimpRH).ToList();
        }

        public static Vector3 GetMedianValue(this List<Recorder.Vector3Keyframe> keyframes)
        {
            // Squared length orders keyframes the same way length does, so no square root is
            // needed. The result is the median keyframe under that ordering, not a per-axis
            // median.
            return new QuickSelectFinder<Recorder.Vector3Keyframe>
            (
                (a, b) => a.Value.sqrMagnitude.CompareTo(b.Value.sqrMagnitude)
            ).FindMedian(keyframes).Value;
        }

        /// <summary>
        /// Visits in pre-order, yielding a node before its children. Each level of depth adds one
        /// nested lazy iterator.
        /// </summary>
        public static IEnumerable<Assimp.Node> DFS(this Assimp.Node node)
        {
            yield return node;

            foreach(var child in node.Children)
            {
                foreach(var child2 in DFS(child))
                {
                    yield return child2;
                }
            }
        }

        /// <summary>
        /// Indices are stored as triangles, three per face. Bone i takes its name from
        /// cloneBoneNames[i] and its offset and weights from mesh.Bones[i], so names match by
        /// position, and the mesh needs at least as many bones as there are names. When the names
        /// are null or empty, the clone has no bones.
        /// </summary>
        public static Assimp.Mesh Clone(this Assimp.Mesh mesh, string[] cloneBoneNames = null)
        {
            var clone = new Assimp.Mesh(mesh.Name);
            clone.Vertices.AddRange(mesh.Vertices);
            clone.SetIndices(mesh.GetIndices(), 3);
            clone.MaterialIndex = mesh.MaterialIndex;


            for (int i = 0; i < mesh.TextureCoordinateChannels.Length; i++)
            {
                // Empty channels are skipped. Every copied channel is marked as two-component UV.
                if (mesh.TextureCoordinateChannels[i].Count > 0)
                {
                    clone.TextureCoordinateChannels[i] = mesh.TextureCoordinateChannels[i];
                    clone.UVComponentCount[i] = 2;
                }
            }


            if (cloneBoneNames?.Any() == true)
            {
                var boneCount = cloneBoneNames.Length;
                var bones = new Assimp.Bone[boneCount];
                // Each iteration writes only its own slot, and the finished array is added in
                // index order, so bone order is kept.
                System.Threading.Tasks.Parallel.For
                (
                    fromInclusive: 0, 
                    toExclusive: boneCount, 
                    (i) =>
                    {
                        bones[i] = new Assimp.Bone();
                        bones[i].Name = cloneBoneNames[i];
                        bones[i].OffsetMatrix = mesh.Bones[i].OffsetMatrix;
                        bones[i].VertexWeights.AddRange(mesh.Bones[i].VertexWeights);
                    }
                );
                clone.Bones.AddRange(bones);
            }

            return clone;
        }

        public static bool IsBone(this Assimp.Node node)
        {
            // Returns true only when the key is present and its data is a boolean true.
            return node.Metadata.TryGetValue(IsBoneMetaDataKey, out var metadata)
                && (bool) metadata.Data;
        }

        public static void MarkAsBone(this Assimp.Node node)
        {
            // Checking first means the key is added at most once.
            if (node.IsBone())
            {
                return;
            }
            node.Metadata.Add(IsBoneMetaDataKey, new Assimp.Metadata.Entry(Assimp.MetaDataType.Bool, true));
        }
    }
}
