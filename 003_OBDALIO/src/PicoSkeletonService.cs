using OBDALIO.GRPC.CVS;
using OBDALIO.Core;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Playback;
using OBDALIO.Unity.SDK.Recorder;
using Grpc.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Animation = OBDALIO.Unity.SDK.Recorder.Animation;

/// <summary>
/// Serves both the live skeleton stream and an entity registry rebuilt from the current playback
/// animation. The registry dictionaries are touched by gRPC handlers and playback events alike,
/// always under one lock.
/// </summary>
public class PicoSkeletonService : SkeletonService.SkeletonServiceBase
{
  public IEmulatorSettings.ISkeletonSettings Settings { get; private set; }
  private CancellationTokenSource _cts = new CancellationTokenSource();
  private class EntityRegistrationInfo
  {
    public EntityDetectionState State = EntityDetectionState.Idle;
    public Dictionary<string, EntityMessage> _entityById = new Dictionary<string, EntityMessage>();
  }
  /// <summary>
  /// Entity ids map to display names here; recorded skeletons keep a copy of the name in their
  /// replies, so every registry change must be followed by UpdateAnimationSkeletons.
  /// </summary>
  EntityRegistrationInfo _entityRegistrationInfo = new EntityRegistrationInfo();
  private readonly object _registryLock = new object();
  Dictionary<string, List<Skeleton>> _skeletonsBySkeletonId = new Dictionary<string, List<Skeleton>>();

  public PicoSkeletonService(IEmulatorSettings.ISkeletonSettings settings)
  {
    Settings = settings;
  }

  ~PicoSkeletonService()
  {
    Stop();
  }

  /// <summary>
  /// Pushes registry state into every recorded skeleton reply: a known id takes the current name,
  /// and an unknown id has both id and name blanked, so a deleted entity stays unnamed until the
  /// animation is reloaded.
  /// </summary>
  void UpdateAnimationSkeletons()
  {
    if (!PlaybackManager.Instance || PlaybackManager.Instance.CurrentAnimation == null)
      return;

    foreach (var skeletons in _skeletonsBySkeletonId.Values)
    {
      for (int i = skeletons.Count - 1; i >= 0; i--)
      {
        var skeleton = skeletons[i];
        var skeletonEntityId = skeleton.skeletonReply.EntityId;
        if (_entityRegistrationInfo._entityById.TryGetValue(skeletonEntityId, out var entityMessage))
        {
          skeleton.skeletonReply.EntityDisplayName = entityMessage.DisplayName;
        }
        else
        {
          // Blanking the id is permanent for this load; re-adding the same entity later will not
          // re-link these skeletons.
          skeleton.skeletonReply.EntityId = string.Empty;
          skeleton.skeletonReply.EntityDisplayName = string.Empty;
        }
      }
    }
  }

  /// <summary>
  /// Rebuilds both maps from scratch for the new animation; a null animation leaves them empty, so
  /// the registry lists nothing.
  /// </summary>
  void OnPlaybackManager_AnimationChanged(object sender, (Animation previousAnimation, Animation newAnimation) e)
  {
    var stopwatch = Stopwatch.StartNew();
    lock (_registryLock)
    {
      _skeletonsBySkeletonId.Clear();
      _entityRegistrationInfo._entityById.Clear();
      if (e.newAnimation == null)
        return;

      foreach (var keyframeCache in e.newAnimation.PlaybackKeyeframes)
      {
        foreach (var skeleton in keyframeCache.Skeletons)
        {
          if (!_skeletonsBySkeletonId.TryGetValue(skeleton.Id, out var skeletons))
          {
            _skeletonsBySkeletonId.Add(skeleton.Id, skeletons = new List<Skeleton>());
          }
          string playbackEntityId = skeleton.skeletonReply.EntityId;
          // The first name seen for an id wins; later keyframes carrying another name for the same
          // id are ignored. Empty ids are never registered.
          if (!string.IsNullOrEmpty(playbackEntityId) && !_entityRegistrationInfo._entityById.ContainsKey(playbackEntityId))
          {
            _entityRegistrationInfo._entityById.Add(playbackEntityId, new EntityMessage { Id = playbackEntityId, DisplayName = skeleton.skeletonReply.EntityDisplayName });
          }
          skeletons.Add(skeleton);
        }
      }
    }
    stopwatch.Stop();
    this.Log($"OnPlaybackManager_AnimationChanged took: {stopwatch.Elapsed.TotalSeconds} seconds");
  }

  public void Start()
  {
    // A fresh token source is made on each Start, so a stream that began before an earlier Stop
    // stays cancelled and is not revived.
    _cts = new CancellationTokenSource();
    if (PlaybackManager.Instance)
    {
      PlaybackManager.Instance.OnAnimationChanged += OnPlaybackManager_AnimationChanged;
      // Loads the animation already playing, since the event only fires on later changes.
      OnPlaybackManager_AnimationChanged(PlaybackManager.Instance, (null, PlaybackManager.Instance.CurrentAnimation));
    }
  }

  public void Stop()
  {
    _cts?.Cancel();
    if (PlaybackManager.Instance)
    {
      PlaybackManager.Instance.OnAnimationChanged -= OnPlaybackManager_AnimationChanged;
    }
  }

