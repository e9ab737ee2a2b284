// Stand-in for a camera vision server (CVS): its cameras (frames from the image files it is given, field values it stores and applies to them, a video clock for video-file cameras), the camera feed service and the auto tune, which moves the fields towards targets measured on the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using SkiaSharp;

namespace Servers
{
    sealed class CvsCamera
    {
        // The fields a camera has: default, least and greatest value. Rotate180 and Exclude are 0 or 1.
        static readonly Dictionary<string, (double Default, double Min, double Max)> FieldRanges = new Dictionary<string, (double, double, double)>(StringComparer.Ordinal)
        {
            ["ExposureTime"] = (10000, 10, 1000000),
            ["Gamma"] = (1, 0.1, 10),
            ["Gain"] = (1, 0.1, 16),
            ["Contrast"] = (1, 0, 5),
            ["Saturation"] = (1, 0, 5),
            ["GainR"] = (1, 0.1, 8),
            ["GainG"] = (1, 0.1, 8),
            ["GainB"] = (1, 0.1, 8),
            ["Rotate180"] = (0, 0, 1),
            ["Exclude"] = (0, 0, 1),
        };

        readonly object _lock = new object();
        readonly SKBitmap[] _frames;
        readonly Dictionary<string, double> _fields;
        readonly double _baseExposure;
        readonly DateTime _liveSince = DateTime.UtcNow;
        int _fieldsVersion;
        (int, int, int, int, int) _cachedKey;
        byte[] _cachedJpeg;
        bool _playing = true;
        double _position;
        DateTime _positionAt = DateTime.UtcNow;

        public string Id { get; }
        public string Type { get; }
        public int Width { get; }
        public int Height { get; }
        public int FrameRate { get; }
        public float[] Extrinsic { get; }
        public float[] Intrinsic { get; }
        public float[] Distortion { get; }
        public bool IsVideo => Type == "VideoFile";
        public int FrameCount => _frames.Length;

        public CvsCamera(CameraSettings settings, string[] framePaths)
        {
            Id = settings.Id;
            Type = settings.Type ?? "";
            _frames = framePaths.Select(Decode).ToArray();
            Width = settings.Width > 0 ? settings.Width : _frames.FirstOrDefault()?.Width ?? 640;
            Height = settings.Height > 0 ? settings.Height : _frames.FirstOrDefault()?.Height ?? 480;
            FrameRate = Math.Max(1, settings.FrameRate);
            Extrinsic = settings.Extrinsic?.Length == 16
                ? settings.Extrinsic
                : CameraGeometry.LookAt(CameraGeometry.ToVector(settings.Position), CameraGeometry.ToVector(settings.LookAt));
            Intrinsic = settings.Intrinsic?.Length == 9 ? settings.Intrinsic : CameraGeometry.Intrinsic(Width, Height, settings.VerticalFov);
            Distortion = settings.Distortion ?? new float[5];
            _fields = FieldRanges.ToDictionary(kv => kv.Key, kv => kv.Value.Default, StringComparer.Ordinal);
            foreach (var field in settings.Fields)
            {
                SetField(field.Key, field.Value);
            }
            _baseExposure = _fields["ExposureTime"];
        }

        static SKBitmap Decode(string path)
        {
            using var decoded = SKBitmap.Decode(path) ?? throw new InvalidOperationException($"{path} is not an image.");
            var rgba = new SKBitmap(decoded.Width, decoded.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(rgba))
            {
                canvas.DrawBitmap(decoded, 0, 0);
            }
            return rgba;
        }

        public CvsCameraInfo ToInfo()
        {
            var info = new CvsCameraInfo { Id = Id, Type = Type, Width = Width, Height = Height, FrameRate = FrameRate };
            info.Extrinsic.Add(Extrinsic);
            info.Intrinsic.Add(Intrinsic);
            info.DistortionCoefficients.Add(Distortion);
            return info;
        }

