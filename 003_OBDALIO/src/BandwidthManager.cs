using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBDALIO.Unity.SDK;
using UnityEngine;

/// <summary>
/// Bandwidth Manager to keep the used bandwidth below an adjustable limit by dynamically changing the resolution,
/// and/or the image quality and/or the frame rate.
/// </summary>
public class BandwidthManager : Singleton<BandwidthManager>
{
    /// <summary>
    /// Gets or sets the maximum bit rate allowed in Mega Bytes per Second (MB/s)
    /// </summary>
    [Tooltip("Gets or sets the maximum bit rate allowed in Mega Bytes per Second (MB/s)")] public int MaxBitRateMBPS = 1024;

    /// <summary>
    /// 1: Prioritize the resolution by keeping the full resolution and changing the image quality first to meet the bandwidth boundaries. 
    /// 0: Prioritize the quality by keeping the max quality and changing the image resolution first to meet the bandwidth boundaries.
    /// </summary>
    [Range(0, 1)] public float ResolutionToQualityRatio = 0.2f;

    /// <summary>
    /// Allocation represents the parameters for the target frame that should be allocated (not requested) by the <seealso cref="Allocator"/>.
    /// </summary>
    public class Allocation
    {
        /// <summary>
        /// Preferred width of the target frame
        /// </summary>
        public int Width;

        /// <summary>
        /// Preferred height of the target frame
        /// </summary>
        public int Height;

        /// <summary>
        /// Preferred frame rate
        /// </summary>
        public int FrameRate;

        /// <summary>
        /// Preferred image quality in case of Jpeg/Jpg format (range is 0 to 100). Not relevant for now.
        /// </summary>
        public int JpgQuality;

        /// <summary>
        /// Gets the estimated compression rate of Jpg images with the given quality. Not relevant for now.
        /// </summary>
        public double CompressionRate => GetJpgCompressionRatio(JpgQuality);

        /// <summary>
        /// Gets the estimated bit rate of the allocation configuration
        /// </summary>
        public long BitRate => (long) (Width * Height * 3 * FrameRate * CompressionRate * 8);

        /// <summary>
        /// Initializes an empty instance of the <see cref="Allocation"/> struct
        /// </summary>
        public Allocation() : this(0, 0, 0, 0) { }

        /// <summary>
        /// Initializes an instance of the <see cref="Allocation"/> struct
        /// </summary>
        /// <param name="w"><seealso cref="Width"/></param>
        /// <param name="h"><seealso cref="Height"/></param>
        /// <param name="frameRate"><seealso cref="FrameRate"/></param>
        /// <param name="jpgQuality"><seealso cref="JpgQuality"/></param>
        public Allocation(int w, int h, int frameRate, int jpgQuality)
        {
            // Only stores the values; BitRate is derived from them on every read, so changing any
            // field changes BitRate immediately.
            Width = w;
            Height = h;
            FrameRate = frameRate;
            JpgQuality = jpgQuality;
        }

        /// <summary>
        /// Gets the compression rate of a Jpg image at a given quality. Not relevant for now.
        /// </summary>
        /// <param name="quality">Image quality in range of 0-100</param>
        public static double GetJpgCompressionRatio(int quality)
        {
            // Cubic fit of bytes per raw pixel byte against quality, only meaningful for 0 to 100.
            // At 100 it gives about 0.0150, and at 0 it gives 0.00541.
            var q = quality;
            var q2 = q * q;
            var q3 = q2 * q;
            return 2.18e-8 * q3 - 3.68e-6 * q2 + 0.000246 * q + 0.00541;
        }

        /// <summary>
        /// Converts the allocation to string representation
        /// </summary>
        /// <returns>The string representation</returns>
        public override string ToString()
        {
            // Format is WxH@fps:quality, for example 640x480@30:90.
            return $"{Width}x{Height}@{FrameRate}:{JpgQuality}";
        }