  /// <summary>
  /// One queue per client; every received skeleton is queued for it, so a slow client makes its
  /// queue grow until the write timeout ends the stream.
  /// </summary>
  public override async Task Register(Empty request, IServerStreamWriter<SkeletonReply> responseStream, ServerCallContext context)
  {
    var queue = new BlockingCollection<SkeletonReply>();

    EventHandler<SkeletonEventArgs> handler = (s, e) => queue.Add(e.Skeleton.skeletonReply);
    SkeletonConsumer.Instance.OnSkeletonReceived += handler;

    try
    {
      // Ends the stream when either the service stops or the client disconnects.
      using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, context.CancellationToken);

      while (!linkedCts.IsCancellationRequested)
      {
        // An infinite wait that returns only with an item or when cancelled; cancellation usually
        // surfaces as OperationCanceledException and is caught below rather than reaching the
        // break.
        if (!queue.TryTake(out SkeletonReply skeletonReply, -1, linkedCts.Token))
        {
          this.LogWarning("queue.TryTake was cancelled. Exiting stream loop.");
          break;
        }
        // A write pending over 3000 ms gives up on this client instead of blocking the loop
        // forever.
        bool success = await responseStream.TryWriteAsync(skeletonReply, 3000, linkedCts.Token);
        if (!success)
        {
          this.LogError("WriteAsync timed out after 3000ms — client may be unresponsive. Exiting stream loop.");
          break;
        }
      }
    }
    catch (Exception ex) when (
        ex is RpcException { Status: { StatusCode: StatusCode.Cancelled } } ||
        ex is OperationCanceledException { CancellationToken: { IsCancellationRequested: true } })
    {
      this.LogWarning("Cancelled: " + ex.Message);
    }
    catch (Exception ex)
    {
      this.LogError(ex.Message);
    }
    finally
    {
      // Unsubscribing before Dispose keeps the handler from adding to a disposed queue; the order
      // matters.
      SkeletonConsumer.Instance.OnSkeletonReceived -= handler;
      queue.Dispose();
    }
  }

  public override Task<EntityDetectionStateMessage> GetEntityDetectionState(Empty request, ServerCallContext context)
  {
    var result = new EntityDetectionStateMessage
    {
      State = _entityRegistrationInfo.State
    };
    return Task.FromResult(result);
  }

  public override Task<Empty> SetEntityDetectionState(EntityDetectionStateMessage request, ServerCallContext context)
  {
    _entityRegistrationInfo.State = request.State;
    return Task.FromResult(new Empty());
  }

  /// <summary>
  /// Used by the CVSEmulator controller to fetch the list of identified entities that were identified by our entity re-id module.
  /// This function acts as the counter part to the actual real CVSevice.
  /// </summary>
  /// <returns>The list of entities that we've identified as part of the entity re-id module</returns>
  public override Task<EntityListMessage> GetEntityRegistryList(Empty request, ServerCallContext context)
  {
    var result = new EntityListMessage();

    lock (_registryLock)
      result.Entities.AddRange(_entityRegistrationInfo._entityById.Values);
    return Task.FromResult(result);
  }

  /// <summary>
  /// Used by the CVSEmulator controller to update the name of an identified entity that were identified by our entity re-id module.
  /// This function acts as the counter part to the actual real CVSevice.
  /// </summary>
  /// <returns>An empty message on success</returns>
  public override Task<Empty> UpdateEntityRegistry(EntityMessage request, ServerCallContext context)
  {
    // Unknown ids are silently ignored, yet skeletons are still refreshed.
    lock (_registryLock)
    {
      if (_entityRegistrationInfo._entityById.TryGetValue(request.Id, out var entityMessage))
      {
        entityMessage.DisplayName = request.DisplayName;
      }
      UpdateAnimationSkeletons();
    }
    return Task.FromResult(new Empty());
  }
  
  /// <summary>
  /// Used to remove the entity name association that were identified by our entity re-id module.
  /// This function acts as the counter part to the actual real CVSevice.
  /// </summary>
  /// <returns>An empty message on success</returns>
  public override Task<Empty> DeleteEntityRegistry(EntityMessage request, ServerCallContext context)
  {
    // Deleting an unknown id is a no-op apart from the skeleton refresh.
    lock (_registryLock)
    {
      if (_entityRegistrationInfo._entityById.TryGetValue(request.Id, out var entityMessage))
      {
        _entityRegistrationInfo._entityById.Remove(request.Id);
      }
      UpdateAnimationSkeletons();
    }
    return Task.FromResult(new Empty());
  }
  
  /// <summary>
  /// Used to clear all entity name association that were identified by our entity re-id module.
  /// This function acts as the counter part to the actual real CVSevice.
  /// </summary>
  /// <returns>An empty message on success</returns>
  public override Task<Empty> ClearEntityRegistry(Empty request, ServerCallContext context)
  {
   // Clearing blanks the entity id on every recorded skeleton via UpdateAnimationSkeletons, so
   // names cannot come back without reloading the animation.
   lock (_registryLock)
   {
     _entityRegistrationInfo._entityById.Clear();
     UpdateAnimationSkeletons();
   }
   return Task.FromResult(new Empty());
  }
}
