/*
 * Keeps one hidden sphere per enabled, active marker item and per index fingertip of each tracked
 * person, and passes up to 32 of them to the plane projector each frame. Update first creates or
 * moves spheres, then prunes those whose keys were destroyed, then copies the survivors into the
 * projector's targets and nulls the remaining slots. Spheres live under Root and are destroyed on
 * disable.
 */
using OBDALIO.Unity.SDK;
using System.Collections.Generic;
using UnityEngine;

public class TouchWall : MonoBehaviour
{
    public PlaneCircleProjector PlaneCircleProjector;
    public Transform Root;

    /// <summary>
    /// Keyed by the tracked GameObject. A destroyed key tests false under Unity's bool conversion,
    /// which Prune relies on.
    /// </summary>
    private readonly Dictionary<GameObject, SphereCollider> _colliderByTransform = new();
    private readonly List<KeyValuePair<GameObject, SphereCollider>> _deletionCandidates = new();

    private void OnEnable()
    {
        if (Root == null)
        {
            Root = transform;
        }
        // The 32 slots match the projector's limit. Update writes into this array in place instead
        // of replacing it.
        PlaneCircleProjector.targets = new SphereCollider[32];
    }

    private void OnDisable()
    {
        Clear();
    }

    private void Update()
    {
        UpdateMarkerItems();
        UpdateFingers();
        Prune();
        var index = 0;
        // Spheres beyond the 32nd get no slot this frame.
        foreach (var c in _colliderByTransform.Values)
        {
            PlaneCircleProjector.targets[index] = c;
            index++;
            if (index >= PlaneCircleProjector.targets.Length)
            {
                break;
            }
        }

        // Nulls slots left over from a busier frame. Five spheres after eight leave slots 5 to 7
        // null.
        for (var i = index; i < PlaneCircleProjector.targets.Length; i++)
        {
            PlaneCircleProjector.targets[i] = null;
        }
    }

    private void UpdateCollider(Transform t, float scale)
    {
        if (!_colliderByTransform.TryGetValue(t.gameObject, out var collider))
        {
            // A primitive sphere has a SphereCollider of radius 0.5 at scale 1.
            collider = GameObject.CreatePrimitive(PrimitiveType.Sphere).GetComponent<SphereCollider>();
            collider.transform.SetParent(Root);
            // The sphere is never drawn; it serves only as position and radius for the projector.
            collider.GetComponent<Renderer>().enabled = false;
            _colliderByTransform.Add(t.gameObject, collider);

            // Scale is applied once, at creation. SetParent keeps world scale, so a marker sphere
            // ends up with world scale 0.2, read by the projector as radius 0.5 × 0.2 = 0.1, and a
            // fingertip as 0.01.
            collider.transform.localScale *= scale;
        }
        // Position is refreshed on every call.
        collider.transform.position = t.position;
    }

    private void UpdateMarkerItems()
    {
        // False when no consumer exists or it has been destroyed.
        if (!ObjectDetectionConsumer.Instance)
        {
            return;
        }
        foreach (var trackedMarkerItem in ObjectDetectionConsumer.Instance.TrackedMarkers)
        {
            // A disabled or inactive item loses its sphere here. A null item is skipped, and Prune
            // drops its sphere once its key is destroyed.
            if (trackedMarkerItem.MarkerItem == null)
            {
                continue;
            }

            if (!trackedMarkerItem.MarkerItemDescriptor.Enabled)
            {
                RemoveCollider(trackedMarkerItem.MarkerItem);
                continue;
            }

            if (!trackedMarkerItem.MarkerItem.activeSelf)
            {
                RemoveCollider(trackedMarkerItem.MarkerItem);
                continue;
            }

            UpdateCollider(trackedMarkerItem.MarkerItem.transform, 0.2f);
        }
    }

    private void UpdateFingers()
    {
        if (!SkeletonConsumer.Instance)
        {
            return;
        }
        foreach (var person in SkeletonConsumer.Instance.Persons)
        {
            foreach (var source in new[]
                     {
                         person.Character.Animator.GetBoneTransform(HumanBodyBones.LeftIndexDistal),
                         person.Character.Animator.GetBoneTransform(HumanBodyBones.RightIndexDistal)
                     })
            {
                if (!source)
                {
                    continue;
                }

                // A distal bone with exactly one child uses that child; otherwise the bone itself
                // is used.
                var target = source.childCount == 1 ? source.GetChild(0) : source;

                UpdateCollider(target, 0.02f);
            }
        }
    }

    private void Prune()
    {
        _deletionCandidates.Clear();
        // Candidates are gathered first because the dictionary cannot change while it is
        // enumerated.
        foreach (var instancePair in _colliderByTransform)
        {
            if (!instancePair.Key)
            {
                _deletionCandidates.Add(instancePair);
            }
        }
        foreach (var deletionCandidate in _deletionCandidates)
        {
            _colliderByTransform.Remove(deletionCandidate.Key);
            // The sphere may already be gone, for instance destroyed together with Root.
            if (deletionCandidate.Value)
            {
                Destroy(deletionCandidate.Value.gameObject);
            }
        }
        _deletionCandidates.Clear();
    }

    /// <summary>
    /// Keys without a sphere are ignored.
    /// </summary>
    private void RemoveCollider(GameObject key)
    {
        if (_colliderByTransform.TryGetValue(key, out var collider))
        {
            _colliderByTransform.Remove(key);
            if (collider)
            {
                Destroy(collider.gameObject);
            }
        }
    }

    /// <summary>
    /// Destroys every sphere and empties the map. Spheres are recreated by Update after the next
    /// enable.
    /// </summary>
    private void Clear()
    {
        foreach (var collider in _colliderByTransform.Values)
        {
            Destroy(collider.gameObject);
        }
        _colliderByTransform.Clear();
    }
}
