using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using OBDALIO.GRPC.CVS;
using OBDALIO.Unity.SDK.Recorder;
using UnityEngine;
using Animation = OBDALIO.Unity.SDK.Recorder.Animation;

namespace OBDALIO.Unity.SDK.Playback
{
    /// <summary>
    /// Plays a take: time runs at the speed within the range, and each frame of the take whose
    /// time is reached is handed to the consumers as if the servers had sent it. Also reads
    /// recording files: a recording file holds the frames of a take, either as a sequence of
    /// length-prefixed binary FrameMessages (isGrpcBinary) or as text, one FrameMessage in
    /// protobuf JSON per line.
    /// </summary>
    public class PlaybackManager : Singleton<PlaybackManager>
    {
        private static readonly JsonParser Parser = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));

        private int _appliedIndex = -1;
        private double _minRange, _maxRange;
        private double _loadProgress;

        public bool _isPlaying;
        public bool _isPaused;

        /// <summary>
        /// The playback time, in seconds from the first frame of the take.
        /// </summary>
        public double _timeSeconds;

        /// <summary>
        /// When set, time wraps around the range; otherwise playback pauses at its end.
        /// </summary>
        public bool Loop = true;

        public double MinTime;
        public double MaxTime;

        /// <summary>
        /// The frames the last Load read, ordered by capture time.
        /// </summary>
        public List<FrameMessage> _messasges = new List<FrameMessage>();

        public string __file_name;
        public double __duration;

        public event EventHandler OnClipLoaded;

        public event EventHandler<(Animation, Animation)> OnAnimationChanged;

        /// <summary>
        /// Seconds of the take per second; negative plays backward.
        /// </summary>
        public double speed { get; set; } = 1;

        public double MinRange
        {
            get => _minRange;
            set => _minRange = Math.Min(Math.Max(value, MinTime), MaxTime);
        }

        public double MaxRange
        {
            get => _maxRange;
            set => _maxRange = Math.Min(Math.Max(value, MinTime), MaxTime);
        }

        public Animation CurrentAnimation { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// Reads the frames of the files into _messasges. The frames of file i are placed by
        /// sources[i] when there is one; the frames of all files are then ordered by capture time.
        /// On an error the token source is cancelled, so the caller stops as on a cancel.
        /// </summary>
        public IEnumerator Load(FileStream[] files, CancellationTokenSource cts, Action<string, float> onProgress, IKeyframeSource[] sources, bool isGrpcBinary)
        {
            _messasges = new List<FrameMessage>();
            cts = cts ?? new CancellationTokenSource();
            if (files == null || files.Length == 0 || files.Any(f => f == null))
            {
                this.LogError("Cannot load: no recording file was given.");
                cts.Cancel();
                yield break;
            }

            var names = string.Join(", ", files.Select(f => f.Name));
            var token = cts.Token;
            _loadProgress = 0;
            var task = Task.Run(() => ReadFrames(files, sources, isGrpcBinary, token), token);
            while (!task.IsCompleted)
            {
                onProgress?.Invoke("Parsing keyframes", (float)_loadProgress);
                yield return null;
            }

            if (token.IsCancellationRequested)
            {
                this.Log($"Loading {names} was cancelled.");
                yield break;
            }
            if (task.IsFaulted)
            {
                this.LogError($"Could not load {names}: {task.Exception.InnerException?.Message}");
                cts.Cancel();
                yield break;
            }

            _messasges = task.Result;
            FileName = __file_name = files[0].Name;
            __duration = _messasges.Count > 0 ? _messasges[_messasges.Count - 1].CaptureTime - _messasges[0].CaptureTime : 0;
            this.Log($"Loaded {_messasges.Count} frames ({__duration:N2} s) from {names}.");
            onProgress?.Invoke($"Loaded {_messasges.Count} frames", 1f);
        }

        /// <summary>
        /// Plays the take from its start.
        /// </summary>
        public void Play(Animation animation, bool loop)
        {
            if (animation == null)
            {
                this.LogError("Cannot play no animation.");
                return;
            }

            var previous = CurrentAnimation;
            CurrentAnimation = animation;
            Loop = loop;
            FileName = __file_name = animation.Name;
            var keyframes = animation.PlaybackKeyeframes;
            MinTime = 0;
            MaxTime = keyframes.Count > 0 ? keyframes[keyframes.Count - 1].Time : 0;
            __duration = MaxTime - MinTime;
            _minRange = MinTime;
            _maxRange = MaxTime;
            _timeSeconds = MinTime;
            _appliedIndex = -1;
            _isPlaying = true;
            _isPaused = false;

            if (previous != animation)
            {
                OnAnimationChanged?.Invoke(this, (previous, animation));
            }
            OnClipLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool Pause()
        {
            if (!_isPlaying)
            {
                return false;
            }
            _isPaused = true;
            return true;
        }

        public bool Resume()
        {
            if (!_isPlaying)
            {
                return false;
            }
            _isPaused = false;
            return true;
        }

        /// <summary>
        /// Ends the playback; the take is no longer current.
        /// </summary>
        public bool Stop()
        {
            var previous = CurrentAnimation;
            var wasPlaying = _isPlaying;
            _isPlaying = false;
            _isPaused = false;
            _timeSeconds = MinTime;
            _appliedIndex = -1;
            CurrentAnimation = null;
            if (previous != null)
            {
                OnAnimationChanged?.Invoke(this, (previous, null));
            }
            return wasPlaying;
        }

        public bool Seek(double time)
        {
            if (!_isPlaying)
            {
                return false;
            }
            _timeSeconds = Math.Min(Math.Max(time, MinTime), MaxTime);
            ApplyKeyframe();
            return true;
        }

        /// <summary>
        /// Pauses on the frame after the current one (the last stays the last).
        /// </summary>
        public bool NextFrame()
        {
            return Step(1);
        }

        public bool PrevFrame()
        {
            return Step(-1);
        }

        public void Update()
        {
            if (!_isPlaying || CurrentAnimation == null)
            {
                return;
            }

            if (!_isPaused)
            {
                _timeSeconds += Time.deltaTime * speed;
                if (_timeSeconds > _maxRange || _timeSeconds < _minRange)
                {
                    var isPastEnd = _timeSeconds > _maxRange;
                    if (Loop)
                    {
                        _timeSeconds = isPastEnd ? _minRange : _maxRange;
                    }
                    else
                    {
                        _timeSeconds = isPastEnd ? _maxRange : _minRange;
                        _isPaused = true;
                    }
                }
            }
            ApplyKeyframe();
        }

        private bool Step(int direction)
        {
            if (!_isPlaying || CurrentAnimation == null || CurrentAnimation.PlaybackKeyeframes.Count == 0)
            {
                return false;
            }
            var keyframes = CurrentAnimation.PlaybackKeyeframes;
            _isPaused = true;
            var index = Math.Min(Math.Max(IndexAt(_timeSeconds) + direction, 0), keyframes.Count - 1);
            _timeSeconds = Math.Min(Math.Max(keyframes[index].Time, MinTime), MaxTime);
            ApplyKeyframe();
            return true;
        }

        // The last frame whose time is not after the given one; the first frame before it.
        private int IndexAt(double time)
        {
            var keyframes = CurrentAnimation.PlaybackKeyeframes;
            int low = 0, high = keyframes.Count - 1, index = 0;
            while (low <= high)
            {
                var middle = (low + high) / 2;
                if (keyframes[middle].Time <= time)
                {
                    index = middle;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return index;
        }

        private void ApplyKeyframe()
        {
            if (CurrentAnimation == null || CurrentAnimation.PlaybackKeyeframes.Count == 0)
            {
                return;
            }
            var index = IndexAt(_timeSeconds);
            if (index == _appliedIndex)
            {
                return;
            }
            _appliedIndex = index;

            var keyframe = CurrentAnimation.PlaybackKeyeframes[index];
            var skeletonConsumer = SkeletonConsumer.Instance;
            if (skeletonConsumer)
            {
                foreach (var skeleton in keyframe.Skeletons)
                {
                    skeletonConsumer.OnSkeleton(skeleton);
                }
            }
            var objectDetectionConsumer = ObjectDetectionConsumer.Instance;
            if (objectDetectionConsumer)
            {
                foreach (var detection in keyframe.ObjectDetections)
                {
                    objectDetectionConsumer.OnObjectDetected(detection);
                }
            }
        }

        private List<FrameMessage> ReadFrames(FileStream[] files, IKeyframeSource[] sources, bool isGrpcBinary, CancellationToken token)
        {
            var total = Math.Max(1L, files.Sum(f => f.Length));
            long done = 0;
            var frames = new List<FrameMessage>();
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                var source = sources != null && i < sources.Length ? sources[i] : null;
                var start = done;
                foreach (var frame in ReadFrames(file, isGrpcBinary))
                {
                    token.ThrowIfCancellationRequested();
                    if (source != null)
                    {
                        Place(frame, source);
                    }
                    frames.Add(frame);
                    _loadProgress = (start + file.Position) / (double)total;
                }
                done += file.Length;
            }
            return frames.OrderBy(f => f.CaptureTime).ToList();
        }

        private static IEnumerable<FrameMessage> ReadFrames(FileStream file, bool isGrpcBinary)
        {
            if (isGrpcBinary)
            {
                while (file.Position < file.Length)
                {
                    yield return FrameMessage.Parser.ParseDelimitedFrom(file);
                }
                yield break;
            }

            using (var reader = new StreamReader(file, leaveOpen: true))
            {
                string line;
                var number = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    number++;
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }
                    FrameMessage frame;
                    try
                    {
                        frame = Parser.Parse<FrameMessage>(line);
                    }
                    catch (Exception e) when (e is InvalidProtocolBufferException || e is IOException)
                    {
                        throw new InvalidDataException($"line {number} of {file.Name} is no frame: {e.Message}", e);
                    }
                    yield return frame;
                }
            }
        }

        private static void Place(FrameMessage frame, IKeyframeSource source)
        {
            frame.CaptureTime = source.Offset(frame.CaptureTime);
            foreach (var skeleton in frame.SkeletonFrame)
            {
                skeleton.Id = source.Prefix + skeleton.Id;
                skeleton.CaptureTime = source.Offset(skeleton.CaptureTime);
                var positions = source.Transform(skeleton.Positions.Select(p => p.ToUnity()).ToArray());
                skeleton.Positions.Clear();
                skeleton.Positions.AddRange(positions.Select(p => p.ToCore()));
            }
            foreach (var detection in frame.ObjectDetectionFrame)
            {
                detection.CaptureTime = source.Offset(detection.CaptureTime);
                foreach (var marker in detection.Markers)
                {
                    marker.Id = source.Prefix + marker.Id;
                    if (!string.IsNullOrEmpty(marker.SkeletonId))
                    {
                        marker.SkeletonId = source.Prefix + marker.SkeletonId;
                    }
                    if (marker.Position != null)
                    {
                        marker.Position = source.Transform(marker.Position.ToUnity()).ToCore();
                    }
                }
                foreach (var item in detection.Items)
                {
                    item.Id = source.Prefix + item.Id;
                    if (item.Position != null)
                    {
                        item.Position = source.Transform(item.Position.ToUnity()).ToCore();
                    }
                }
            }
        }
    }
}