        // The whole image is uploaded, in camera pixels.
        public BoundInfo UploadedBounds => new BoundInfo
        {
            Center = new Vector3 { X = Width / 2f, Y = Height / 2f },
            Extents = new Vector3 { X = Width / 2f, Y = Height / 2f },
        };

        public bool IsExcluded => GetField("Exclude") != 0;

        public double GetField(string name)
        {
            lock (_lock)
            {
                if (name == null || !_fields.TryGetValue(name, out var value))
                {
                    throw new RpcException(new Status(StatusCode.NotFound, $"Camera {Id} has no field {name}."));
                }
                return value;
            }
        }

        // Stores the value within the field's range (a flag becomes 0 or 1) and returns what was stored.
        public double SetField(string name, double value)
        {
            if (name == null || !FieldRanges.TryGetValue(name, out var range))
            {
                throw new RpcException(new Status(StatusCode.NotFound, $"Camera {Id} has no field {name}."));
            }
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new RpcException(new Status(StatusCode.InvalidArgument, $"{value} is no value for {name}."));
            }
            var stored = range.Max == 1 && range.Min == 0 ? (value != 0 ? 1 : 0) : Math.Clamp(value, range.Min, range.Max);
            lock (_lock)
            {
                _fields[name] = stored;
                _fieldsVersion++;
            }
            return stored;
        }

        // ---- the video clock of a video-file camera, in seconds ----

        public double Duration => (double)_frames.Length / FrameRate;

        public double CurrentTime
        {
            get
            {
                lock (_lock)
                {
                    var time = _playing ? _position + (DateTime.UtcNow - _positionAt).TotalSeconds : _position;
                    return Math.Min(time, Duration);
                }
            }
        }

        public bool IsPaused
        {
            get
            {
                lock (_lock)
                {
                    return !_playing || CurrentTime >= Duration;
                }
            }
        }

        public void Play()
        {
            lock (_lock)
            {
                _position = CurrentTime >= Duration ? 0 : CurrentTime;
                _positionAt = DateTime.UtcNow;
                _playing = true;
            }
        }

        public void Pause()
        {
            lock (_lock)
            {
                _position = CurrentTime;
                _playing = false;
            }
        }

        public void Seek(double seconds)
        {
            lock (_lock)
            {
                _position = Math.Clamp(seconds, 0, Duration);
                _positionAt = DateTime.UtcNow;
            }
        }

        // Pauses on the frame after (or before) the one shown.
        public void Step(int frames)
        {
            lock (_lock)
            {
                var frame = Math.Clamp(FrameIndex() + frames, 0, Math.Max(0, _frames.Length - 1));
                _position = (double)frame / FrameRate;
                _playing = false;
            }
        }

        // The frame shown now: by the video clock for a video file, by the time since start for a live
        // camera, which shows its images over and over.
        int FrameIndex()
        {
            if (_frames.Length == 0)
            {
                return -1;
            }
            if (IsVideo)
            {
                return Math.Min((int)Math.Floor(CurrentTime * FrameRate + 1e-6), _frames.Length - 1);
            }
            return (int)((long)Math.Floor((DateTime.UtcNow - _liveSince).TotalSeconds * FrameRate) % _frames.Length);
        }

        // ---- frames ----

        // The frame shown now as a JPEG no larger than width x height (0 for the camera's own size), with
        // the fields applied.
        public byte[] Jpeg(int width, int height, int quality)
        {
            lock (_lock)
            {
                var index = FrameIndex();
                if (index < 0)
                {
                    throw new RpcException(new Status(StatusCode.FailedPrecondition, $"Camera {Id} has no frames."));
                }
                var source = _frames[index];
                var scale = width > 0 && height > 0 ? Math.Min(1.0, Math.Min((double)width / source.Width, (double)height / source.Height)) : 1.0;
                var w = Math.Max(1, (int)Math.Round(source.Width * scale));
                var h = Math.Max(1, (int)Math.Round(source.Height * scale));
                quality = quality <= 0 ? 75 : Math.Clamp(quality, 1, 100);
                var key = (index, w, h, quality, _fieldsVersion);
                if (_cachedJpeg == null || key != _cachedKey)
                {
                    using var image = Render(source, w, h);
                    using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
                    _cachedJpeg = data.ToArray();
                    _cachedKey = key;
                }
                return _cachedJpeg;
            }
        }

