/*
 * Smooths sequences of 3D values with a Gaussian-weighted moving average, for Assimp VectorKey
 * lists, Vector3Keyframe lists and plain Vector3 arrays. Each Apply overload rounds the window up
 * to an odd size, gets weights from GenerateGaussianKernel, then averages every sample with its
 * neighbours; keyframe times carry over unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using OBDALIO.Unity.SDK.Recorder;
using System;
using Assimp;

namespace OBDALIO.Filters
{
	/// <summary>
	/// Applies a Gaussian filter to a collection of input values.
	/// </summary>
	public class GaussianFilter
	{
		/// <summary>
		/// Returns a new list of the same length and leaves the input as it is; an empty list gives
		/// an empty result. With the defaults the half window is 7, so each output mixes up to 15
		/// samples.
		/// </summary>
		public static List<VectorKey> Apply(List<VectorKey> originalArray, int kernelSize = 15, float sigma = 8f)
		{
			// Ensure kernel size is an odd number
			kernelSize = kernelSize % 2 == 0 ? kernelSize + 1 : kernelSize;

			var count = originalArray.Count;
			List<VectorKey> smoothedArray = new List<VectorKey>(count);

			// Create Gaussian kernel
			float[] kernel = GenerateGaussianKernel(kernelSize, sigma);

			// Apply Gaussian filter to the input array
			int halfKernelSize = kernelSize / 2;
			for (int i = 0; i < count; i++)
			{
				// sum keeps only the weights actually used, so the division below renormalises at
				// the ends: for i = 0 with half window 7, only offsets 0..7 contribute.
				float sum = 0f;
                VectorKey filteredValue = new VectorKey();
                // The time comes from the centre sample, so the smoothed key stays at the same
                // moment.
                filteredValue.Time = originalArray[i].Time;

                for (int j = -halfKernelSize; j <= halfKernelSize; j++)
				{
					int index = i + j;

					// Neighbours past either end are skipped, not padded.
					if (index >= 0 && index < count)
					{
						int kernelIndex = j + halfKernelSize;
						filteredValue.Value += originalArray[index].Value * kernel[kernelIndex];
						sum += kernel[kernelIndex];
					}
				}

				// Dividing by the used weight sum also cancels the kernel's scale factor.
				filteredValue.Value /= sum;

				smoothedArray.Add(filteredValue);
			}

			return smoothedArray;
		}

		/// <summary>
		/// Same algorithm as the VectorKey overload.
		/// </summary>
		public static List<Vector3Keyframe> Apply(List<Vector3Keyframe> originalArray, int kernelSize = 15, float sigma = 8f)
		{
			// Ensure kernel size is an odd number
			kernelSize = kernelSize % 2 == 0 ? kernelSize + 1 : kernelSize;

			var count = originalArray.Count;
			List<Vector3Keyframe> smoothedArray = new List<Vector3Keyframe>(count);

			// Create Gaussian kernel
			float[] kernel = GenerateGaussianKernel(kernelSize, sigma);

			// Apply Gaussian filter to the input array
			int halfKernelSize = kernelSize / 2;
			for (int i = 0; i < count; i++)
			{
				float sum = 0f;
				Vector3Keyframe filteredValue = new Vector3Keyframe();
				filteredValue.Time = originalArray[i].Time;

				for (int j = -halfKernelSize; j <= halfKernelSize; j++)
				{
					int index = i + j;

					if (index >= 0 && index < count)
					{
						int kernelIndex = j + halfKernelSize;
						filteredValue.Value += originalArray[index].Value * kernel[kernelIndex];
						sum += kernel[kernelIndex];
					}
				}

				filteredValue.Value /= sum;

				smoothedArray.Add(filteredValue);
			}

			return smoothedArray;
		}

		/// <summary>
		/// Array form with no times and no defaults; output index i matches input index i.
		/// </summary>
		public static Vector3[] Apply(Vector3[] originalArray, int kernelSize, float sigma)
		{
			// Ensure kernel size is an odd number
			kernelSize = kernelSize % 2 == 0 ? kernelSize + 1 : kernelSize;

			int count = originalArray.Length;
			Vector3[] smoothedArray = new Vector3[count];

			// Create Gaussian kernel
			float[] kernel = GenerateGaussianKernel(kernelSize, sigma);

			// Apply Gaussian filter to the input array
			int halfKernelSize = kernelSize / 2;
			for (int i = 0; i < count; i++)
			{
				float sum = 0f;
				Vector3 filteredValue = new Vector3();

				for (int j = -halfKernelSize; j <= halfKernelSize; j++)
				{
					int index = i + j;

					if (index >= 0 && index < count)
					{
						int kernelIndex = j + halfKernelSize;
						filteredValue += originalArray[index] * kernel[kernelIndex];
						sum += kernel[kernelIndex];
					}
				}

				filteredValue /= sum;

				smoothedArray[i] = filteredValue;
			}

			return smoothedArray;
		}

		/// <summary>
		/// The weight at offset i is exp(-i²/(2σ²)) / (√(2π)σ), stored at i + half, so the array is
		/// symmetric. For example, size 3 with sigma 1 gives a centre of about 0.399 and sides of
		/// about 0.242. The weights need not sum to one, since Apply divides by the sum it uses.
		/// </summary>
		public static float[] GenerateGaussianKernel(int kernelSize, float sigma)
		{
			float[] kernel = new float[kernelSize];
			int halfKernelSize = kernelSize / 2;

			for (int i = -halfKernelSize; i <= halfKernelSize; i++)
			{
				int index = i + halfKernelSize;
				kernel[index] = (float)(Math.Exp(-0.5 * i * i / (sigma * sigma)) / (Math.Sqrt(2.0 * Math.PI) * sigma));
			}

			return kernel;
		}
	}
}
