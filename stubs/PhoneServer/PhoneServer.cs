// Stand-in for a phone (its camera and clock services): registers as a phone, keeps its camera settings and clock from what it is told, records into, lists, serves and deletes the files of a folder it is given (each recording a text file that describes what was recorded), and streams the JPEG files of a frames folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.DGS;
using OBDALIO.GRPC.OMS;

namespace Servers
{
    // PhoneServer --folder <videos> [--frames <jpg folder>] [--name Phone] [--id <name>] [--address 127.0.0.1] [--port 0]
    //             [--oms-address 127.0.0.1] [--discovery-port 60666] [--platform Android] [--mac <hex>]
    //             [--clock-skew <seconds>] [--max-width 3840] [--max-height 2160] [--max-frame-rate 60] [--parent <pid>]
    // --clock-skew is how far the phone's clock is ahead of this machine's; with --parent it exits when that process does.
    static class PhoneServer
    {
        // The values of the application's PlatformType, by name.
        static readonly string[] Platforms = { "Unknown", "Android", "AndroidARCore", "AndroidDebug", "WindowsEditor", "WindowsPlayer", "MacOSPlayer", "iOSARKit", "PicoHeadset" };

        static int Main(string[] args)
        {
            string Option(string name, string fallback) => ServerProcess.Option(args, name, fallback);
            int Int(string name, int fallback) => int.Parse(Option(name, fallback.ToString()), CultureInfo.InvariantCulture);

            var folder = Option("--folder", null);
            if (folder == null)
            {
                Console.Error.WriteLine("PhoneServer needs --folder <videos>.");
                return 2;
            }
            Directory.CreateDirectory(folder);
            var name = Option("--name", "Phone");
            var address = Option("--address", "127.0.0.1");
            var platform = Array.IndexOf(Platforms, Option("--platform", "Android"));
            if (platform < 0)
            {
                Console.Error.WriteLine($"--platform is one of {string.Join(", ", Platforms)}.");
                return 2;
            }

            var stopping = new CancellationTokenSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopping.Cancel(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stopping.Cancel();

            var clock = new PhoneClock(double.Parse(Option("--clock-skew", "0"), CultureInfo.InvariantCulture));
            var camera = new PhoneCameraService(folder, Option("--frames", null), clock, Int("--max-width", 3840), Int("--max-height", 2160), Int("--max-frame-rate", 60));
            var server = new Server
            {
                Services = { CameraService.BindService(camera), UnityService.BindService(new PhoneClockService(clock)) },
                Ports = { new ServerPort(address, Int("--port", 0), ServerCredentials.Insecure) },
            };
            server.Start();
            var port = server.Ports.First().BoundPort;
            Console.WriteLine($"Phone {name} on {address}:{port}, videos in {Path.GetFullPath(folder)}.");

            var component = new ComponentDescriptor
            {
                Id = Option("--id", name),
                Name = name,
                Ip = address,
                Port = port,
                MacAddress = Option("--mac", ""),
                PlatformId = platform,
                Type = ComponentType.Phone,
                Services = { "CameraService", "UnityService" },
            };
            Registration.WatchParent(Option("--parent", null), stopping);
            var discovery = new IPEndPoint(IPAddress.Parse(Option("--oms-address", "127.0.0.1")), Int("--discovery-port", 60666));
            var registration = Registration.KeepRegisteredAsync(component, discovery, stopping.Token);

            stopping.Token.WaitHandle.WaitOne();
            registration.Wait(2000);
            server.KillAsync().Wait();
            return 0;
        }
    }

    // The phone's clock: seconds since the Unix epoch, the skew it runs ahead by, and the offset it was told to add.
    sealed class PhoneClock
    {
        static readonly long s_StartTicks = Stopwatch.GetTimestamp();
        static readonly double s_StartSeconds = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        readonly double _skew;
        double _offset;

        public PhoneClock(double skew) => _skew = skew;

        public double Offset
        {
            get => Volatile.Read(ref _offset);
            set => Volatile.Write(ref _offset, value);
        }

        public double Now => s_StartSeconds + (double)(Stopwatch.GetTimestamp() - s_StartTicks) / Stopwatch.Frequency + _skew + Offset;
    }

    sealed class PhoneClockService : UnityService.UnityServiceBase
    {
        readonly PhoneClock _clock;

        public PhoneClockService(PhoneClock clock) => _clock = clock;

