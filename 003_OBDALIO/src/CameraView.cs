using System;
using System.Linq;
using OBDALIO.Unity.SDK;
using TMPro;
using UnityEngine;

/// <summary>
/// Pairs a camera with its scene gizmo, indicator and optional feed panels, and destroys them
/// together.
/// </summary>
public class CameraView
{
    /// <summary>
    /// The camera object 
    /// </summary>
    public ICamera Camera { get; private set; }

    //The meshes associated with the gizmo
    private readonly GizmoMesh[] _gizmoMeshes;

    //The rendered associated with the gizmo
    private Renderer[] _gizmoRenderers;

    /// <summary>
    /// Gets the root gizmo object of this camera view
    /// </summary>
    public readonly GameObject Gizmo;

    /// <summary>
    /// Gets the camera indication of this camera view
    /// </summary>
    public readonly ServiceIndicator Indicator;

    /// <summary>
    /// The camera feed view associated with the camera view
    /// </summary>
    public CameraFeedImageView FeedView;

    /// <summary>
    /// The camera feed view associated with the camera's viewport
    /// </summary>
    public CameraFeedImageView ViewportFeedView;

    /// <summary>
    /// Gets the gizmo color
    /// </summary>
    public Color GizmoColor
    {
        // Reports the first mesh colour only. If there are no meshes, it falls back to white.
        get => _gizmoMeshes?.FirstOrDefault()?.Color ?? Color.white;
        set
        {
            if (_gizmoMeshes == null) return;
            foreach (var meshInfo in _gizmoMeshes)
                meshInfo.Color = value;
        }
    }

    /// <summary>
    /// Gets a flag indicating if the mouse is hovering over the camera gizmo
    /// </summary>
    public bool IsMouseHover;

    /// <summary>
    /// Gets/Sets a flag indicating whether the camera video recording is disabled or not
    /// </summary>
    public bool IsVideoRecordingEnabled = true;

    /// <summary>
    /// Initialize an instance of the cameraView class
    /// </summary>
    /// <param name="camera">The camera associated with this camera view</param>
    /// <param name="gizmo">The camera gizmo</param>
    /// <param name="indicator">The camera indicator</param>
    public CameraView(ICamera camera, GameObject gizmo, ServiceIndicator indicator)
    {
        Camera = camera;
        Indicator = indicator;
        Gizmo = gizmo;
        // Inactive children are included, so renderers of hidden parts are collected too.
        _gizmoRenderers = Gizmo.GetComponentsInChildren<Renderer>(true);
        // Both objects take the camera id as their name, so they can be found by id in the
        // hierarchy.
        Gizmo.name = indicator.name = camera.Id;
        // Without the includeInactive flag, only meshes under active objects are found. Meshes
        // hidden at construction never receive GizmoColor.
        _gizmoMeshes = Gizmo.GetComponentsInChildren<GizmoMesh>();
        // Places the gizmo at construction time. FeedView is still null here, so no width is set.
        Update(Camera);
    }

    /// <summary>
    /// Updates this camera view when the associated camera has changed
    /// </summary>
    /// <param name="camera">The camera with the updated state</param>
    public void Update(ICamera camera)
    {
        Camera = camera;
        Gizmo.transform.SetLocalToWorld(camera.LocalToWorld);
        // Width follows height to keep the camera aspect. For example, a height of 240 at 16:9
        // gives 427.
        if (FeedView)
            FeedView.Width = Mathf.RoundToInt(FeedView.Height * camera.AspectRatio);
    }

    /// <summary>
    /// Destroys the image feed view associated with this camera view
    /// </summary>
    public void DestroyFeed()
    {
        if (FeedView)
        {
            // The animated rect's target is a separate object, so it has to be destroyed
            // separately or it would be left behind.
            var animatedRect = FeedView.GetComponent<AnimatedRect>();
            if (animatedRect && animatedRect.Target)
                UnityEngine.Object.Destroy(animatedRect.Target.gameObject);
            UnityEngine.Object.Destroy(FeedView.gameObject);
            // Clearing the field makes repeated calls do nothing. ViewportFeedView is left
            // untouched.
            FeedView = null;
        }
    }

    /// <summary>
    /// Destroys the feed, gizmo, and indicator of this camera view if valid
    /// </summary>
    public void Destroy()
    {
        DestroyFeed();
        if (Indicator)
        {
            UnityEngine.Object.Destroy(Indicator.gameObject);
        }
        // The gizmo is destroyed without a check, so it must have been assigned.
        UnityEngine.Object.Destroy(Gizmo);
    }

    /// <summary>
    /// Sets the camera gizmo visibility
    /// </summary>
    /// <param name="visibility">The new visibility value (true to show, false to hide)</param>
    public void SetGizmoVisibility(bool visibility)
    {
        Gizmo.SetActive(visibility);
    }
}
