// Stand-in for the Unity engine (UnityEngine.Video): a video player keeping url, time and frame state, decoding nothing; only the members the project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        // What the host says a url's clip is (size, frame rate, frame count): nothing is decoded.
        internal static readonly Dictionary<string, (uint Width, uint Height, float FrameRate, ulong FrameCount)> ClipInfo =
            new Dictionary<string, (uint, uint, float, ulong)>();

        private double _time;
        private bool _prepareDue;
        private bool _seekDue;

        public event EventHandler prepareCompleted;

        public event EventHandler seekCompleted;

        public string url { get; set; }

        public RenderTexture targetTexture { get; set; }

        public bool isPrepared { get; private set; }

        public bool isPlaying { get; private set; }

        public uint width { get; private set; }

        public uint height { get; private set; }

        public float frameRate { get; private set; }

        public ulong frameCount { get; private set; }

        public double length => frameRate > 0f ? frameCount / (double)frameRate : 0d;

        public double time
        {
            get => _time;
            set
            {
                _time = Math.Max(0d, length > 0d ? Math.Min(value, length) : value);
                _seekDue = true;
            }
        }

        public long frame
        {
            get => frameRate > 0f ? (long)Math.Floor(_time * frameRate + 1e-6) : 0L;
            set => time = frameRate > 0f ? value / (double)frameRate : 0d;
        }

        // Prepared with the host's clip info for the url; prepareCompleted is raised at the end of the frame.
        public void Prepare()
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            // A url not in ClipInfo still leaves the player prepared with zero size, rate and
            // frame count, where Unity reports an error and stays unprepared.
            ClipInfo.TryGetValue(url, out var info);
            width = info.Width;
            height = info.Height;
            frameRate = info.FrameRate;
            frameCount = info.FrameCount;
            isPrepared = true;
            _prepareDue = true;
        }

        public void Play()
        {
            if (!isPrepared)
            {
                Prepare();
            }
            isPlaying = isPrepared;
        }

        public void Pause() => isPlaying = false;

        internal static void AdvanceAll(float deltaTime)
        {
            foreach (var player in FindAll<VideoPlayer>(false))
            {
                player.Advance(deltaTime);
            }
        }

        private void Advance(float deltaTime)
        {
            if (isPlaying && enabled)
            {
                _time += deltaTime;
                // Reaching the end always stops playback here, with no looping and no
                // loopPointReached event as Unity raises.
                if (length > 0d && _time >= length)
                {
                    _time = length;
                    isPlaying = false;
                }
            }
            if (_prepareDue)
            {
                _prepareDue = false;
                prepareCompleted?.Invoke(this);
            }
            if (_seekDue)
            {
                _seekDue = false;
                seekCompleted?.Invoke(this);
            }
        }
    }
}