        public override Task<Float64Message> GetPyTime(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new Float64Message { Value = _clock.Now });
        }

        public override Task<Empty> SetPyTimeOffset(Float64Message request, ServerCallContext context)
        {
            if (double.IsNaN(request.Value) || double.IsInfinity(request.Value))
            {
                throw new RpcException(new Status(StatusCode.InvalidArgument, "The offset must be a finite number of seconds."));
            }
            _clock.Offset = request.Value;
            return Task.FromResult(new Empty());
        }
    }

    // The camera: settings as last set, at most one recording (prepared by StartRecording, running from StartMediaRecoder
    // until StopRecording or its maximum duration), and the folder's files.
    sealed class PhoneCameraService : CameraService.CameraServiceBase
    {
        const string BitRateField = "VideoEncodingBitRate";
        const int DefaultFrameRate = 30;

        sealed class Take
        {
            public string FileName, CameraId;
            public int Width, Height, FrameRate, MaxDurationMs;
            public string Settings;
            public double Start = double.NaN;
            public Timer Limit;
            public bool IsRecording => !double.IsNaN(Start);
        }

        readonly object _lock = new object();
        readonly string _folder, _frames;
        readonly PhoneClock _clock;
        readonly int _maxWidth, _maxHeight, _maxFrameRate;
        readonly Dictionary<string, int> _recorderFields = new Dictionary<string, int>();
        bool _autoExposure = true;
        long _exposureNs;
        int _sensitivity;
        Take _take;

        public PhoneCameraService(string folder, string frames, PhoneClock clock, int maxWidth, int maxHeight, int maxFrameRate)
        {
            _folder = folder;
            _frames = frames;
            _clock = clock;
            _maxWidth = maxWidth;
            _maxHeight = maxHeight;
            _maxFrameRate = maxFrameRate;
        }

        static RpcException Error(StatusCode code, string message) => new RpcException(new Status(code, message));

        static Task<Empty> Done() => Task.FromResult(new Empty());

        // ---- settings ----

        public override Task<Empty> SetAutoExposureEnabled(BoolMessage request, ServerCallContext context)
        {
            lock (_lock) _autoExposure = request.Value;
            return Done();
        }

        public override Task<Empty> SetSensorExposureTime(Int64Message request, ServerCallContext context)
        {
            if (request.Value <= 0)
            {
                throw Error(StatusCode.InvalidArgument, "The exposure time must be a positive number of nanoseconds.");
            }
            lock (_lock) _exposureNs = request.Value;
            return Done();
        }

        public override Task<Empty> SetSensorSensitivity(Int32Message request, ServerCallContext context)
        {
            if (request.Value <= 0)
            {
                throw Error(StatusCode.InvalidArgument, "The sensitivity must be a positive ISO value.");
            }
            lock (_lock) _sensitivity = request.Value;
            return Done();
        }

        // The one field the recorder knows: the video bit rate, a 32-bit integer in the sender's byte order.
        public override Task<Empty> SetRecorderField(SetRecorderFieldRequest request, ServerCallContext context)
        {
            if (request.FieldName != BitRateField)
            {
                throw Error(StatusCode.InvalidArgument, $"Unknown recorder field '{request.FieldName}'.");
            }
            if (request.Value.Length != 4 || BitConverter.ToInt32(request.Value.ToByteArray(), 0) <= 0)
            {
                throw Error(StatusCode.InvalidArgument, $"{BitRateField} must be a positive 32-bit integer.");
            }
            lock (_lock) _recorderFields[request.FieldName] = BitConverter.ToInt32(request.Value.ToByteArray(), 0);
            return Done();
        }

        // Manual exposure and sensitivity count only while auto exposure is off.
        string Settings()
        {
            var bitRate = _recorderFields.TryGetValue(BitRateField, out var b) ? b.ToString(CultureInfo.InvariantCulture) : "default";
            var exposure = _autoExposure || _exposureNs == 0 ? "auto" : _exposureNs.ToString(CultureInfo.InvariantCulture);
            var iso = _autoExposure || _sensitivity == 0 ? "auto" : _sensitivity.ToString(CultureInfo.InvariantCulture);
            return $"bit-rate: {bitRate}\nauto-exposure: {(_autoExposure ? "true" : "false")}\nexposure-ns: {exposure}\niso: {iso}\n";
        }

        // ---- recording ----

