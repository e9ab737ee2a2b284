/*
 * A timeline view with a settable current Time, MinTime and MaxTime, and MinRange and MaxRange,
 * plus an OnViewChanged event.
 */
using System;

namespace OBDALIO.Mocap.View
{
    public interface ITimeLineView
    {
        event EventHandler OnViewChanged;
        double Time { get; set; }
        double MinTime { get; set; }
        double MaxTime { get; set; }
        double MinRange { get; set; }
        double MaxRange { get; set; }
    }
}