        /// <summary>
        /// Checks if the given Width and Height are approximately equal to the current settings within a threshold.
        /// </summary>
        /// <param name="w">The Width to check</param>
        /// <param name="h">The height to check</param>
        /// <param name="threshold">The threshold</param>
        /// <returns>True if approximately equal, otherwise false</returns>
        public bool Approximately(int w, int h, int threshold = 10)
        {
            // The bounds are inclusive, so a difference of exactly the threshold still counts as
            // equal.
            return Math.Abs(w - Width) <= threshold && Math.Abs(h - Height) <= threshold;
        }

        /// <summary>
        /// Checks if the given Width, Height, FrameRate, and JpgQuality
        /// are all approximately equal to the current settings within a threshold.
        /// </summary>
        /// <param name="w">The Width to check</param>
        /// <param name="h">The height to check</param>
        /// <param name="frameRate">The frame rate to check</param>
        /// <param name="jpgQuality">The image quality to check</param>
        /// <param name="threshold">The threshold</param>
        /// <returns>True if approximately equal, otherwise false</returns>
        public bool Approximately(int w, int h, int frameRate, int jpgQuality, int threshold = 10)
        {
            // The same threshold is applied to pixels, frames per second and quality points alike.
            return Approximately(w, h, threshold) &&
                   Math.Abs(frameRate - FrameRate) <= threshold &&
                   Math.Abs(jpgQuality - JpgQuality) <= threshold;
        }

        /// <summary>
        /// Checks if the given allocation configuration is approximately equal to the current settings within a threshold.
        /// </summary>
        /// <param name="other">The allocation configuration to check</param>
        /// <param name="threshold">The threshold</param>
        /// <returns>True if approximately equal, otherwise false</returns>
        public bool Approximately(Allocation other, int threshold = 10)
        {
            // A null other is never equal.
            return other != null &&
                   Approximately(other.Width, other.Height, other.FrameRate, other.JpgQuality, threshold);
        }

        /// <summary>
        /// Checks if the given allocation configuration is approximately equal to the given right side within a threshold.
        /// </summary>
        /// <param name="a">The allocation configuration to check against</param>
        /// <param name="b">The allocation configuration to check</param>
        /// <param name="threshold">The threshold</param>
        /// <returns>True if approximately equal, otherwise false</returns>
        public static bool Approximately(Allocation a, Allocation b, int threshold = 10)
        {
            // Returns false when a is null, even if b is null too.
            return a?.Approximately(b, threshold) ?? false;
        }

        /// <summary>
        /// Creates a deep copy of the allocation
        /// </summary>
        /// <returns></returns>
        public Allocation Clone()
        {
            return new Allocation(Width, Height, FrameRate, JpgQuality);
        }
    }

    /// <summary>
    /// Allocator to manage the allocation of its target frame and session bit rate
    /// </summary>
    public class Allocator
    {
        /// <summary>
        /// Gets the allocator's name given during construction
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the requested target frame and bit rate settings during construction
        /// </summary>
        public Allocation Requested { get; private set; }

        /// <summary>
        /// Gets the allocated target frame and bit rate settings
        /// </summary>
        public Allocation Allocated { get; private set; }

        /// <summary>
        /// Initializes an instance of the Allocator class.
        /// </summary>
        /// <param name="name">The name of the allocator</param>
        /// <param name="requested">The allocation request parameters to be allocated</param>
        public Allocator(string name, Allocation requested) : this(name, requested.Width, requested.Height, requested.FrameRate, requested.JpgQuality) { }

        /// <summary>
        /// Initializes an instance of the Allocator class.
        /// </summary>
        /// <param name="name">The name of the allocator</param>
        /// <param name="w">The requested width</param>
        /// <param name="h">The requested height</param>
        /// <param name="frameRate">The requested frame rate</param>
        /// <param name="jpgQuality">The requested image quality</param>
        public Allocator(string name, int w, int h, int frameRate, int jpgQuality)
        {
            // Requested and Allocated are separate instances, so the manager can rewrite Allocated
            // while Requested keeps the original request.
            Name = name;
            Requested = new Allocation(w, h, frameRate, jpgQuality);
            Allocated = new Allocation(w, h, frameRate, jpgQuality);
            // Registering triggers a full reallocation of every live allocator, so Allocated may
            // already be scaled down when the constructor returns.
            Instance.Register(this);
        }

