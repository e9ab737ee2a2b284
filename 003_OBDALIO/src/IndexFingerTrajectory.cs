using System.Collections.Generic;
using OBDALIO.Unity.SDK;
using UnityEngine;

/// <summary>
/// This MonoBehavior will attach an instance of TrajectoryPrefab to the index
/// finger bone (or the last bone in the index finger chain, if available), of
/// any tracked persons.
/// </summary>
public class IndexFingerTrajectory : MonoBehaviour
{
    /// <summary>
    /// Keyed by the fingertip GameObject, so a destroyed fingertip makes its key test false in
    /// Prune.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> _trajectoryByIndexFinger = new();
    /// <summary>
    /// Reused buffer: entries are collected first and removed afterwards, because the dictionary
    /// cannot change while it is being enumerated.
    /// </summary>
    private readonly List<KeyValuePair<GameObject, GameObject>> _deletionCandidates = new();
    
    /// <summary>
    /// The GameObject to instantiate, and attach, for each person
    /// </summary>
    public GameObject TrajectoryPrefab;
    
    /// <summary>
    /// The transform that will act as the parent for all TrajectoryPrefab
    /// instances.
    /// </summary>
    public Transform Root;

    private void OnEnable()
    {
        if (Root == null)
        {
            // Falls back to this object so every instance has a parent.
            Root = transform;
        }
    }
    
    private void OnDisable()
    {
        // Instances are destroyed when disabled; Update recreates them on the next enabled frame.
        Clear();
    }

    /// <summary>
    /// Clear all TrajectoryPrefab instances
    /// </summary>
    private void Clear()
    {
        foreach (var indexFingerTrajectory in _trajectoryByIndexFinger.Values)
        {
            Destroy(indexFingerTrajectory.gameObject);
        }
        _trajectoryByIndexFinger.Clear();
    }

    /// <summary>
    /// Detect and delete obsolete references to index fingers. E.g. index
    /// fingers that no longer exist
    /// </summary>
    private void Prune()
    {
        _deletionCandidates.Clear();
        foreach (var instancePair in _trajectoryByIndexFinger)
        {
            // A destroyed Unity object tests as false even though the reference is not null.
            if (!instancePair.Key)
            {
                _deletionCandidates.Add(instancePair);
            }
        }
        foreach (var deletionCandidate in _deletionCandidates)
        {
            _trajectoryByIndexFinger.Remove(deletionCandidate.Key);
            Destroy(deletionCandidate.Value);
        }
        _deletionCandidates.Clear();
    }
    
    /// <summary>
    /// Update position of each trajectory visualization transform
    /// </summary>
    private void Update()
    {
        if (!SkeletonConsumer.Instance)
        {
            return;
        }
        foreach (var person in SkeletonConsumer.Instance.Persons)
        {
            foreach (var source in new []
                     {
                         person.Character.Animator.GetBoneTransform(HumanBodyBones.LeftIndexDistal), 
                         person.Character.Animator.GetBoneTransform(HumanBodyBones.RightIndexDistal)
                     })
            {
                if (!source)
                {
                    continue;
                }
                
                // A single child under the distal bone is taken as the fingertip end; otherwise
                // the distal bone itself is followed.
                var target = source.childCount == 1 ? source.GetChild(0) : source;
                if (!_trajectoryByIndexFinger.TryGetValue(target.gameObject, out var trajectory))
                {
                    trajectory = Instantiate(TrajectoryPrefab, Root);
                    _trajectoryByIndexFinger.Add(target.gameObject, trajectory);
                }
                trajectory.transform.position = target.position;
            }
        }
        // Runs after positioning, so a trajectory is removed in the same frame its fingertip is
        // found destroyed.
        Prune();
    }
}
