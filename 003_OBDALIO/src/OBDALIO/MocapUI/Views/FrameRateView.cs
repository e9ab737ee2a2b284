/*
 * Counts frames in each Update and, at the end of every window of about 1/UpdateRate seconds,
 * publishes their average rate in FrameRate and the label.
 */
namespace OBDALIO.MocapUI.Views
{
    using OBDALIO.Unity.SDK;
    using UnityEngine;
    using UnityEngine.UI;
    public sealed class FrameRateView : Singleton<FrameRateView>
    {
        private int _frameCount = 0;
        private float _dt = 0.0f;

        public float FrameRate { get; private set; }

        [Tooltip("The number of frame rate updates per second")]
        public float UpdateRate = 4;

        public Text FrameRateLabel;

        private void Update()
        {
            _frameCount++;
            _dt += Time.deltaTime;
            // Averages over windows of about 1/UpdateRate seconds; frames and time restart together.
            if (_dt > 1.0 / UpdateRate)
            {
                this.FrameRate = _frameCount / _dt;
                // The 00 format pads to two digits: 7.2 shows as 07 and 59.6 as 60.
                this.FrameRateLabel.text = $"fps: {FrameRate:00}";
                _frameCount = 0;
                _dt = 0.0f;
            }
        }
    }
}