        /// <summary>
        /// Releases the allocator from the bandwidth manager.
        /// </summary>
        public void Release()
        {
            Instance.Release(this);
        }

        /// <summary>
        /// Converts the allocator's requests an allocations to string representation
        /// </summary>
        /// <returns>The string representation</returns>
        public override string ToString()
        {
            return $"{Name}: Requested: {Requested}, Allocated:{Allocated}";
        }
    }

    //Weak references to the requested and allocated allocators
    private readonly List<WeakReference> _allocators = new List<WeakReference>();

    /// <summary>
    /// Updates all allocators to meet the bandwidth limitations.
    /// </summary>
    private void UpdateAllocation()
    {
        // Both totals are in bits per second. For example, 640x480 at 30 fps and quality 100 gives
        // about 3.32e6.
        long reqTotal = 0;
        long actTotal = 0;

        //Remove dead references and sum up the total bitrate requests
        for (var i = _allocators.Count - 1; i >= 0; i--)
        {
            // The reference may still exist while its target has been collected. Such entries are
            // dropped here so they no longer count toward the budget.
            if (_allocators[i].IsAlive && _allocators[i].Target is Allocator allocator)
            {
                reqTotal += allocator.Requested.BitRate;
                continue;
            }

            //allocator no longer alive, remove it
            _allocators.RemoveAt(i);
        }

        //Maximum bitrate allowed in bits/sec
        var maxBitratesAllowed = MaxBitRateMBPS * (1024 * 1024 * 8.0);

        //Throttle based on maximum allowed bitrate
        var throttling = (float) Math.Min(1.0, maxBitratesAllowed / reqTotal);

        //How much to change the quality
        var qualityThrottling = Mathf.Pow(throttling, ResolutionToQualityRatio);

        //How much to change the resolution (width and height each, so the pixels change by its square)
        var resThrottling = Mathf.Sqrt(throttling / qualityThrottling);

        // FrameRate is never changed here, so it always stays at the requested value.
        var log = new StringBuilder();
        //Allocate according to the calculated throttling values
        foreach (var weakRef in _allocators)
        {
            // A target collected since the loop above no longer needs an allocation.
            if (!(weakRef.Target is Allocator allocator)) continue;
            // Each value is scaled from Requested rather than from the previous Allocated, so
            // repeated updates do not compound.
            allocator.Allocated.Width = Mathf.RoundToInt(allocator.Requested.Width * resThrottling);
            allocator.Allocated.Height = Mathf.RoundToInt(allocator.Requested.Height * resThrottling);
            allocator.Allocated.JpgQuality = Mathf.RoundToInt(allocator.Requested.JpgQuality * qualityThrottling);
            actTotal += allocator.Allocated.BitRate;
            log.AppendLine(allocator.ToString());
        }
        // Totals are converted back to MB/s with the same 1024*1024*8 factor used for the limit.
        log.AppendLine($"Total Requested: {reqTotal / (1024 * 1024 * 8.0):N2}MB/s, Allocated: {actTotal / (1024 * 1024 * 8.0):N2}MB/s, Max: {MaxBitRateMBPS:N2}MB/s");
        Log(log.ToString());
    }

    //Registers a new allocator and updates the allocations.
    private void Register(Allocator allocator)
    {
        // Only a weak reference is kept, so registering does not keep an allocator alive.
        _allocators.Add(new WeakReference(allocator));
        UpdateAllocation();
    }

    //Releases an allocator and updates the allocations.
    private void Release(Allocator allocator)
    {
        for (var i = _allocators.Count - 1; i >= 0; i--)
        {
            // Matches by reference, and only the first match is removed.
            if (!_allocators[i].IsAlive || !(_allocators[i].Target is Allocator alloc) || alloc != allocator) continue;
            _allocators.RemoveAt(i);
            break;
        }
        UpdateAllocation();
    }
}
