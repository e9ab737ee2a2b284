/*
 * Keeps one Pose2DView for each camera feed image, plus one for the main viewport. Update toggles
 * ShowPose2D with the control keys and 2. It aims the viewport view at the controller's viewport
 * camera view and removes views whose camera gizmo is gone. It then creates a view and its render
 * camera for each feed that has none. Views live under Pose2DViewRoot and their cameras under
 * CameraRoot. Every view's settings are refreshed every frame.
 */
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using System.Linq;
using UnityEngine;

public class Pose2DVisualizationController : MonoBehaviour
{
    GameObject _camerasRoot;
    GameObject _pose2DViewRoot;

    public float LineWidth = 1;
    public CameraVisulizationContorller CameraVisulizationContorller;
    public RectTransform ViewportRect;
    public Camera ViewportCamera;
    Pose2DView _viewportPose2DView;

    public bool ShowPose2D;

    private void Start()
    {
        // This view gets no Camera or TargetRawImage, so its Update skips the render-texture path.
        var go = new GameObject("ViewportPose2DView", typeof(Pose2DView));
        _viewportPose2DView = go.GetComponent<Pose2DView>();
        _viewportPose2DView.TargetRect = ViewportRect;
        _viewportPose2DView.transform.SetParent(transform);
        _camerasRoot = new GameObject("CameraRoot");
        _pose2DViewRoot = new GameObject("Pose2DViewRoot");
        _camerasRoot.transform.SetParent(transform);
        _pose2DViewRoot.transform.SetParent(transform);
    }

    private void Update()
    {
        if(InputEx.GetControlKeys())
        {
            if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
                ShowPose2D = !ShowPose2D;
        }

        _viewportPose2DView.CameraView = CameraVisulizationContorller.ViewportCameraView;
        _viewportPose2DView.gameObject.SetActive(_viewportPose2DView.CameraView != null);
        _viewportPose2DView.LineWidth = LineWidth;
        // The viewport lines show only when the viewport camera sits within 1 mm of the viewed
        // camera's gizmo, so they line up with that camera's view.
        _viewportPose2DView.ShowPose2D = ShowPose2D &&_viewportPose2DView.CameraView?.Gizmo && Vector3.Distance(ViewportCamera.transform.position, _viewportPose2DView.CameraView.Gizmo.transform.position) < 1e-3f;

        // The list is a snapshot. Destroy is deferred, so views removed below are still present
        // for the rest of this frame.
        var pose2DViews = _pose2DViewRoot.GetComponentsInChildren<Pose2DView>().ToList();

        foreach (var pose2DView in pose2DViews)
        {
            if(pose2DView.CameraView?.Gizmo == null)
            {
                if (pose2DView.Camera)
                    Destroy(pose2DView.Camera.gameObject);
                Destroy(pose2DView.gameObject);
            }
        }

        foreach (var cameraView in CameraVisulizationContorller.CameraViewByCameraId.Values)
        {
            // FeedView is preferred. ViewportFeedView is used only when FeedView is missing.
            var feedView = cameraView.FeedView ? cameraView.FeedView : cameraView.ViewportFeedView;

            if (feedView)
            {
                // Views are matched to feeds by their image view, so each feed keeps one view
                // across frames.
                var pose2DView = pose2DViews.FirstOrDefault(p => p.CameraFeedImageView == feedView);

                if (!pose2DView)
                {
                    var go = new GameObject("", typeof(Pose2DView));
                    go.transform.SetParent(_pose2DViewRoot.transform, true);
                    pose2DView = go.GetComponent<Pose2DView>();
                    
                    go = new GameObject("", typeof(Camera));
                    pose2DView.Camera = go.GetComponent<Camera>();
                    // Depth -1 renders before cameras with higher depth. The 0.1 to 1 clip range
                    // holds the points DrawPose2D places at 0.2.
                    pose2DView.Camera.depth = -1;
                    pose2DView.Camera.nearClipPlane = 0.1f;
                    pose2DView.Camera.farClipPlane = 1;
                    pose2DView.Camera.transform.SetParent(_camerasRoot.transform);
                    // Uses the physical camera's vertical field of view, so projected points line
                    // up with its feed.
                    pose2DView.Camera.fieldOfView = cameraView.Camera.VerticalFOV;

                    pose2DView.TargetRawImage = feedView.Pose2DRawImage;
                    pose2DView.TargetRect = pose2DView.TargetRawImage.GetComponent<RectTransform>();
                    pose2DView.CameraFeedImageView = feedView;
                }

                pose2DView.name = "Pose2DView: " + cameraView.Camera.Id;
                pose2DView.Camera.name = "Pose2DView-Cam: " + cameraView.Camera.Id;
                // The viewport feed renders at three times the target size.
                pose2DView.Oversample = feedView == cameraView.ViewportFeedView ? 3 : 1;

                pose2DView.CameraView = cameraView;
                // Set at the origin with no rotation, because DrawPose2D writes world-space
                // positions as mesh vertices.
                pose2DView.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
                pose2DView.LineWidth = LineWidth;
                pose2DView.ShowPose2D = ShowPose2D;
            }
        }
    }
}
