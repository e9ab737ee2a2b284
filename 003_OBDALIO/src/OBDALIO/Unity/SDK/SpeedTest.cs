using System;
using System.Diagnostics;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Times a piece of work from its creation.
    /// </summary>
    public class SpeedTest
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public TimeSpan Elapsed => _stopwatch.Elapsed;
    }
}
