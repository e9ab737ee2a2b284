using System;
using System.Diagnostics;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Clocks read with the resolution of the high-resolution performance counter.
    /// </summary>
    public static class HighResTime
    {
        private static readonly long _startTicks = Stopwatch.GetTimestamp();
        private static readonly double _startUnixSeconds = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;

        /// <summary>
        /// Seconds on a monotonic clock with an arbitrary origin; only differences are meaningful.
        /// </summary>
        public static double Now => (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency;

        /// <summary>
        /// Seconds since the Unix epoch, as Python's time.time() gives them, so it can be
        /// compared with a device's clock. It is read once from the wall clock and then advanced by
        /// the monotonic clock, so it neither jumps nor goes back.
        /// </summary>
        public static double PyTime => _startUnixSeconds + (double)(Stopwatch.GetTimestamp() - _startTicks) / Stopwatch.Frequency;
    }
}
