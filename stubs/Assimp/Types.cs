// Stand-in for the Assimp library (AssimpNet): vectors, quaternions, matrices and keys, only the members the project calls.
using System;
using System.Runtime.InteropServices;

namespace Assimp
{
    [StructLayout(LayoutKind.Sequential)]
    public partial struct Vector3D
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The indexer is read-only here, whereas AssimpNet's Vector3D indexer can also set a
        /// component.
        /// </summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    default: throw new IndexOutOfRangeException("Vector3D index must be 0, 1 or 2.");
                }
            }
        }

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3D operator *(Vector3D a, float s) => new Vector3D(a.X * s, a.Y * s, a.Z * s);

        public static Vector3D operator /(Vector3D a, float s) => new Vector3D(a.X / s, a.Y / s, a.Z / s);

        public override string ToString() => $"{{X:{X} Y:{Y} Z:{Z}}}";
    }

    [StructLayout(LayoutKind.Sequential)]
    public partial struct Vector2D
    {
        public float X;
        public float Y;
    }

    // Row-major, rotations act on column vectors: A1..A3 is the first row.
    public partial struct Matrix3x3
    {
        public float A1, A2, A3;
        public float B1, B2, B3;
        public float C1, C2, C3;
    }

    // Row-major, column vectors: the translation is A4, B4, C4.
    public partial struct Matrix4x4
    {
        public float A1, A2, A3, A4;
        public float B1, B2, B3, B4;
        public float C1, C2, C3, C4;
        public float D1, D2, D3, D4;

        public Matrix4x4(
            float a1, float a2, float a3, float a4,
            float b1, float b2, float b3, float b4,
            float c1, float c2, float c3, float c4,
            float d1, float d2, float d3, float d4)
        {
            A1 = a1; A2 = a2; A3 = a3; A4 = a4;
            B1 = b1; B2 = b2; B3 = b3; B4 = b4;
            C1 = c1; C2 = c2; C3 = c3; C4 = c4;
            D1 = d1; D2 = d2; D3 = d3; D4 = d4;
        }

        public Matrix4x4(Matrix3x3 m)
            : this(m.A1, m.A2, m.A3, 0, m.B1, m.B2, m.B3, 0, m.C1, m.C2, m.C3, 0, 0, 0, 0, 1)
        {
        }

        /// <summary>
        /// AssimpNet exposes the identity as the public Matrix4x4.Identity; here it is internal and
        /// named IdentityMatrix.
        /// </summary>
        internal static Matrix4x4 IdentityMatrix => new Matrix4x4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        internal float[] ToArray() => new[] { A1, A2, A3, A4, B1, B2, B3, B4, C1, C2, C3, C4, D1, D2, D3, D4 };

        internal static Matrix4x4 FromArray(float[] v) => new Matrix4x4(
            v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11], v[12], v[13], v[14], v[15]);
    }

    public partial struct Quaternion
    {
        public float W;
        public float X;
        public float Y;
        public float Z;

        public Quaternion(float w, float x, float y, float z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }

        // Rotation matrix of the normalized quaternion.
        public Matrix3x3 GetMatrix()
        {
            // Because of this normalization, a scaled quaternion gives the same rotation and an
            // all-zero one gives the identity (w = 1). AssimpNet's GetMatrix uses the components
            // as they are, so there a non-unit quaternion does not yield a pure rotation.
            float n = (float)Math.Sqrt(W * W + X * X + Y * Y + Z * Z);
            float w = n > 0 ? W / n : 1, x = n > 0 ? X / n : 0, y = n > 0 ? Y / n : 0, z = n > 0 ? Z / n : 0;
            return new Matrix3x3
            {
                A1 = 1 - 2 * (y * y + z * z), A2 = 2 * (x * y - z * w), A3 = 2 * (x * z + y * w),
                B1 = 2 * (x * y + z * w), B2 = 1 - 2 * (x * x + z * z), B3 = 2 * (y * z - x * w),
                C1 = 2 * (x * z - y * w), C2 = 2 * (y * z + x * w), C3 = 1 - 2 * (x * x + y * y),
            };
        }
    }

    public partial struct VectorKey
    {
        public double Time;
        public Vector3D Value;

        public VectorKey(double time, Vector3D value)
        {
            Time = time;
            Value = value;
        }
    }

    public partial struct QuaternionKey
    {
        public double Time;
        public Quaternion Value;

        public QuaternionKey(double time, Quaternion value)
        {
            Time = time;
            Value = value;
        }
    }

    public partial struct VertexWeight
    {
        public int VertexID;
        public float Weight;

        public VertexWeight(int vertexID, float weight)
        {
            VertexID = vertexID;
            Weight = weight;
        }
    }
}
