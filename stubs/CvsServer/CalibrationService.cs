// Stand-in for a camera vision server (CVS): the calibration service. It keeps the capture volume, and a calibration run walks a wand (or the device) through the volume, projects each sample into the cameras and reports progress, coverage and pixel error from what the cameras see.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using V3 = System.Numerics.Vector3;

namespace Servers
{
    sealed class CalibrationServiceImpl : Calibration.CalibrationBase
    {
        readonly object _lock = new object();
        readonly CvsCamera[] _cameras;
        readonly int _samples;
        readonly int _stepMs;
        readonly CancellationToken _stopping;
        BoundInfo _bounds;
        CalibrationVisualizationMessage _state = new CalibrationVisualizationMessage { Mode = CalibrationModes.Idle };
        TaskCompletionSource _changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        CancellationTokenSource _run;

        public CalibrationServiceImpl(CvsCamera[] cameras, CvsSettings settings, CancellationToken stopping)
        {
            _cameras = cameras;
            _samples = Math.Max(1, settings.CalibrationSamples);
            _stepMs = Math.Max(0, settings.CalibrationStepMs);
            _stopping = stopping;
            var b = settings.CaptureBounds;
            _bounds = new BoundInfo { Center = ToCore(CameraGeometry.ToVector(b.Center)), Extents = ToCore(CameraGeometry.ToVector(b.Extents)) };
        }

        static Vector3 ToCore(V3 v) => new Vector3 { X = v.X, Y = v.Y, Z = v.Z };

        static V3 ToVector(Vector3 v) => new V3(v.X, v.Y, v.Z);

        public override Task<BoundInfo> GetCaptureBounds(Empty request, ServerCallContext context)
        {
            lock (_lock)
            {
                return Task.FromResult(_bounds.Clone());
            }
        }

        public override Task<Empty> SetCaptureBounds(BoundInfo request, ServerCallContext context)
        {
            if (request.Center == null || request.Extents == null || request.Extents.X <= 0 || request.Extents.Y <= 0 || request.Extents.Z <= 0)
            {
                throw new RpcException(new Status(StatusCode.InvalidArgument, "The capture volume needs a centre and extents above 0."));
            }
            lock (_lock)
            {
                _bounds = request.Clone();
            }
            Console.WriteLine($"Capture volume: centre {request.Center}, extents {request.Extents}.");
            return Task.FromResult(new Empty());
        }

        // The state at once and again after every change, until the caller leaves.
        public override async Task GetVisualization(Empty request, IServerStreamWriter<CalibrationVisualizationMessage> responseStream, ServerCallContext context)
        {
            using var ended = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken, _stopping);
            try
            {
                while (!ended.IsCancellationRequested)
                {
                    CalibrationVisualizationMessage state;
                    Task changed;
                    lock (_lock)
                    {
                        state = _state.Clone();
                        changed = _changed.Task;
                    }
                    await responseStream.WriteAsync(state);
                    await changed.WaitAsync(ended.Token);
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is InvalidOperationException)
            {
            }
        }

        // Starts the camera calibration from Idle, stops the one running.
        public override Task<Empty> RunCameraCalibration(DeviceInfo request, ServerCallContext context)
        {
            lock (_lock)
            {
                switch (_state.Mode)
                {
                    case CalibrationModes.Idle:
                        Start(CalibrationModes.Tracking, null);
                        break;
                    case CalibrationModes.Tracking:
                        Stop("Camera calibration stopped.");
                        break;
                    default:
                        throw new RpcException(new Status(StatusCode.FailedPrecondition, "A device calibration is running."));
                }
            }
            return Task.FromResult(new Empty());
        }

        // A device (a name or an address) starts its calibration from Idle; an empty one stops the one running.
        public override Task<Empty> RunCVtoDeviceCalibration(DeviceInfo request, ServerCallContext context)
        {
            var isStop = string.IsNullOrEmpty(request.Name) && string.IsNullOrEmpty(request.IpAddress);
            lock (_lock)
            {
                if (isStop)
                {
                    if (_state.Mode != CalibrationModes.DeviceCalibration)
                    {
                        throw new RpcException(new Status(StatusCode.FailedPrecondition, "No device calibration runs."));
                    }
                    Stop("Device calibration stopped.");
                }
                else
                {
                    if (_state.Mode != CalibrationModes.Idle)
                    {
                        throw new RpcException(new Status(StatusCode.FailedPrecondition, $"A calibration runs ({_state.Mode})."));
                    }
                    Start(CalibrationModes.DeviceCalibration, request.Clone());
                }
            }
            return Task.FromResult(new Empty());
        }