        public override Task<BoolMessage> GetIsRecording(Empty request, ServerCallContext context)
        {
            lock (_lock) return Task.FromResult(new BoolMessage { Value = _take?.IsRecording == true });
        }

        public override Task<BoolMessage> GetIsRecordingReady(Empty request, ServerCallContext context)
        {
            lock (_lock) return Task.FromResult(new BoolMessage { Value = _take != null && !_take.IsRecording });
        }

        // Prepares a recording. The file takes the given name (a bare file name; .mp4 when it has no extension), or one
        // from the clock when none is given, and a number when a file of that name exists; the reply names the file.
        public override Task<StartRecordingReply> StartRecording(StartRecordingRequest request, ServerCallContext context)
        {
            var cameraId = string.IsNullOrEmpty(request.CameraId) ? "0" : request.CameraId;
            if (cameraId != "0")
            {
                throw Error(StatusCode.NotFound, $"There is no camera '{cameraId}'; the phone has camera 0.");
            }
            int width = _maxWidth, height = _maxHeight, frameRate = _maxFrameRate;
            if (!request.UseBestSetting)
            {
                width = request.Width;
                height = request.Height;
                frameRate = request.FrameRate > 0 ? request.FrameRate : DefaultFrameRate;
                if (width <= 0 || height <= 0)
                {
                    throw Error(StatusCode.InvalidArgument, $"No video size given ({width}x{height}).");
                }
                if (width > _maxWidth || height > _maxHeight || frameRate > _maxFrameRate)
                {
                    throw Error(StatusCode.InvalidArgument, $"{width}x{height}@{frameRate} is beyond the camera's {_maxWidth}x{_maxHeight}@{_maxFrameRate}.");
                }
            }
            if (request.MaxDuration < 0)
            {
                throw Error(StatusCode.InvalidArgument, "The maximum duration must not be negative.");
            }

            var name = request.FileName.Trim();
            if (name.Length == 0)
            {
                name = "VID_" + DateTime.UnixEpoch.AddSeconds(_clock.Now).ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            }
            if (name != Path.GetFileName(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == "..")
            {
                throw Error(StatusCode.InvalidArgument, $"'{request.FileName}' is not a file name.");
            }
            if (Path.GetExtension(name).Length == 0)
            {
                name += ".mp4";
            }

            lock (_lock)
            {
                if (_take != null)
                {
                    throw Error(StatusCode.FailedPrecondition, _take.IsRecording ? "The phone is recording." : "A recording is prepared already.");
                }
                var fileName = name;
                for (int i = 1; File.Exists(Path.Combine(_folder, fileName)); i++)
                {
                    fileName = Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name);
                }
                _take = new Take { FileName = fileName, CameraId = cameraId, Width = width, Height = height, FrameRate = frameRate, MaxDurationMs = request.MaxDuration };
                Console.WriteLine($"Prepared {fileName}: {width}x{height}@{frameRate}.");
                return Task.FromResult(new StartRecordingReply { FileName = fileName });
            }
        }

        // Starts the prepared recording at StartTime on the phone's clock, or now when that has passed.
        public override Task<Empty> StartMediaRecoder(StartMediaRecoderRequest request, ServerCallContext context)
        {
            lock (_lock)
            {
                var take = _take;
                if (take == null || take.IsRecording)
                {
                    throw Error(StatusCode.FailedPrecondition, take == null ? "No recording is prepared." : "The phone is recording.");
                }
                var now = _clock.Now;
                take.Start = Math.Max(request.StartTime, now);
                take.Settings = Settings();
                Write(take, double.NaN);
                if (take.MaxDurationMs > 0)
                {
                    var due = TimeSpan.FromSeconds(take.Start - now) + TimeSpan.FromMilliseconds(take.MaxDurationMs);
                    take.Limit = new Timer(_ => Finish(take, take.Start + take.MaxDurationMs / 1000.0), null, due, Timeout.InfiniteTimeSpan);
                }
                Console.WriteLine($"Recording {take.FileName} from {take.Start:F6}.");
            }
            return Done();
        }

        // Ends the recording, or drops a prepared one; with neither it does nothing.
        public override Task<Empty> StopRecording(Empty request, ServerCallContext context)
        {
            lock (_lock)
            {
                var take = _take;
                if (take != null)
                {
                    Finish(take, _clock.Now);
                }
            }
            return Done();
        }

