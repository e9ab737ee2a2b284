using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using OBDALIO.GRPC.CVS;
using UnityEngine;

namespace OBDALIO.Unity.SDK.Recorder
{
    /// <summary>
    /// A take: the frames captured (skeletons and object detections, as the servers sent them) and
    /// the curves of the transforms that showed them (characters' bones, tracked items).
    /// </summary>
    public class Animation
    {
        private string _name;
        private readonly List<FrameMessage> _frames;
        private readonly List<PlaybackKeyframe> _keyframes;
        private readonly List<ObjectDetectionReply> _objectDetections;

        public Animation(string name)
        {
            _name = name;
            _frames = new List<FrameMessage>();
            _keyframes = new List<PlaybackKeyframe>();
            _objectDetections = new List<ObjectDetectionReply>();
        }

        public Animation(string name, IEnumerable<FrameMessage> frames) : this(name)
        {
            foreach (var frame in frames)
            {
                AddFrame(frame);
            }
        }

        // A derived animation (interpolated, reduced) shares the frames of its source.
        private Animation(Animation source)
        {
            _name = source._name;
            _frames = source._frames;
            _keyframes = source._keyframes;
            _objectDetections = source._objectDetections;
            ServerStartTimestamp = source.ServerStartTimestamp;
        }

        public event EventHandler NameChanged;

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }
                _name = value;
                NameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Seconds from the first frame to the last frame or curve key, whichever is later.
        /// </summary>
        public double Duration => Math.Max(_keyframes.Count > 0 ? _keyframes[_keyframes.Count - 1].Time : 0, CurvesEndTime);

        /// <summary>
        /// The capture time of the first frame, in the servers' clock (seconds).
        /// </summary>
        public double ServerStartTimestamp { get; set; }

        public IDictionary<string, object> MetaData { get; } = new ConcurrentDictionary<string, object>();

        public Dictionary<Transform, AnimationCurve> AnimationCurves { get; } = new Dictionary<Transform, AnimationCurve>();

        public IDictionary<string, AnimationCurve> AnimationCurvesByItemId { get; } = new Dictionary<string, AnimationCurve>();

        /// <summary>
        /// Per person, the curves of its character's bones indexed by (int)HumanBodyBones; null for
        /// a bone the character lacks.
        /// </summary>
        public IDictionary<string, AnimationCurve[]> AnimationCurvesByPersonId { get; } = new Dictionary<string, AnimationCurve[]>();

        public IList<FrameMessage> Frames => _frames.AsReadOnly();

        public IEnumerable<Skeleton> Skeletons => _keyframes.SelectMany(k => k.Skeletons);

        public IList<ObjectDetectionReply> ObjectDetections => _objectDetections.AsReadOnly();

        /// <summary>
        /// The frames in the order they came, each with its time from the first one.
        /// </summary>
        public IReadOnlyList<PlaybackKeyframe> PlaybackKeyeframes => _keyframes;

        private double CurvesEndTime => AnimationCurves.Count == 0 ? 0 : AnimationCurves.Values.Max(c => c.EndTime);

        public void AddFrame(FrameMessage frame)
        {
            if (_frames.Count == 0)
            {
                ServerStartTimestamp = frame.CaptureTime;
            }
            _frames.Add(frame);
            _keyframes.Add(new PlaybackKeyframe(frame.CaptureTime - ServerStartTimestamp, frame));
            _objectDetections.AddRange(frame.ObjectDetectionFrame);
        }

        /// <summary>
        /// Adds a skeleton to the frame of its capture time, a new frame when the last one is of
        /// another time.
        /// </summary>
        public void AddSkeleton(SkeletonReply reply)
        {
            var keyframe = GetLastKeyframe(reply.CaptureTime);
            keyframe.Frame.SkeletonFrame.Add(reply);
            keyframe.Add(new Skeleton(reply));
        }

        public void AddObjectDetection(ObjectDetectionReply reply)
        {
            var keyframe = GetLastKeyframe(reply.CaptureTime);
            keyframe.Frame.ObjectDetectionFrame.Add(reply);
            _objectDetections.Add(reply);
        }

        /// <summary>
        /// The take with every curve sampled at the frame rate over the same span, from 0 to the
        /// end of the latest curve, so all curves have the same number of keys.
        /// </summary>
        public Animation Interpolate(int frameRate, Action<float> onProgress = null)
        {
            var endTime = CurvesEndTime;
            return Derive(curve => curve.Interpolate(frameRate, endTime), onProgress);
        }

        public Animation Reduce(Action<float> onProgress)
        {
            return Derive(curve => curve.Reduce(), onProgress);
        }

        private Animation Derive(Func<AnimationCurve, AnimationCurve> derive, Action<float> onProgress)
        {
            var result = new Animation(this);
            var derived = new Dictionary<AnimationCurve, AnimationCurve>();
            var index = 0;
            foreach (var pair in AnimationCurves)
            {
                var curve = derive(pair.Value);
                derived[pair.Value] = curve;
                result.AnimationCurves.Add(pair.Key, curve);
                onProgress?.Invoke(++index / (float)AnimationCurves.Count);
            }

            AnimationCurve get(AnimationCurve curve) => curve == null ? null : derived.TryGetValue(curve, out var d) ? d : derive(curve);
            foreach (var pair in AnimationCurvesByItemId)
            {
                result.AnimationCurvesByItemId.Add(pair.Key, get(pair.Value));
            }
            foreach (var pair in AnimationCurvesByPersonId)
            {
                result.AnimationCurvesByPersonId.Add(pair.Key, pair.Value.Select(get).ToArray());
            }
            onProgress?.Invoke(1f);
            return result;
        }

        private PlaybackKeyframe GetLastKeyframe(double captureTime)
        {
            if (_keyframes.Count == 0 || _keyframes[_keyframes.Count - 1].Frame.CaptureTime != captureTime)
            {
                AddFrame(new FrameMessage { CaptureTime = captureTime });
            }
            return _keyframes[_keyframes.Count - 1];
        }
    }

    /// <summary>
    /// One frame of a take as playback shows it: its time from the first frame, and the skeletons
    /// and detections captured then. The skeletons are made once, so a change to one (an entity's
    /// new name, filtered positions) shows when the frame is played again.
    /// </summary>
    public class PlaybackKeyframe
    {
        private readonly List<Skeleton> _skeletons;

        public PlaybackKeyframe(double time, FrameMessage frame)
        {
            Time = time;
            Frame = frame;
            _skeletons = frame.SkeletonFrame.Select(s => new Skeleton(s)).ToList();
        }

        /// <summary>
        /// Seconds from the first frame of the take.
        /// </summary>
        public double Time { get; }

        public FrameMessage Frame { get; }

        public IReadOnlyList<Skeleton> Skeletons => _skeletons;

        public IList<ObjectDetectionReply> ObjectDetections => Frame.ObjectDetectionFrame;

        internal void Add(Skeleton skeleton)
        {
            _skeletons.Add(skeleton);
        }
    }
}
