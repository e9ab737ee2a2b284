/*
 * Rebuilds one line mesh each frame with rays from the camera gizmos toward tracked markers.
 * Update clears the shared vertex, index, color and camera-view lists. It then adds rays for every
 * tracked marker, or only for the markers the user selected, plus highlighted rays for the marker
 * under the mouse. A right-click on the hovered marker without modifier keys toggles it in the
 * selection. A right-click with the control keys held creates a MarkerTrail for it. After the mesh
 * is filled, UpdateCapsuleColliders places a capsule collider along the recorded rays. The lists
 * stay in step: each ray adds two vertices, two indices and two colors.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using OBDALIO.Unity.SDK;
using OBDALIO.MocapStudio;

public class MarkerVisualizationController : MonoBehaviour
{
    #region Data Members

    private List<Vector3> _vertices = new List<Vector3>();
    private List<int> _indices = new List<int>();
    private List<Color> _colors = new List<Color>();
    private Mesh _mesh;
    private MeshFilter _filter;
    private Material _material;
    private MeshRenderer _renderer;
    /// <summary>
    /// Markers picked by right-click. Only these get rays when ShowAll is off.
    /// </summary>
    private List<ObjectDetectionConsumer.TrackedInstance> _visibleMarkers = new List<ObjectDetectionConsumer.TrackedInstance>();
    /// <summary>
    /// Never reset, so a ray/camera count mismatch is logged only once for the life of the
    /// component.
    /// </summary>
    private bool _isErrorShown;

    /// <summary>
    /// Filled only while EnableProjectionCorrectionRays is on, with one entry per ray added. Entry
    /// i is the camera view whose gizmo starts ray i, at vertices 2i and 2i+1.
    /// </summary>
    private List<CameraView> _rayCameraView = new List<CameraView>();
    /// <summary>
    /// Pooled colliders, reused from frame to frame and trimmed when there are fewer rays.
    /// </summary>
    private List<CapsuleCollider> _rayCapsuleColliders = new List<CapsuleCollider>();

    public CameraVisulizationContorller CameraVisulizationContorller;
    public ObjectDetectionConsumer ObjectDetectionConsumer;

    public Color Color = Color.white;

    [Tooltip("The color of the rays when the mouse is hovering over a marker.")]
    public Color HighlightColor = Color.red;

    [Tooltip("The color of the projection correction rays.")]
    public Color ProjectionCorrectionRayColor = new Color(0.5f, 0.0f, 0.5f, 1);

    /// <summary>
    /// Added to the gizmo-to-marker distance, so with the default 2 a marker 3 m away gets a 5 m
    /// ray.
    /// </summary>
    public float RayLength = 2.0f; // ray length correction for nicer visuals

    public bool ShowAll = true;
    public Camera ViewportCamera;
    public RectTransform Viewport;

    public bool EnableProjectionCorrectionRays;

    /// <summary>
    /// ~0 sets every bit, so by default the hover raycast hits all layers.
    /// </summary>
    public LayerMask MarkerLayerMask = ~0;

    #endregion Data Members


    /// <summary>
    /// The indices point at the two vertices just added. With 4 vertices already present, this adds
    /// vertices 4 and 5 and indices 4 and 5. Each vertex gets the same color, so the segment is one
    /// solid color.
    /// </summary>
    void AddRay(Vector3 startPosition, Vector3 endPosition, Color color)
    {
        _vertices.Add(startPosition);
        _vertices.Add(endPosition);

        _indices.Add(_vertices.Count - 2);
        _indices.Add(_vertices.Count - 1);

        _colors.Add(color);
        _colors.Add(color);
    }

    /// <summary>
    /// Ray i of the marker pairs with ObjectDetectionConsumer.CameraIds[i]. Markers that are
    /// inactive or missing, or a missing camera-view map, add nothing.
    /// </summary>
    void AddMarkerRays(ObjectDetectionConsumer.TrackedInstance trackedInstance, Color? overrideColor = null)
    {
        if (!trackedInstance.gameObject || !trackedInstance.gameObject.activeSelf || !CameraVisulizationContorller || CameraVisulizationContorller.CameraViewByCameraId == null)
            return;

        // Check for mismatch between sent rays and received cameras
        if (trackedInstance.Rays.Length != ObjectDetectionConsumer.CameraIds.Count && !_isErrorShown)
        {
            _isErrorShown = true;
            var message = $"Rays and cameras count mismatch. Rays: {trackedInstance.Rays.Length}, Cameras: {ObjectDetectionConsumer.CameraIds.Count}";

            if (trackedInstance.Rays.Length > ObjectDetectionConsumer.CameraIds.Count) // Too many rays coming -> warning about discard
            {
                this.LogWarning(message);
            }
            else // Not enough rays for all cameras -> error
            {
                this.LogError(message);
            }
        }

        // Only pairs present on both sides are drawn. With 5 rays and 4 cameras, 4 rays are drawn
        // and the fifth is dropped.
        var length = Mathf.Min(trackedInstance.Rays.Length, ObjectDetectionConsumer.CameraIds.Count);

        for (int i = 0; i < length; i++)
        {
            var cameraId = ObjectDetectionConsumer.CameraIds[i];

            // Camera ids that have no view in the controller are skipped without a message.
            if (CameraVisulizationContorller.CameraViewByCameraId.TryGetValue(
                cameraId, out var cameraView))
            {
                var gizmoPosition = cameraView.Gizmo.transform.position;

                // Distance from the camera to the marker.
                var distance = (trackedInstance.transform.position - gizmoPosition).magnitude;

                // Slightly lengthen ray for nice looking proper length rays 
                var rayLength = distance + RayLength;
                // The end point follows the marker's reported ray direction from this camera, not
                // the straight line from gizmo to marker, so it shows where the camera's ray
                // really points.
                var rayEndPosition =
                    gizmoPosition + trackedInstance.Rays.Value[i].normalized * rayLength;


                // By default set white color of a ray 
                var rayColor = Color.white;

                // Change color based on conditions...
                if (cameraView.IsMouseHover)     // ...if the camera is hovered over 
                {
                    rayColor = CameraVisulizationContorller.GizmoHighlightColor;
                }
                else if (overrideColor.HasValue)    // ...if we override the color (For example, hovering over the marker)
                {
                    rayColor = overrideColor.Value;
                }
                else if (trackedInstance.RayColors?.Length > i)  // ...if ray colors are provided
                {
                    // This branch is reached only when RayColors has an entry at i. A null
                    // RayColors makes the comparison false, so white is kept.
                    rayColor = trackedInstance.RayColors.Value[i];
                }

                AddRay(gizmoPosition, rayEndPosition, rayColor);
                // Adding the view here for each AddRay keeps _rayCameraView lined up with the
                // rays.
                if (EnableProjectionCorrectionRays)
                    _rayCameraView.Add(cameraView);
            }
        }
    }

    /// <summary>
    /// Matches the collider pool to this frame's rays. It first destroys colliders past the ray
    /// count (_vertices.Count / 2), then positions one capsule for each entry in _rayCameraView,
    /// creating capsules as needed.
    /// </summary>
    void UpdateCapsuleColliders()
    {
        // The loop runs backward so RemoveAt does not shift the unvisited entries. With 7 pooled
        // and 4 rays it destroys indices 6, 5 and 4.
        for (int rayIndex = _rayCapsuleColliders.Count - 1; rayIndex >= _vertices.Count / 2; rayIndex--)
        {
            Destroy(_rayCapsuleColliders[rayIndex].gameObject);
            _rayCapsuleColliders.RemoveAt(rayIndex);
        }

        for (int lineIndex = 0; lineIndex < _rayCameraView.Count; lineIndex++)
        {
            var p1 = _vertices[2 * lineIndex];
            var p2 = _vertices[2 * lineIndex + 1];

            if (lineIndex >= _rayCapsuleColliders.Count)
            {
                var capsule = new GameObject("RayCapsule", typeof(CapsuleCollider));
                _rayCapsuleColliders.Add(capsule.GetComponent<CapsuleCollider>());
                // Direction 2 is the Z axis, which LookAt below turns along the ray, so the
                // capsule lies on the line.
                _rayCapsuleColliders.Last().direction = 2;
                capsule.SetLayer(CameraVisulizationContorller.GizmoLayerName, true);
            }

            // Each capsule is parented under its camera's gizmo. The world position and
            // orientation are then set directly, centered on the ray's midpoint.
            _rayCapsuleColliders[lineIndex].transform.SetParent(_rayCameraView[lineIndex].Gizmo.transform);
            _rayCapsuleColliders[lineIndex].transform.position = 0.5f * (p1 + p2);
            // The height equals the ray's length, so the capsule spans the ray from gizmo to end
            // point.
            _rayCapsuleColliders[lineIndex].height = (p2 - p1).magnitude;
            _rayCapsuleColliders[lineIndex].radius = 0.04f;
            _rayCapsuleColliders[lineIndex].transform.LookAt(p2);
        }

    }

    #region MonoBehaviour
    void Start()
    {
        // Replaces any consumer set in the inspector with the singleton instance.
        ObjectDetectionConsumer = Singleton<ObjectDetectionConsumer>.Instance;
        _mesh = new Mesh();
        _filter = this.EnsureComponent<MeshFilter>();
        _renderer = this.EnsureComponent<MeshRenderer>();
        _material = new Material(Shader.Find("OBDALIO/UnlitVertexColor"));
        _renderer.material = _material;
        _filter.mesh = _mesh;
        _material.color = Color;
    }

    void Update()
    {
        // All lists and the mesh are rebuilt from scratch every frame. Nothing carries over except
        // _visibleMarkers and the collider pool.
        _mesh.Clear();
        _vertices.Clear();
        _indices.Clear();
        _colors.Clear();
        _rayCameraView.Clear();

        // Add all track markers to visible rays list. 
        if (ShowAll)
        {
            foreach (var trackedInstance in ObjectDetectionConsumer.TrackedMarkers)
            {
                AddMarkerRays(trackedInstance);
            }
        }
        else
        {
            // The loop runs backward so entries for destroyed markers can be removed in place
            // without skipping the next one.
            for (int i = _visibleMarkers.Count - 1; i >= 0; --i)
            {
                if (!_visibleMarkers[i] || !_visibleMarkers[i].gameObject)
                {
                    _visibleMarkers.RemoveAt(i);
                    continue;
                }

                AddMarkerRays(_visibleMarkers[i]);
            }
        }

        // The hovered marker's rays are added again in HighlightColor, on top of any rays it
        // already got above.
        if (Viewport.Raycast(ViewportCamera, out var hit, MarkerLayerMask) &&
            hit.collider.gameObject.GetComponent<ObjectDetectionConsumer.TrackedInstance>())
        {
            var markerTransferObject = hit.collider.gameObject.GetComponent<ObjectDetectionConsumer.TrackedInstance>();
            AddMarkerRays(markerTransferObject, HighlightColor);

            if (Input.GetMouseButtonDown(1) && !InputEx.GetModifierKeys())
            {
                // Right-click toggles selection: the marker is added if absent and removed if
                // present.
                var index = _visibleMarkers.IndexOf(markerTransferObject);
                if (index < 0)
                {
                    _visibleMarkers.Add(markerTransferObject);
                }
                else
                {
                    _visibleMarkers.RemoveAt(index);
                }
            }
            else if (InputEx.GetControlKeys() && Input.GetMouseButtonDown(1))
            {
                // The trail copies the marker's color and radius before its own Start runs. It is
                // parented under this controller.
                var trailObject = new GameObject(markerTransferObject.name);
                var trail = trailObject.EnsureComponent<MarkerTrail>();
                trail.MarkerTransform = markerTransferObject.transform;
                trail.Color = markerTransferObject.Color;
                trail.Radius = markerTransferObject.Radius;
                trailObject.transform.SetParent(transform);
            }
        }

        // Vertices are assigned before indices, because SetIndices checks the indices against the
        // current vertex count.
        _mesh.vertices = _vertices.ToArray();
        _mesh.SetIndices(_indices.ToArray(), MeshTopology.Lines, 0);
        _mesh.SetColors(_colors.ToArray());
        _material.color = Color;

        // Runs after the mesh lists are complete, since the colliders read ray end points from
        // _vertices.
        UpdateCapsuleColliders();
    }
    #endregion MonoBehaviour
}