        void Finish(Take take, double stop)
        {
            lock (_lock)
            {
                if (_take != take)
                {
                    return;
                }
                _take = null;
                take.Limit?.Dispose();
                if (take.IsRecording)
                {
                    Write(take, Math.Max(stop, take.Start));
                    Console.WriteLine($"Recorded {take.FileName}.");
                }
            }
        }

        // The recording's file: what was recorded, how, and from when to when on the phone's clock (no stop while it runs).
        void Write(Take take, double stop)
        {
            var text = new StringBuilder("stand-in phone video\n");
            text.Append($"file: {take.FileName}\ncamera: {take.CameraId}\nsize: {take.Width}x{take.Height}\nframe-rate: {take.FrameRate}\n");
            text.Append($"max-duration-ms: {take.MaxDurationMs}\n{take.Settings}");
            text.Append(string.Create(CultureInfo.InvariantCulture, $"start: {take.Start:F6}\n"));
            if (!double.IsNaN(stop))
            {
                var frames = (long)Math.Floor((stop - take.Start) * take.FrameRate);
                text.Append(string.Create(CultureInfo.InvariantCulture, $"stop: {stop:F6}\nframes: {frames}\n"));
            }
            File.WriteAllText(Path.Combine(_folder, take.FileName), text.ToString());
        }

        // ---- files ----

        public override Task<VideoFileList> GetAllVideoFiles(Empty request, ServerCallContext context)
        {
            var list = new VideoFileList();
            list.FileNames.Add(Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            return Task.FromResult(list);
        }

        // The path of a finished file of the folder, by its bare name.
        string Existing(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName != Path.GetFileName(fileName) || fileName == "." || fileName == "..")
            {
                throw Error(StatusCode.InvalidArgument, $"'{fileName}' is not a file name.");
            }
            var path = Path.Combine(_folder, fileName);
            if (!File.Exists(path))
            {
                throw Error(StatusCode.NotFound, $"There is no video '{fileName}'.");
            }
            if (_take?.IsRecording == true && _take.FileName == fileName)
            {
                throw Error(StatusCode.FailedPrecondition, $"'{fileName}' is being recorded.");
            }
            return path;
        }

        public override async Task DownloadVideo(DownloadVideoRequest request, IServerStreamWriter<VideoChunk> responseStream, ServerCallContext context)
        {
            string path;
            lock (_lock) path = Existing(request.FileName);
            var packet = request.PacketSize > 0 ? Math.Min(request.PacketSize, 4 << 20) : 64 << 10;
            using var file = File.OpenRead(path);
            var buffer = new byte[packet];
            int read;
            while ((read = await file.ReadAsync(buffer, 0, packet, context.CancellationToken)) > 0)
            {
                await responseStream.WriteAsync(new VideoChunk { Bytes = ByteString.CopyFrom(buffer, 0, read) });
            }
        }

        public override Task<Empty> DeleteVideo(StringMessage request, ServerCallContext context)
        {
            lock (_lock) File.Delete(Existing(request.Value));
            return Done();
        }

        // Deletes every file but the one being recorded.
        public override Task<Empty> DeleteAllVideos(Empty request, ServerCallContext context)
        {
            lock (_lock)
            {
                foreach (var path in Directory.GetFiles(_folder))
                {
                    if (_take?.IsRecording != true || Path.GetFileName(path) != _take.FileName)
                    {
                        File.Delete(path);
                    }
                }
            }
            return Done();
        }

        // ---- live feed ----

        // Sends the frames folder's JPEG files in name order, over and over, at the asked frame rate (at most the camera's).
        public override async Task StartStreaming(CameraFeedRequest request, IServerStreamWriter<CameraFeedReply> responseStream, ServerCallContext context)
        {
            var frames = _frames == null || !Directory.Exists(_frames) ? new string[0] :
                Directory.GetFiles(_frames).Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f, StringComparer.Ordinal).ToArray();
            if (frames.Length == 0)
            {
                throw Error(StatusCode.FailedPrecondition, "The camera has no frames to send.");
            }
            var frameRate = request.FrameRate > 0 ? Math.Min(request.FrameRate, _maxFrameRate) : DefaultFrameRate;
            try
            {
                for (long i = 0; !context.CancellationToken.IsCancellationRequested; i++)
                {
                    var jpg = await File.ReadAllBytesAsync(frames[i % frames.Length], context.CancellationToken);
                    await responseStream.WriteAsync(new CameraFeedReply { Jpg = ByteString.CopyFrom(jpg) });
                    await Task.Delay(1000 / frameRate, context.CancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
