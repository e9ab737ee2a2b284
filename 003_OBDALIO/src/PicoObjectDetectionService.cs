/*
 * Emulates a marker-based object detector as a gRPC service. Start seeds three tracked-object
 * definitions and six marker settings, then runs a background loop at roughly 120 Hz. Each tick
 * builds a synthetic reply from the current definitions and hands it to the Unity thread through
 * ObjectDetectionConsumer. Register streams whatever that consumer's OnObjectDetectionReceived
 * event delivers to each client until the service or the client cancels. The other RPCs read and
 * edit the shared definition dictionary under its lock and the marker settings array, so client
 * edits show up in the next emulated tick.
 */
using OBDALIO.GRPC.CVS;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

using EmptyMessage = OBDALIO.Core.Empty;

/// <summary>
/// gRPC service implementation for <see cref="ObjectDetectionService"/>.
/// </summary>
public class PicoObjectDetectionService
    : OBDALIO.GRPC.CVS.ObjectDetectionService.ObjectDetectionServiceBase
{
    /// <summary>
    /// Its flags are read on every tick and in the reply builder rather than captured at Start.
    /// </summary>
    public IEmulatorSettings.IObjectDetectionSettings Settings { get; private set; }

    /// <summary>
    /// Shared by the update loop and every Register stream, so one Stop ends all of them; Start
    /// replaces it with a fresh source.
    /// </summary>
    private CancellationTokenSource _cts = new CancellationTokenSource();

    /// <summary>
    /// Null until Start runs InitializeMarkers, then one entry per emulator marker type, in the
    /// same order.
    /// </summary>
    private MarkerSettingsMessage[] _markers;

    private event EventHandler<ObjectDetectionReply> OnObjectDetectionReceived;
    
    /// <summary>
    /// Keyed by definition Name and locked on every access; GetTrackedObjectUniqueName relies on
    /// being called inside AddObject's lock.
    /// </summary>
    private readonly Dictionary<string, TrackedObjectDefinition> _trackedObjectDefinitionByName = new Dictionary<string, TrackedObjectDefinition>();

    public PicoObjectDetectionService(IEmulatorSettings.IObjectDetectionSettings settings)
    {
        Settings = settings;
    }
    
    /// <summary>
    /// On finalization, cancels through Stop, which tolerates a null source.
    /// </summary>
    ~PicoObjectDetectionService()
    {
        Stop();
    }
    
    public void Start()
    {
        // A new source lets a stopped service be started again, since a cancelled source cannot be
        // reset.
        _cts = new CancellationTokenSource();
        
        // Definitions and markers are seeded before the loop starts, so the first tick already has
        // them.
        InitializeTrackedObjects();
        InitializeMarkers();


        // Fire-and-forget: the loop runs on a pool thread until _cts is cancelled.
        Task.Run(UpdateLoop);
    }

    public void Stop()
    {
        // Only cancels and does not dispose; the loop and the streams notice the token and exit on
        // their own.
        _cts?.Cancel();
    }

    private void InitializeTrackedObjects()
    {
        // A new unseeded Random per call, so marker colours usually differ between Starts.
        System.Random random = new System.Random();
        
        for (int i = 0; i < EmulatorModelNames.Length; i++)
        {
            // Gives EmulatorItem0 to EmulatorItem2, one per model name.
            string name = $"EmulatorItem{i}";
            var definition = new TrackedObjectDefinition()
            {
                Name = name,
                ModelName = EmulatorModelNames[i],
                Enabled = true,
            };
            // 3 markers, objects centered at (0,0,0)
            for (int j = 0; j < 3; j++)
            {
                // Offsets 0, 0.1 and 0.2 along x, which the reply builder adds to the object's
                // position.
                definition.Markers.Add(new MarkerInfo()
                {
                    Position = new Vector3(j * 0.1f, 0f, 0f).ToCore(),
                    Type = EmulatorMarkerTypes[random.Next(EmulatorMarkerTypes.Length)],
                });
            }

            // A restart seeds the same names again, replacing the earlier definitions.
            lock (_trackedObjectDefinitionByName) _trackedObjectDefinitionByName[definition.Name] = definition;
        }
    }

    private void InitializeMarkers()
    {
        _markers = new MarkerSettingsMessage[EmulatorMarkerTypes.Length];
        
        // Spans 0 to 255 on every channel.
        var defaultColor = new HSVRangeMessage
        {
            Min = new HSVMessage { H = 0, S = 0, V = 0 },
            Max = new HSVMessage { H = 255, S = 255, V = 255 }
        };

        for (int i = 0; i < EmulatorMarkerTypes.Length; i++)
        {
            _markers[i] = new MarkerSettingsMessage
            {
                IsEnabled = true,
                Name = EmulatorMarkerTypes[i],
                Radius = 0.02f
            };

            // Assign deep clones so Soft, Soft2, and Hard are never the same instance
            _markers[i].Soft  = defaultColor.Clone();
            _markers[i].Soft2 = defaultColor.Clone();
            _markers[i].Hard  = defaultColor.Clone();
        }
    }
    
    private static readonly string[] EmulatorModelNames = new[]
    {
        "Torch",
        "guitar",
        "Shield"
    };

    private static readonly string[] EmulatorMarkerTypes = new[]
    {
        "red",
        "green",
        "blue",
        "yellow",
        "orange",
        "pink"
    };
    
    /// <summary>
    /// Object markers and registration markers share one id counter, so ids are unique within a
    /// reply. With the three seeded definitions of three markers each, object markers get ids 0 to
    /// 8 and registration markers 9 to 12. Positions stay the same from tick to tick; only
    /// CaptureTime changes.
    /// </summary>
    private ObjectDetectionReply EmulateObjectDetectionReply(float timeSeconds)
    {   
        var reply = new ObjectDetectionReply()
        {
            CaptureTime = timeSeconds,
        };
        // Four camera names, which also fix how many rays each marker gets below.
        reply.Cameras.Add("EmulateCam0");
        reply.Cameras.Add("EmulateCam1");
        reply.Cameras.Add("EmulateCam2");
        reply.Cameras.Add("EmulateCam3");
        
        TrackedObjectDefinition[] trackedObjectDefinitions;
        // Copies the values under the lock so RPC edits during the build cannot change the
        // collection being walked.
        lock (_trackedObjectDefinitionByName) trackedObjectDefinitions = _trackedObjectDefinitionByName.Values.ToArray();

        int id = 0;
        
        if (Settings.EmulateObjects)
        {
            for (int i = 0; i < trackedObjectDefinitions.Length; ++i)
            {
                var definition = trackedObjectDefinitions[i];

                // The two-digit index gives ids such as Emulated00 and Emulated01.
                var trackedObject = new TrackedObject()
                {
                    Id = $"Emulated{i:00}",
                    Name = definition.ModelName,
                };

                // Spread objects along x, constant transform over time
                trackedObject.Position = new OBDALIO.Core.Vector3
                {
                    X = i * 0.5f,
                    Y = 1.5f,
                    Z = 0f
                };

                trackedObject.Rotation = new OBDALIO.Core.Quaternion
                {
                    X = 0f,
                    Y = 0f,
                    Z = 0f,
                    W = 1f
                };

                foreach (var markerInfo in definition.Markers)
                {
                    string markerId = id.ToString();

                    // Example: object 1 sits at (0.5, 1.5, 0), so its third marker at offset 0.2
                    // lands at (0.7, 1.5, 0).
                    Vector3 markerPos = trackedObject.Position.ToUnity() + markerInfo.Position.ToUnity();

                    reply.Markers.Add(new TrackedMarker()
                    {
                        Id = markerId,
                        Type = markerInfo.Type,
                        Radius = 0.02f,
                        Position = markerPos.ToCore()
                    });

                    trackedObject.MarkerIds.Add(markerId);
                    id++;
                }

                reply.Items.Add(trackedObject);
            }
        }
        
        if (Settings.EmulateRegistration)
        {
            // Constant registration markers (4 corners of a square)
            float side = 0.2f;
            
            for (int i = 0; i < 4; ++i)
            {
                string markerId = id.ToString();
                // Quarter turns place the four markers at roughly (0.2,0,0), (0,0,0.2), (-0.2,0,0)
                // and (0,0,-0.2), typed red, green, blue and yellow.
                float angle = i * Mathf.PI / 2f;
                float x = side * Mathf.Cos(angle);
                float z = side * Mathf.Sin(angle);

                reply.Markers.Add(new TrackedMarker()
                {
                    Id = markerId,
                    Type = EmulatorMarkerTypes[i],
                    Radius = 0.02f,
                    Position = new OBDALIO.Core.Vector3 { X = x, Y = 0f, Z = z }
                });
                id++;
            }
        }

        // One ray per camera, in the cameras' order; the emulated cameras have no place, so each
        // ray is the zero ray of a camera that did not see the marker.
        foreach (var marker in reply.Markers)
        {
            foreach (var camera in reply.Cameras)
            {
                marker.Rays.Add(new OBDALIO.Core.Vector3());
            }
        }

        return reply;
    }
    
    /// <summary>
    /// The stopwatch starts with the loop, so CaptureTime counts seconds since this loop began.
    /// </summary>
    private void UpdateLoop()
    {
        this.Log("Starting object detection emulator update loop.");

        var clock = Stopwatch.StartNew();
        
        // The loop ends once cancellation is requested; a null source also ends it, because null
        // == false is false.
        while (_cts?.IsCancellationRequested == false)
        {
            try
            {
                if (Settings.EmulateRegistration || Settings.EmulateObjects)
                {
                    var reply = EmulateObjectDetectionReply((float) clock.Elapsed.TotalSeconds);
                
                    // The reply is built on this pool thread, but the consumer is called on the
                    // Unity main thread.
                    UnityThread.Invoke(() =>
                    {
                        ObjectDetectionConsumer.Instance.OnObjectDetected(reply);
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the loop keeps ticking, so one failed tick does not stop
                // emulation.
                this.LogError(ex.Message);
            }
            
            Thread.Sleep(8); // ~120 Hz
        }

        this.Log("Stopping object detection emulator update loop.");
    }
    
    /// <summary>
    /// Each call gets its own queue and subscription, so every connected client receives every
    /// reply raised while it is connected.
    /// </summary>
    public override async Task Register(EmptyMessage request, IServerStreamWriter<ObjectDetectionReply> responseStream,
        ServerCallContext context)
    {
        // The queue has no capacity bound, so a slow writer makes replies pile up here instead of
        // blocking the event raiser.
        var queue = new BlockingCollection<ObjectDetectionReply>();
        
        EventHandler<ObjectDetectionReply> handler = (s, e) => queue.Add(e);
        
        ObjectDetectionConsumer.Instance.OnObjectDetectionReceived += handler;
        
        try
        {
            // Trips when the service is stopped or the client goes away, whichever comes first.
            using var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, context.CancellationToken);

            while (!linkedToken.IsCancellationRequested)
            {
                // Wait for next reply
                if (!queue.TryTake(out var reply, Timeout.Infinite, linkedToken.Token))
                {
                    this.LogWarning("queue.TryTake was cancelled. Exiting stream loop.");
                    break;
                }
                // A write that reports false within 3000 ms ends this stream.
                bool success = await responseStream.TryWriteAsync(reply, 3000f, linkedToken.Token);
                if (!success)
                {
                    this.LogError("WriteAsync timed out after 3000ms — client may be unresponsive. Exiting stream loop.");
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            // Client or service cancellation is logged as a warning and any other failure as an
            // error; either way, the call returns normally.
            if (ex is RpcException rpcEx && rpcEx.Status.StatusCode == StatusCode.Cancelled ||
                ex is OperationCanceledException operationCancelledEx && operationCancelledEx.CancellationToken.IsCancellationRequested)
            {
                this.LogWarning($"Cancelled: {ex.Message}");
            }
            else
            {
                this.LogError(ex.Message);
            }
        }
        finally
        {
            // Unsubscribing before disposing stops new events from adding to the disposed queue.
            ObjectDetectionConsumer.Instance.OnObjectDetectionReceived -= handler;
            queue.Dispose();
        }
    }

    /// <summary>
    /// Called only inside AddObject's lock. Example: if Torch and Torch_000 exist, this returns
    /// Torch_001.
    /// </summary>
    private string GetTrackedObjectUniqueName(string name)
    {
        string result = name;
        int i = 0;
        while (_trackedObjectDefinitionByName.ContainsKey(result))
        {
            result = $"{name}_{i:000}";
            i++;
        }
        return result;
    }
    
    public override Task<GetObjectsResponse> GetObjects(EmptyMessage request, ServerCallContext context)
    {
        var response = new GetObjectsResponse();
        
        // The response holds the same definition instances as the dictionary, taken at this
        // moment.
        lock (_trackedObjectDefinitionByName) response.Objects.AddRange(_trackedObjectDefinitionByName.Values);
        
        return Task.FromResult(response);
    }
    
    public override Task<EmptyMessage> AddObject(AddObjectRequest request, ServerCallContext context)
    {
        lock (_trackedObjectDefinitionByName)
        {
            foreach (var definition in request.Objects)
            {
                // Renaming keeps clients from overwriting existing entries. Duplicate names within
                // one request become Name, Name_000 and so on.
                definition.Name = GetTrackedObjectUniqueName(definition.Name);
                _trackedObjectDefinitionByName[definition.Name] = definition;
            }
        }
        
        return Task.FromResult(new EmptyMessage());
    }
    
    public override Task<EmptyMessage> UpdateObject(UpdateObjectRequest request, ServerCallContext context)
    {
        string name = request.Object.Name;
        lock (_trackedObjectDefinitionByName)
        {
            if (_trackedObjectDefinitionByName.ContainsKey(name))
            {
                // Replaces the whole definition; an unknown name is only logged, and the call
                // still returns success.
                _trackedObjectDefinitionByName[name] = request.Object;
            }
            else
            {
                this.LogError($"Cannot find object with name: {name}");
            }
        }
        
        return Task.FromResult(new EmptyMessage());
    }
    
    public override Task<EmptyMessage> RemoveObject(RemoveObjectRequest request, ServerCallContext context)
    {
        string name = request.Name;
        lock (_trackedObjectDefinitionByName)
        {
            if (_trackedObjectDefinitionByName.ContainsKey(name))
            {
                // As in UpdateObject, a missing name only logs, and the client still gets an empty
                // reply.
                _trackedObjectDefinitionByName.Remove(name);
            }
            else
            {
                this.LogError($"Cannot find object with name: {name}");
            }
        }
        
        return Task.FromResult(new EmptyMessage());
    }
    
    public override Task<EmptyMessage> ClearObjects(ClearObjectsRequest request, ServerCallContext context)
    {
        // This also drops the seeded definitions, so later ticks emit only registration markers
        // until objects are added.
        lock (_trackedObjectDefinitionByName) _trackedObjectDefinitionByName.Clear();
        
        return Task.FromResult(new EmptyMessage());
    }

    public override Task<MarkersMessage> GetMarkers(EmptyMessage request, ServerCallContext context)
    {
        var markers = new MarkersMessage();
        // Before Start there are no settings, and an empty list is returned.
        if (_markers != null)
            markers.Markers.Add(_markers);
        return Task.FromResult(markers);
    }
    
    public override Task<EmptyMessage> EditMarker(MarkerSettingsMessage request, ServerCallContext context)
    {
        // Matches names ignoring case and swaps in the whole request, name casing included. An
        // unmatched name is ignored without a log.
        int index = _markers.ToList().FindIndex(m => string.Equals(m.Name, request.Name, StringComparison.OrdinalIgnoreCase));
        if (index >= 0)
        {
            _markers[index] = request;
        }
        return Task.FromResult(new EmptyMessage());
    }
}
