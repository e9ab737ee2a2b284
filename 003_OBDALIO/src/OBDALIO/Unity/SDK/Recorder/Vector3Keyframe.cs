using UnityEngine;

namespace OBDALIO.Unity.SDK.Recorder
{
    /// <summary>
    /// A position or scale at a time, in seconds from the start of the take.
    /// </summary>
    public class Vector3Keyframe
    {
        public Vector3Keyframe()
        {
        }

        public Vector3Keyframe(double time, Vector3 value)
        {
            Time = time;
            Value = value;
        }

        public double Time { get; set; }

        public Vector3 Value { get; set; }
    }
}
