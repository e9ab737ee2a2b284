using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Times an animation from the moment it is created, on unscaled time so a changed time scale
    /// does not slow UI animations. SmoothFactor eases from 0 to 1 over the duration.
    /// </summary>
    public class AnimationTimer
    {
        private readonly float _startTime;
        private readonly float _duration;

        public AnimationTimer(float durationSeconds)
        {
            _startTime = Time.unscaledTime;
            _duration = durationSeconds;
        }

        public bool IsRunning => Time.unscaledTime - _startTime < _duration;

        /// <summary>
        /// Smoothstep of the elapsed fraction: 0 at the start, 0.5 halfway, 1 at the end and
        /// after.
        /// </summary>
        public float SmoothFactor
        {
            get
            {
                var t = _duration > 0 ? Mathf.Clamp01((Time.unscaledTime - _startTime) / _duration) : 1f;
                return t * t * (3f - 2f * t);
            }
        }
    }
}
