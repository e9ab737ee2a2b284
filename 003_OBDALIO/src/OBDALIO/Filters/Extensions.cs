using System.Linq;
using UnityEngine;

namespace OBDALIO.Filters
{
	/// <summary>
	/// Provides extended functionality for handling 2D arrays.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Transposes a 2D array.
		/// </summary>
		/// <typeparam name="T">The type of the elements in the array.</typeparam>
		/// <param name="array">The 2D array to transpose.</param>
		/// <returns>The transposed 2D array.</returns>
		public static T[][] Transpose<T>(this T[][] array)
		{
			// Assumes a rectangular, non-empty array; an empty outer array throws here, and rows
			// shorter than the first throw during the copy.
			int rows = array.Length;
			int cols = array[0].Length;

			T[][] transposed = new T[cols][];

			for (int i = 0; i < cols; i++)
			{
				transposed[i] = new T[rows];

				for (int j = 0; j < rows; j++)
				{
					transposed[i][j] = array[j][i];
				}
			}

			return transposed;
		}

		/// <summary>
		/// Copies the outer two levels of arrays; elements of reference type are still shared with
		/// the source.
		/// </summary>
		public static T[][][] DeepClone<T>(this T[][][] array)
		{
			T[][][] copy = new T[array.Length][][];
			for (int i = 0; i < array.Length; i++)
			{
				copy[i] = array[i].DeepClone();
			}
			return copy;
		}

		public static T[][] DeepClone<T>(this T[][] array)
		{
			T[][] copy = new T[array.Length][];
			for (int i = 0; i < array.Length; i++)
			{
				// A null inner row throws here rather than being copied as null.
				copy[i] = array[i].ToArray();
			}
			return copy;
		}

		/// <summary>
		/// Calculates the median value of an array of floats.
		/// </summary>
		/// <param name="array">The array of floats.</param>
		/// <returns>The median value of the array.</returns>
		public static float Median(this float[] array)
		{
			var count = array.Length;
			// The sort is deferred, so each ElementAt below re-sorts the array; an empty array
			// throws.
			var floats = array.OrderBy(n => n);
			if (count % 2 == 0)
				return (floats.ElementAt(count / 2 - 1) + floats.ElementAt(count / 2)) / 2;
			else
				return floats.ElementAt(count / 2);
		}

		/// <summary>
		/// Retrieves the percentiles of an array of floats.
		/// </summary>
		/// <param name="array">The array of floats.</param>
		/// <param name="minPercentile">The minimum percentile (between 0 and 1).</param>
		/// <param name="maxPercentile">The maximum percentile (between 0 and 1).</param>
		/// <returns>An array of floats representing the percentiles within the specified range.</returns>
		public static float[] GetPercentiles(this float[] array, float minPercentile, float maxPercentile)
		{
			int count = array.Length;
			// Indices are taken against count rather than count - 1, so 0.5 of 10 values gives
			// index 5 and 1.0 rounds past the end until clamped.
			int minIndex = Mathf.RoundToInt(minPercentile * count);
			int maxIndex = Mathf.RoundToInt(maxPercentile * count);

			// Ensure the minimum and maximum indices are within the array bounds
			minIndex = Mathf.Clamp(minIndex, 0, count - 1);
			// Clamping to minIndex keeps the range at least one element long even if maxPercentile
			// is below minPercentile.
			maxIndex = Mathf.Clamp(maxIndex, minIndex, count - 1);

			// An empty array throws here because count - 1 is -1 and the clamps leave a negative
			// index.
			return array.OrderBy(n => n).ToList().GetRange(minIndex, maxIndex - minIndex + 1).ToArray();
		}

		public static T[] Flatten<T>(this T[][] array2D) =>
			array2D.SelectMany(v => v).ToArray();

		public static T[] Flatten<T>(this T[][][] array3D) =>
			array3D.SelectMany(v => v.Flatten()).ToArray();
	}
}
