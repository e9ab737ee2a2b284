using UnityEngine;

namespace OBDALIO.Unity.SDK.Recorder
{
    /// <summary>
    /// A rotation at a time, in seconds from the start of the take.
    /// </summary>
    public class QuaternionKeyframe
    {
        public QuaternionKeyframe()
        {
        }

        public QuaternionKeyframe(float time, Quaternion value)
        {
            Time = time;
            Value = value;
        }

        public float Time { get; set; }

        public Quaternion Value { get; set; }
    }
}
