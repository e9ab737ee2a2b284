/*
 * Keeps one trajectory instance per tracked marker object, spawned from TrajectoryPrefab under
 * Root and moved each frame to that marker's position. Update creates instances as markers appear,
 * then Prune destroys the instances whose marker object has been destroyed. Disabling the
 * component destroys every instance. A marker that is skipped for being inactive or disabled keeps
 * its instance, but the instance stops moving.
 */
using System.Collections.Generic;
using OBDALIO.Unity.SDK;
using UnityEngine;

public class BallTrajectory : MonoBehaviour
{
    private readonly Dictionary<GameObject, GameObject> _trajectoryByBall = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Reused buffer so that entries are removed after the enumeration ends, because removing from
    /// a Dictionary while enumerating it throws.
    /// </summary>
    private readonly List<KeyValuePair<GameObject, GameObject>> _deletionCandidates = new List<KeyValuePair<GameObject, GameObject>>();

    public Transform Root;

    public GameObject TrajectoryPrefab;

    private void OnEnable()
    {
        // Root falls back to this object's transform when left unassigned.
        if ( Root == null )
        {
            Root = transform;
        }
    }

    private void OnDisable()
    {
        Clear();
    }

    private void Clear()
    {
        foreach ( var kvp in _trajectoryByBall.Values )
        {
            Destroy( kvp.gameObject );
        }

        _trajectoryByBall.Clear();
    }

    private void Prune()
    {
        _deletionCandidates.Clear();

        foreach ( var kvp in _trajectoryByBall )
        {
            // Unity's bool conversion is false for a destroyed object, so this finds markers
            // destroyed since their instance was created.
            if ( !kvp.Key )
            {
                _deletionCandidates.Add( kvp );
            }
        }

        foreach ( var kvp in _deletionCandidates )
        {
            _trajectoryByBall.Remove( kvp.Key );
            Destroy( kvp.Value );
        }

        _deletionCandidates.Clear();
    }

    private void Update()
    {
        if ( !ObjectDetectionConsumer.Instance )
        {
            return;
        }

        foreach ( var trackedItem in ObjectDetectionConsumer.Instance.TrackedMarkers )
        {
            if ( trackedItem.MarkerItem == null || !trackedItem.MarkerItemDescriptor.Enabled || !trackedItem.MarkerItem.activeSelf )
            {
                continue;
            }

            if ( !_trajectoryByBall.TryGetValue( trackedItem.MarkerItem, out var child ) )
            {
                child = Instantiate( TrajectoryPrefab, Root );
                _trajectoryByBall.Add( trackedItem.MarkerItem, child );
            }

            child.transform.position = trackedItem.MarkerItem.transform.position;
        }

        Prune();
    }
}
