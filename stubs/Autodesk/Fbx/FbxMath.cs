// Stand-in for the Autodesk FBX SDK C# binding (Autodesk.Fbx): vectors, quaternions, matrices and time, only the members the project calls.
using System;

namespace Autodesk.Fbx
{
    public partial struct FbxVector4
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public FbxVector4(double x, double y, double z, double w = 1.0)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    case 3: return W;
                    default: throw new IndexOutOfRangeException("FbxVector4 index must be 0 to 3.");
                }
            }
        }

        public static FbxVector4 operator *(FbxVector4 v, double s) => new FbxVector4(v.X * s, v.Y * s, v.Z * s, v.W * s);

        public override string ToString() => $"({X}, {Y}, {Z}, {W})";
    }

    public partial struct FbxVector2
    {
        public double X;
        public double Y;

        public FbxVector2(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public partial struct FbxDouble2
    {
        public double X;
        public double Y;

        public FbxDouble2(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public partial struct FbxDouble3
    {
        public double X;
        public double Y;
        public double Z;

        public FbxDouble3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    default: throw new IndexOutOfRangeException("FbxDouble3 index must be 0 to 2.");
                }
            }
        }

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public partial struct FbxDouble4
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public FbxDouble4(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    public partial struct FbxQuaternion
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public FbxQuaternion(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        // Euler angles in degrees, order XYZ (X applied first).
        public FbxVector4 DecomposeSphericalXYZ()
        {
            double n = Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            double x = n > 0 ? X / n : 0, y = n > 0 ? Y / n : 0, z = n > 0 ? Z / n : 0, w = n > 0 ? W / n : 1;
            var r = new double[3, 3]
            {
                { 1 - 2 * (y * y + z * z), 2 * (x * y - z * w), 2 * (x * z + y * w) },
                { 2 * (x * y + z * w), 1 - 2 * (x * x + z * z), 2 * (y * z - x * w) },
                { 2 * (x * z - y * w), 2 * (y * z + x * w), 1 - 2 * (x * x + y * y) },
            };
            var e = FbxMatrix.EulerXYZ(r);
            return new FbxVector4(e[0], e[1], e[2], 0);
        }
    }

    /// <summary>
    /// A 4x4 matrix acting on column vectors (translation in the last column), stored column by
    /// column as the SDK stores it: the 16-value constructor takes column 0 first, so its last
    /// four values hold the translation. a * b applies b first.
    /// </summary>
    public partial class FbxMatrix
    {
        readonly double[] _m = new double[16];

        public FbxMatrix(
            double p00, double p10, double p20, double p30,
            double p01, double p11, double p21, double p31,
            double p02, double p12, double p22, double p32,
            double p03, double p13, double p23, double p33)
        {
            var v = new[] { p00, p10, p20, p30, p01, p11, p21, p31, p02, p12, p22, p32, p03, p13, p23, p33 };
            Array.Copy(v, _m, 16);
        }

        // Translation, then rotation (Euler XYZ in degrees), then scale: T * R * S.
        public FbxMatrix(FbxVector4 t, FbxVector4 r, FbxVector4 s)
        {
            var rot = RotationXYZ(r.X, r.Y, r.Z);
            for (int row = 0; row < 3; row++)
            {
                this[row, 0] = rot[row, 0] * s.X;
                this[row, 1] = rot[row, 1] * s.Y;
                this[row, 2] = rot[row, 2] * s.Z;
            }
            this[0, 3] = t.X;
            this[1, 3] = t.Y;
            this[2, 3] = t.Z;
            this[3, 3] = 1;
        }

        FbxMatrix()
        {
        }

        internal double this[int row, int column]
        {
            get => _m[column * 4 + row];
            set => _m[column * 4 + row] = value;
        }

        internal double[] ToArray() => (double[])_m.Clone();

        internal static FbxMatrix FromArray(double[] m)
        {
            var r = new FbxMatrix();
            Array.Copy(m, r._m, 16);
            return r;
        }

        internal static FbxMatrix Identity()
        {
            var r = new FbxMatrix();
            for (int i = 0; i < 4; i++)
            {
                r[i, i] = 1;
            }
            return r;
        }

        public static FbxMatrix operator *(FbxMatrix a, FbxMatrix b)
        {
            var r = new FbxMatrix();
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += a[row, k] * b[k, col];
                    }
                    r[row, col] = sum;
                }
            }
            return r;
        }

        // Gauss-Jordan with partial pivoting; a singular matrix gives a matrix of zeros.
        public FbxMatrix Inverse()
        {
            var a = new double[4, 8];
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    a[row, col] = this[row, col];
                }
                a[row, row + 4] = 1;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                {
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                if (Math.Abs(a[pivot, col]) < 1e-300)
                {
                    return new FbxMatrix();
                }
                for (int k = 0; k < 8; k++)
                {
                    (a[col, k], a[pivot, k]) = (a[pivot, k], a[col, k]);
                }
                double p = a[col, col];
                for (int k = 0; k < 8; k++)
                {
                    a[col, k] /= p;
                }
                for (int row = 0; row < 4; row++)
                {
                    if (row == col)
                    {
                        continue;
                    }
                    double f = a[row, col];
                    for (int k = 0; k < 8; k++)
                    {
                        a[row, k] -= f * a[col, k];
                    }
                }
            }
            var r = new FbxMatrix();
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    r[row, col] = a[row, col + 4];
                }
            }
            return r;
        }

        /// <summary>
        /// Splits the matrix into translation, rotation (Euler XYZ, degrees), shear (xy, xz, yz)
        /// and scale, as M = T * R * Shear * S. A negative determinant gives sign -1 and negated
        /// scales.
        /// </summary>
        public void GetElements(ref FbxVector4 translation, ref FbxVector4 rotation, ref FbxVector4 shearing, ref FbxVector4 scaling, ref double sign)
        {
            translation = new FbxVector4(this[0, 3], this[1, 3], this[2, 3], 1);
            var c0 = new[] { this[0, 0], this[1, 0], this[2, 0] };
            var c1 = new[] { this[0, 1], this[1, 1], this[2, 1] };
            var c2 = new[] { this[0, 2], this[1, 2], this[2, 2] };

            double sx = Length(c0);
            Scale(c0, sx);
            double shxy = Dot(c0, c1);
            AddScaled(c1, c0, -shxy);
            double sy = Length(c1);
            Scale(c1, sy);
            double shxz = Dot(c0, c2);
            AddScaled(c2, c0, -shxz);
            double shyz = Dot(c1, c2);
            AddScaled(c2, c1, -shyz);
            double sz = Length(c2);
            Scale(c2, sz);

            double det = c0[0] * (c1[1] * c2[2] - c1[2] * c2[1])
                - c1[0] * (c0[1] * c2[2] - c0[2] * c2[1])
                + c2[0] * (c0[1] * c1[2] - c0[2] * c1[1]);
            sign = det < 0 ? -1 : 1;
            if (det < 0)
            {
                sx = -sx;
                sy = -sy;
                sz = -sz;
                Scale(c0, -1);
                Scale(c1, -1);
                Scale(c2, -1);
            }

            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                r[i, 0] = c0[i];
                r[i, 1] = c1[i];
                r[i, 2] = c2[i];
            }
            var e = EulerXYZ(r);
            rotation = new FbxVector4(e[0], e[1], e[2], 0);
            shearing = new FbxVector4(
                sy != 0 ? shxy / Math.Abs(sy) : 0,
                sz != 0 ? shxz / Math.Abs(sz) : 0,
                sz != 0 ? shyz / Math.Abs(sz) : 0,
                0);
            scaling = new FbxVector4(sx, sy, sz, 0);
        }

        // R = Rz * Ry * Rx for angles in degrees.
        internal static double[,] RotationXYZ(double xDeg, double yDeg, double zDeg)
        {
            double a = xDeg * Math.PI / 180, b = yDeg * Math.PI / 180, c = zDeg * Math.PI / 180;
            double ca = Math.Cos(a), sa = Math.Sin(a), cb = Math.Cos(b), sb = Math.Sin(b), cc = Math.Cos(c), sc = Math.Sin(c);
            return new double[3, 3]
            {
                { cc * cb, cc * sb * sa - sc * ca, cc * sb * ca + sc * sa },
                { sc * cb, sc * sb * sa + cc * ca, sc * sb * ca - cc * sa },
                { -sb, cb * sa, cb * ca },
            };
        }

        // Inverse of RotationXYZ: degrees (x, y, z); at gimbal lock x is 0.
        internal static double[] EulerXYZ(double[,] r)
        {
            double sb = Math.Max(-1, Math.Min(1, -r[2, 0]));
            double b = Math.Asin(sb);
            double a, c;
            if (Math.Abs(sb) < 1 - 1e-12)
            {
                a = Math.Atan2(r[2, 1], r[2, 2]);
                c = Math.Atan2(r[1, 0], r[0, 0]);
            }
            else
            {
                a = 0;
                c = Math.Atan2(-r[0, 1], r[1, 1]);
            }
            const double toDeg = 180 / Math.PI;
            return new[] { a * toDeg, b * toDeg, c * toDeg };
        }

        static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];

        static double Length(double[] a) => Math.Sqrt(Dot(a, a));

        static void Scale(double[] a, double s)
        {
            if (s == 0)
            {
                return;
            }
            for (int i = 0; i < 3; i++)
            {
                a[i] /= s;
            }
        }

        static void AddScaled(double[] a, double[] b, double f)
        {
            for (int i = 0; i < 3; i++)
            {
                a[i] += f * b[i];
            }
        }
    }

    public partial struct FbxTime
    {
        // FBX time unit: 46186158000 ticks per second.
        internal const long TicksPerSecond = 46186158000L;

        internal long Ticks;

        /// <summary>
        /// This stub declares only the whole-number frame-rate modes, keeping their SDK values. The
        /// SDK enum also has eDefaultMode, drop-frame, NTSC, PAL and custom modes, and none of
        /// those can be passed here. That is why FrameRate can read each rate straight from the
        /// member name, so eFrames24 gives 24.
        /// </summary>
        public enum EMode
        {
            eFrames120 = 1,
            eFrames100 = 2,
            eFrames60 = 3,
            eFrames50 = 4,
            eFrames48 = 5,
            eFrames30 = 6,
            eFrames24 = 11,
            eFrames1000 = 12,
            eFrames96 = 15,
            eFrames72 = 16,
        }

        internal static double FrameRate(EMode mode)
        {
            var name = mode.ToString();
            if (name.StartsWith("eFrames") && double.TryParse(name.Substring(7), out double rate))
            {
                return rate;
            }
            throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown time mode.");
        }

        public static FbxTime FromFrame(long frame, EMode timeMode)
        {
            return new FbxTime { Ticks = (long)Math.Round(frame * (TicksPerSecond / FrameRate(timeMode))) };
        }
    }
}