        // What the auto tune measures: the frame shown now, small, with the fields applied.
        public FrameStats Measure()
        {
            lock (_lock)
            {
                var index = FrameIndex();
                if (index < 0)
                {
                    throw new RpcException(new Status(StatusCode.FailedPrecondition, $"Camera {Id} has no frames."));
                }
                var source = _frames[index];
                var scale = Math.Min(1.0, 128.0 / source.Width);
                using var image = Render(source, Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale)));
                return FrameStats.Of(image.Bytes);
            }
        }

        SKBitmap Render(SKBitmap source, int width, int height)
        {
            var image = width == source.Width && height == source.Height
                ? source.Copy()
                : source.Resize(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul), new SKSamplingOptions(SKFilterMode.Linear));
            var pixels = image.Bytes;
            Apply(pixels);
            Marshal.Copy(pixels, 0, image.GetPixels(), pixels.Length);
            return image;
        }

        // Exposure and gains scale the light, gamma bends it, contrast spreads it about mid grey and
        // saturation about each pixel's luma; Rotate180 turns the image.
        void Apply(byte[] pixels)
        {
            var light = _fields["Gain"] * _fields["ExposureTime"] / _baseExposure;
            var gains = new[] { (float)(light * _fields["GainR"]), (float)(light * _fields["GainG"]), (float)(light * _fields["GainB"]) };
            var inverseGamma = (float)(1 / _fields["Gamma"]);
            var contrast = (float)_fields["Contrast"];
            var saturation = (float)_fields["Saturation"];
            var isIdentity = gains.All(g => g == 1) && inverseGamma == 1 && contrast == 1 && saturation == 1;
            var c = new float[3];
            for (int i = 0; !isIdentity && i < pixels.Length; i += 4)
            {
                for (int k = 0; k < 3; k++)
                {
                    var v = Math.Clamp(pixels[i + k] / 255f * gains[k], 0f, 1f);
                    c[k] = (MathF.Pow(v, inverseGamma) - 0.5f) * contrast + 0.5f;
                }
                var luma = 0.299f * c[0] + 0.587f * c[1] + 0.114f * c[2];
                for (int k = 0; k < 3; k++)
                {
                    pixels[i + k] = (byte)Math.Clamp((int)Math.Round((luma + (c[k] - luma) * saturation) * 255f), 0, 255);
                }
            }
            if (_fields["Rotate180"] != 0)
            {
                for (int a = 0, b = pixels.Length - 4; a < b; a += 4, b -= 4)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        (pixels[a + k], pixels[b + k]) = (pixels[b + k], pixels[a + k]);
                    }
                }
            }
        }
    }

    // Light measures of an RGBA image, 0 to 1.
    readonly struct FrameStats
    {
        public readonly double Luma, LumaStd, P95, R, G, B, Chroma;

        FrameStats(double luma, double lumaStd, double p95, double r, double g, double b, double chroma)
        {
            (Luma, LumaStd, P95, R, G, B, Chroma) = (luma, lumaStd, p95, r, g, b, chroma);
        }

        public static FrameStats Of(byte[] pixels)
        {
            var n = pixels.Length / 4;
            var lumas = new double[n];
            double r = 0, g = 0, b = 0, chroma = 0;
            for (int i = 0; i < n; i++)
            {
                double pr = pixels[4 * i] / 255.0, pg = pixels[4 * i + 1] / 255.0, pb = pixels[4 * i + 2] / 255.0;
                r += pr;
                g += pg;
                b += pb;
                chroma += Math.Max(pr, Math.Max(pg, pb)) - Math.Min(pr, Math.Min(pg, pb));
                lumas[i] = 0.299 * pr + 0.587 * pg + 0.114 * pb;
            }
            var mean = lumas.Average();
            var std = Math.Sqrt(lumas.Sum(l => (l - mean) * (l - mean)) / n);
            Array.Sort(lumas);
            return new FrameStats(mean, std, lumas[(int)(0.95 * (n - 1))], r / n, g / n, b / n, chroma / n);
        }
    }

    // One auto tune at a time per server: each step measures the cameras' frames and moves every enabled
    // field part of the way to its target, until all are within 5% of their targets or the steps run out.
    sealed class AutoTuner
    {
        static readonly double Tolerance = Math.Log(1.05);

        readonly object _lock = new object();
        readonly int _steps;
        readonly int _stepMs;
        AutoTuneProgress _state = new AutoTuneProgress { Mode = AutoTuneMode.Idle, Message = "No auto tune has run." };
        TaskCompletionSource _changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        CancellationTokenSource _run;

        public AutoTuner(int steps, int stepMs)
        {
            _steps = Math.Max(1, steps);
            _stepMs = Math.Max(0, stepMs);
        }

        public (AutoTuneProgress state, Task changed) Snapshot()
        {
            lock (_lock)
            {
                return (_state.Clone(), _changed.Task);
            }
        }

        public void Start(CvsCamera[] cameras, AutoTuneParameters parameters)
        {
            CancellationTokenSource run;
            lock (_lock)
            {
                if (_state.Mode == AutoTuneMode.Tuning)
                {
                    throw new RpcException(new Status(StatusCode.FailedPrecondition, "An auto tune is running; cancel it first."));
                }
                run = _run = new CancellationTokenSource();
                Publish(AutoTuneMode.Tuning, 0, $"Tuning {Names(cameras)}.");
            }
            Task.Run(() => RunAsync(cameras, parameters ?? new AutoTuneParameters(), run.Token));
        }

        public void Cancel()
        {
            lock (_lock)
            {
                if (_state.Mode == AutoTuneMode.Tuning)
                {
                    _run.Cancel();
                    Publish(AutoTuneMode.Idle, _state.Progress, "Auto tune cancelled.");
                }
            }
        }

        static string Names(IEnumerable<CvsCamera> cameras) => string.Join(", ", cameras.Select(c => c.Id));

        async Task RunAsync(CvsCamera[] cameras, AutoTuneParameters parameters, CancellationToken token)
        {
            try
            {
                for (int step = 1; step <= _steps; step++)
                {
                    await Task.Delay(_stepMs, token);
                    var worst = cameras.Select(c => Step(c, parameters)).DefaultIfEmpty(0).Max();
                    lock (_lock)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                        if (worst < Tolerance)
                        {
                            Publish(AutoTuneMode.Idle, 1, $"Auto tune of {Names(cameras)} done in {step} steps.");
                            return;
                        }
                        if (step == _steps)
                        {
                            Publish(AutoTuneMode.Idle, 1, $"Auto tune of {Names(cameras)} stopped after {step} steps, {Math.Exp(worst) - 1:P0} from its targets.");
                            return;
                        }
                        Publish(AutoTuneMode.Tuning, (double)step / _steps, $"Tuning {Names(cameras)}: step {step} of {_steps}.");
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (RpcException e)
            {
                lock (_lock)
                {
                    if (!token.IsCancellationRequested)
                    {
                        Publish(AutoTuneMode.Idle, _state.Progress, "Auto tune failed: " + e.Status.Detail);
                    }
                }
            }
        }

        // Moves each enabled field by the square root of the ratio it is off (at most a factor of 2) and
        // returns how far the farthest one was, as |log ratio|. Targets: 95% of the light below 0.9 (gain),
        // a mean luma of 0.45 (gamma), a luma spread of 0.2 (contrast), a colourfulness of 0.25
        // (saturation), and grey on average (the colour gains).
        static double Step(CvsCamera camera, AutoTuneParameters p)
        {
            var s = camera.Measure();
            double worst = 0;
            void Move(bool enabled, string field, double ratio)
            {
                if (!enabled || double.IsNaN(ratio) || ratio <= 0)
                {
                    return;
                }
                worst = Math.Max(worst, Math.Abs(Math.Log(ratio)));
                camera.SetField(field, camera.GetField(field) * Math.Clamp(Math.Sqrt(ratio), 0.5, 2));
            }
            Move(p.EnableGain, "Gain", 0.9 / Math.Max(s.P95, 0.01));
            Move(p.EnableGamma, "Gamma", s.Luma > 0.001 && s.Luma < 0.999 ? Math.Log(s.Luma) / Math.Log(0.45) : 1);
            Move(p.EnableContrast, "Contrast", 0.2 / Math.Max(s.LumaStd, 0.01));
            Move(p.EnableSaturation, "Saturation", 0.25 / Math.Max(s.Chroma, 0.01));
            Move(p.EnableGainR, "GainR", s.Luma / Math.Max(s.R, 0.01));
            Move(p.EnableGainG, "GainG", s.Luma / Math.Max(s.G, 0.01));
            Move(p.EnableGainB, "GainB", s.Luma / Math.Max(s.B, 0.01));
            return worst;
        }

        // Called under the lock.
        void Publish(AutoTuneMode mode, double progress, string message)
        {
            _state = new AutoTuneProgress { Mode = mode, Progress = progress, Message = message };
            var changed = _changed;
            _changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            changed.SetResult();
        }
    }

    sealed class CameraFeedServiceImpl : CameraFeedService.CameraFeedServiceBase
    {
        readonly CvsCamera[] _cameras;
        readonly AutoTuner _autoTuner;
        readonly CancellationToken _stopping;

        public CameraFeedServiceImpl(CvsCamera[] cameras, AutoTuner autoTuner, CancellationToken stopping)
        {
            _cameras = cameras;
            _autoTuner = autoTuner;
            _stopping = stopping;
        }

        CvsCamera Find(string id)
        {
            return _cameras.FirstOrDefault(c => c.Id == id) ?? throw new RpcException(new Status(StatusCode.NotFound, $"No camera {id}."));
        }

        CvsCamera FindVideo(string id)
        {
            var camera = Find(id);
            return camera.IsVideo ? camera : throw new RpcException(new Status(StatusCode.FailedPrecondition, $"Camera {id} is not a video file."));
        }

        static Task<Empty> Done() => Task.FromResult(new Empty());

        public override Task<CvsCameraInfoList> GetAvailableCameras(Empty request, ServerCallContext context)
        {
            var list = new CvsCameraInfoList();
            list.CameraInfos.Add(_cameras.Select(c => c.ToInfo()));
            return Task.FromResult(list);
        }

        // Frames at the rate asked for (at most the camera's), each the frame shown at that moment.
        public override async Task GetCameraFeed(CvsCameraFeedRequest request, IServerStreamWriter<CvsCameraFeedReply> responseStream, ServerCallContext context)
        {
            var camera = Find(request.CameraId);
            var rate = request.FrameRate > 0 ? Math.Min(request.FrameRate, camera.FrameRate) : camera.FrameRate;
            var interval = TimeSpan.FromSeconds(1.0 / rate);
            var sent = new Queue<DateTime>();
            using var ended = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken, _stopping);
            try
            {
                while (!ended.IsCancellationRequested)
                {
                    var now = DateTime.UtcNow;
                    var jpg = camera.Jpeg(request.Width, request.Height, request.JpgQuality);
                    sent.Enqueue(now);
                    while (now - sent.Peek() > TimeSpan.FromSeconds(1))
                    {
                        sent.Dequeue();
                    }
                    var actual = sent.Count > 1 ? (sent.Count - 1) / (now - sent.Peek()).TotalSeconds : 0;
                    await responseStream.WriteAsync(new CvsCameraFeedReply { Jpg = ByteString.CopyFrom(jpg), ActualFPS = (float)actual, UploadedBounds2D = camera.UploadedBounds });
                    var wait = interval - (DateTime.UtcNow - now);
                    if (wait > TimeSpan.Zero)
                    {
                        await Task.Delay(wait, ended.Token);
                    }
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is InvalidOperationException)
            {
            }
        }

        public override Task<Float64Message> GetFieldValue(GetCvsCameraField request, ServerCallContext context)
        {
            return Task.FromResult(new Float64Message { Value = Find(request.Id).GetField(request.FieldName) });
        }

        public override Task<Float64Message> SetFieldValue(SetCvsCameraField request, ServerCallContext context)
        {
            var value = Find(request.Id).SetField(request.FieldName, request.Value);
            Console.WriteLine($"{request.Id}.{request.FieldName} = {value}");
            return Task.FromResult(new Float64Message { Value = value });
        }

        public override Task<Empty> StartAutoTune(StartAutoTuneRequest request, ServerCallContext context)
        {
            var cameras = request.ApplyToAllCameras ? _cameras : request.CameraIds.Select(Find).Distinct().ToArray();
            if (cameras.Length == 0)
            {
                throw new RpcException(new Status(StatusCode.InvalidArgument, "No camera to tune."));
            }
            _autoTuner.Start(cameras, request.Parameters);
            return Done();
        }

        public override Task<Empty> CancelAutoTune(Empty request, ServerCallContext context)
        {
            _autoTuner.Cancel();
            return Done();
        }

        public override async Task GetAutoTuneProgress(Empty request, IServerStreamWriter<AutoTuneProgress> responseStream, ServerCallContext context)
        {
            using var ended = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken, _stopping);
            try
            {
                while (!ended.IsCancellationRequested)
                {
                    var (state, changed) = _autoTuner.Snapshot();
                    await responseStream.WriteAsync(state);
                    await changed.WaitAsync(ended.Token);
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is InvalidOperationException)
            {
            }
        }

        public override Task<BoolMessage> VideoControlGetIsPaused(CvsCameraIdRequest request, ServerCallContext context)
        {
            return Task.FromResult(new BoolMessage { Value = FindVideo(request.CameraId).IsPaused });
        }

        public override Task<Float64Message> VideoControlGetDuration(CvsCameraIdRequest request, ServerCallContext context)
        {
            return Task.FromResult(new Float64Message { Value = FindVideo(request.CameraId).Duration });
        }

        public override Task<Float64Message> VideoControlGetCurrentTime(CvsCameraIdRequest request, ServerCallContext context)
        {
            return Task.FromResult(new Float64Message { Value = FindVideo(request.CameraId).CurrentTime });
        }

        public override Task<Empty> VideoControlNextFrame(CvsCameraIdRequest request, ServerCallContext context)
        {
            FindVideo(request.CameraId).Step(1);
            return Done();
        }

        public override Task<Empty> VideoControlPrevFrame(CvsCameraIdRequest request, ServerCallContext context)
        {
            FindVideo(request.CameraId).Step(-1);
            return Done();
        }

        public override Task<Empty> VideoControlPause(CvsCameraIdRequest request, ServerCallContext context)
        {
            FindVideo(request.CameraId).Pause();
            return Done();
        }

        public override Task<Empty> VideoControlPlay(CvsCameraIdRequest request, ServerCallContext context)
        {
            FindVideo(request.CameraId).Play();
            return Done();
        }

        public override Task<Empty> VideoControlSeek(SetCvsCameraField request, ServerCallContext context)
        {
            FindVideo(request.Id).Seek(request.Value);
            return Done();
        }
    }
}
