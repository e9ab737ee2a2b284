/*
 * Estimates one 3D point from several rays, each given by a camera centre and a bearing direction,
 * as the weighted point nearest to all the rays. Centres, bearings and weights are matched by
 * index. The unnormalised entry point normalises the bearings in place, then calls the midpoint
 * solver. The solver accumulates 3×3 sums with Math.NET and solves them with a matrix inverse.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using UnityEngine;

namespace OBDALIO.MocapStudio
{
    public class Triangulation
    {
        public static Vector3 TriangulateUnnormalizedBearingsMidpoint(Vector3[] centers, Vector3[] bearings, double[] weights)
        {
            // Overwrites the caller's bearing array with unit vectors.
            for (int i = 0; i < bearings.Length; i++)
                bearings[i] = bearings[i].normalized;

            return TriangulateBearingsMidpoint(centers, bearings, weights);
        }

        public static Vector3 TriangulateBearingsMidpoint(Vector3[] centers, Vector3[] bearings, double[] weights)
        {
            // Weighted midpoint of the bearing rays

            double weight_sums = 0;
            // The count comes from centres, so bearings and weights need at least as many entries.
            int n = centers.Length;

            var center_matrix = Vectors3ToMatrix(centers);
            var bearings_matrix = Vectors3ToMatrix(bearings);

            Matrix<double> nnTsum = Matrix<double>.Build.Dense(3, 3, 0);
            Vector<double> right = Vector<double>.Build.Dense(3, 0);
            Vector<double> rightSum = Vector<double>.Build.Dense(3, 0);

            for (int i = 0; i < n; i++)
            {
                weight_sums += weights[i];
                // Accumulates Σ w·b·bᵀ here, Σ w·b·bᵀ·c in right and Σ w·c in rightSum.
                nnTsum += bearings_matrix.Row(i).OuterProduct(bearings_matrix.Row(i)) * weights[i];
                right += bearings_matrix.Row(i).OuterProduct(bearings_matrix.Row(i)).Multiply(ConvertToMathNetVector(centers[i])) * weights[i];
                rightSum += center_matrix.Row(i) * weights[i];
            }

            // Inverse of Σ w(I − b·bᵀ). It is singular when all bearings are parallel, including
            // the case of a single ray.
            var mat = ((weight_sums * Matrix<double>.Build.DenseIdentity(3) - nnTsum).Inverse());

            // Because I + N·mat equals W·mat, this reduces to mat·(rightSum − right), the weighted
            // least-squares point for all rays.
            var weighted_Ip = (((Matrix<double>.Build.DenseIdentity(3)) + nnTsum.Multiply(mat))).Multiply(rightSum) / (float)weight_sums - mat.Multiply(right);

            return new Vector3((float)weighted_Ip[0], (float)weighted_Ip[1], (float)weighted_Ip[2]);
        }

        public static Vector<double> ConvertToMathNetVector(Vector3 unityVector)
        {
            return Vector<double>.Build.Dense(new double[] { unityVector.x, unityVector.y, unityVector.z });
        }

        /// <summary>
        /// One row per point, with columns x, y, z.
        /// </summary>
        static Matrix<double> Vectors3ToMatrix(Vector3[] pointsIn3d)
        {
            var array = new double[pointsIn3d.Length, 3];
            for (int i = 0; i < pointsIn3d.Length; i++)
            {
                array[i, 0] = pointsIn3d[i].x;
                array[i, 1] = pointsIn3d[i].y;
                array[i, 2] = pointsIn3d[i].z;
            }

            return DenseMatrix.OfArray(array);
        }
    }
}