        // Called under the lock.
        void Start(CalibrationModes mode, DeviceInfo device)
        {
            var run = _run = new CancellationTokenSource();
            var bounds = _bounds.Clone();
            var title = device == null ? "Camera Calibration" : $"Device Calibration: {device.Name}";
            Publish(new CalibrationVisualizationMessage { Mode = mode, Title = title, Message = "Starting." });
            Console.WriteLine($"{title} started.");
            Task.Run(() => RunAsync(mode, device, title, bounds, run.Token));
        }

        // Called under the lock.
        void Stop(string message)
        {
            _run.Cancel();
            Publish(new CalibrationVisualizationMessage { Mode = CalibrationModes.Idle, Message = message, Quality = _state.Quality, ReprojectionError = _state.ReprojectionError });
            Console.WriteLine(message);
        }

        async Task RunAsync(CalibrationModes mode, DeviceInfo device, string title, BoundInfo bounds, CancellationToken token)
        {
            var center = ToVector(bounds.Center);
            var extents = ToVector(bounds.Extents) * 0.9f;
            var cameras = _cameras.Where(c => !c.IsExcluded).ToArray();
            var clouds = cameras.ToDictionary(c => c.Id, c => new PointCloudMessage { Id = c.Id });
            var phase = device == null ? 0f : 0.5f;
            int covered = 0, observations = 0;
            double squaredError = 0;
            try
            {
                for (int k = 0; k < _samples; k++)
                {
                    await Task.Delay(_stepMs, token);

                    // The sample's path: a Lissajous curve through the capture volume.
                    var t = 2 * MathF.PI * (k + phase) / _samples;
                    var sample = center + extents * new V3(MathF.Sin(3 * t + 0.3f), MathF.Sin(4 * t), MathF.Sin(5 * t + 1.1f));
                    var seenBy = 0;
                    foreach (var camera in cameras)
                    {
                        if (CameraGeometry.TryProject(camera.Extrinsic, camera.Intrinsic, camera.Width, camera.Height, sample, out var u, out var v))
                        {
                            seenBy++;
                            clouds[camera.Id].Points.Add(ToCore(sample));
                            // A detection lands on a whole pixel: the error is the distance to it.
                            var du = u - Math.Round(u);
                            var dv = v - Math.Round(v);
                            squaredError += du * du + dv * dv;
                            observations++;
                        }
                    }
                    // A sample seen by two cameras can be triangulated.
                    if (seenBy >= 2)
                    {
                        covered++;
                    }

                    var message = new CalibrationVisualizationMessage
                    {
                        Mode = mode,
                        Title = title,
                        Message = device == null
                            ? $"Sample {k + 1} of {_samples}: seen by {seenBy} of {cameras.Length} cameras."
                            : $"Sample {k + 1} of {_samples} of {device.Name} at {device.IpAddress}:{device.Port}: seen by {seenBy} of {cameras.Length} cameras.",
                        Progress = (double)(k + 1) / _samples,
                        Quality = (double)covered / (k + 1),
                        ReprojectionError = observations > 0 ? Math.Sqrt(squaredError / observations) : 0,
                    };
                    message.PointClouds.Add(clouds.Values.Select(c => c.Clone()));
                    lock (_lock)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                        if (k + 1 < _samples)
                        {
                            Publish(message);
                            continue;
                        }
                        var done = $"{title} done: {message.Quality:P0} of the samples seen by two cameras or more, reprojection error {message.ReprojectionError:N2} px.";
                        Publish(new CalibrationVisualizationMessage { Mode = CalibrationModes.Idle, Message = done, Progress = 1, Quality = message.Quality, ReprojectionError = message.ReprojectionError });
                        Console.WriteLine(done);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        // Called under the lock.
        void Publish(CalibrationVisualizationMessage state)
        {
            _state = state;
            var changed = _changed;
            _changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            changed.SetResult();
        }
    }
}
