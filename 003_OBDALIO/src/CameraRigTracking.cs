/*
 * Makes the viewport camera follow a tracked camera rig while streaming the matching camera feed,
 * and keeps a calibration offset between the rig and its child camera. A right click over a camera
 * view starts tracking when the control keys reported by InputEx are held, or runs calibration
 * when the alt keys are held. The escape key stops tracking. The offset is a 4x4 matrix stored in
 * PlayerPrefs as 16 floats, loaded in Start and applied to the rig's child camera whenever
 * tracking finds the rig. The tracking coroutine and StopTracking share _isTracking and the
 * viewport pose recorded at the start.
 */
using System;
using System.Collections;
using System.Linq;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using UnityEngine;
using Input = UnityEngine.Input;

public class CameraRigTracking : MonoBehaviour
{
    /// <summary>
    /// Pose of the camera relative to the tracked rig; it stays identity until a calibration is
    /// loaded or made, so an uncalibrated camera sits at the rig's origin.
    /// </summary>
    private Matrix4x4 _cameraToTracked = Matrix4x4.identity;
    private bool _isTracking = false;
    /// <summary>
    /// Viewport pose captured when tracking begins; StopTracking puts the camera back there.
    /// </summary>
    private Matrix4x4 _cameraInitialLocalToWorld;

    /// <summary>
    /// Prefix matched against tracked object names; the first tracked object whose name starts with
    /// it is taken as the rig.
    /// </summary>
    [SerializeField] public string CameraRigName = "CameraRig";

    public KeyCode EscapeShortcutKey = KeyCode.Escape;

    public Camera ViewportCamera;

    public CameraFeedImageView FeedView;

    /// <summary>
    /// Key into CameraViewByCameraId that picks the feed to stream; Update sets it from the hovered
    /// view before tracking starts.
    /// </summary>
    public string CameraId = "";
    
    private IEnumerator TrackingCoroutine()
    {
        // If the rig or feed can't be found, the flag is cleared before anything changes, so
        // Escape won't later call StopTracking and restore a pose that was never recorded.
        var trackedRig =
            Singleton<ObjectDetectionConsumer>.Instance.TrackedObjects.FirstOrDefault(
                t => t.gameObject.name.StartsWith(CameraRigName));
        if (trackedRig == null)
        {
            Debug.LogError("Could not find tracked camera rig.");
            _isTracking = false;
            yield break;
        }

        var cameraVisualizer = FindObjectOfType<CameraVisulizationContorller>();
        CameraView cameraView;
        if (!cameraVisualizer.CameraViewByCameraId.TryGetValue(CameraId, out cameraView))
        {
            Debug.LogError($"Could not find camera feed: {CameraId}.");
            _isTracking = false;
            yield break;
        }
        // Only the position and rotation of the calibration are applied; its scale is discarded.
        _cameraToTracked.Decompose(out var cameraPosition, out var cameraRotation, out var _);

        // Passing true also finds a camera on an inactive child.
        var trackedCamera = trackedRig.gameObject.GetComponentInChildren<Camera>(true);
        trackedCamera.transform.localPosition = cameraPosition;
        trackedCamera.transform.localRotation = cameraRotation;
        
        // Recorded before the viewport starts moving, so the restore in StopTracking returns to
        // the pre-tracking pose.
        _cameraInitialLocalToWorld = ViewportCamera.transform.localToWorldMatrix;
        
        FeedView.gameObject.SetActive(true);
        FeedView.StartStreaming(cameraView);
        cameraVisualizer.Grid.SetActive(false);
        cameraVisualizer.ShowCameraGizmos = false;
        // Runs once per frame until StopTracking clears the flag and stops the coroutine.
        while (_isTracking)
        {
            // ReSharper disable once InvertIf
            if (!trackedCamera)
            {
                // If the tracked camera was destroyed, the rig is looked up again each frame, and
                // the calibration is reapplied once it reappears.
                trackedRig =
                    Singleton<ObjectDetectionConsumer>.Instance.TrackedObjects.FirstOrDefault(
                        t => t.gameObject.name.StartsWith(CameraRigName));
                if (trackedRig != null)
                {
                    trackedCamera = trackedRig.gameObject.GetComponentInChildren<Camera>(true);
                    trackedCamera.transform.localPosition = cameraPosition;
                    trackedCamera.transform.localRotation = cameraRotation;
                }
            }

            // The viewport copies the world pose of the tracked camera; while the rig is missing,
            // the viewport keeps its last pose.
            if (trackedCamera)
            {
                ViewportCamera.transform.SetPositionAndRotation(trackedCamera.transform.position,
                    trackedCamera.transform.rotation);
            }

            yield return null;
        }
    }

    /// <summary>
    /// An active session is stopped first so its coroutine ends and the viewport is restored before
    /// the new run records its initial pose.
    /// </summary>
    private void StartTracking()
    {
        if (_isTracking)
        {
            StopTracking();
        }
        _isTracking = true;
        StartCoroutine(TrackingCoroutine());
    }

    private void StopTracking()
    {
        _isTracking = false;
        // This stops every coroutine on this component, not only the tracking loop.
        StopAllCoroutines();

        FeedView.StopStreaming();
        FeedView.gameObject.SetActive(false);
        
        ViewportCamera.transform.SetLocalToWorld(_cameraInitialLocalToWorld);

        var cameraVisualizer = FindObjectOfType<CameraVisulizationContorller>();
        cameraVisualizer.Grid.SetActive(true);
        cameraVisualizer.ShowCameraGizmos = true;
    }

    /// <summary>
    /// Produces the keys "_cameraToTracked_0" through "_cameraToTracked_15", one for each matrix
    /// element.
    /// </summary>
    private string GetKey(int i) => $"{"_cameraToTracked"}_{i}";

    private void LoadCalibration()
    {
        // The presence of element 0 counts as a stored calibration; otherwise the identity offset
        // is kept.
        if (!PlayerPrefs.HasKey(GetKey(0)))
        {
            return;
        }
        // The single-index Matrix4x4 indexer is column-major, so index 5 is row 1, column 1, and
        // the same order is used when saving.
        for (int col = 0; col < 16; col++)
        {
            _cameraToTracked[col] = PlayerPrefs.GetFloat(GetKey(col));
        }
        Debug.Log("Camera to CameraRigTracker successfully loaded: " + _cameraToTracked);
    }

    private void SaveCalibration()
    {
        for (int col = 0; col < 16; col++)
        {
            PlayerPrefs.SetFloat(GetKey(col), _cameraToTracked[col]);
        }
        PlayerPrefs.Save();
    }
    
    private void CalibrateCamera(CameraView cameraView)
    {
        ObjectDetectionConsumer.TrackedInstance cameraObject =
            Singleton<ObjectDetectionConsumer>.Instance.TrackedObjects.FirstOrDefault(t =>
                t.gameObject.name.StartsWith(CameraRigName));

        if (cameraObject == null)
        {
            Debug.Log($"Could not find camera rig tracked item.");
            return;
        }

        // The calibration only changes in the confirm callback; the cancel action is null, so
        // cancelling leaves it untouched.
        MessageBox.Show("Store Camera Tracking Calibration", "Are you sure you want to override the existing calibration.",
            e =>
            {
                // Places the rig's child camera on the hovered view's gizmo pose, then reads its
                // matrix relative to the rig as the new offset.
                Camera childCamera = cameraObject.GetComponentInChildren<Camera>(true);
                childCamera.transform.SetLocalToWorld(cameraView.Gizmo.transform.localToWorldMatrix);
                _cameraToTracked = childCamera.transform.localToParentMatrix();
                SaveCalibration();
                Debug.Log("Camera to CameraRigTracker successfully calibrated and saved: " + _cameraToTracked);
            }, null, "", false, "<b>O</b>k", "<b>C</b>ancel", "", null, "", MessageBox.Icons.Warning);
    }

    private CameraView GetHoverCameraView()
    {
        // Returns the first camera view under the mouse, or null when none is hovered.
        return FindObjectOfType<CameraVisulizationContorller>()
            .CameraViewByCameraId.Values.FirstOrDefault(i => i.IsMouseHover);
    }

    void Start()
    {
        LoadCalibration();
    }

    void Update()
    {
        // Escape is checked first, and the branches are exclusive, so a frame performs at most one
        // action.
        if (Input.GetKeyUp(EscapeShortcutKey))
        {
           if (_isTracking)
           {
               StopTracking();
           }
        }
        else if (Input.GetMouseButtonDown(1) && InputEx.GetControlKeys())
        {
            // The hovered view's camera id becomes CameraId, and tracking starts or restarts on
            // it.
            CameraView cameraView = GetHoverCameraView();
            if (cameraView != null)
            {
                CameraId = cameraView.Camera.Id;
                StartTracking();
            }
        }
        else if (Input.GetMouseButtonDown(1) && InputEx.GetAltKeys())
        {
            // The alt variant calibrates against the hovered view instead of tracking it.
            CameraView cameraView = GetHoverCameraView();
            if (cameraView != null)
            {
                CalibrateCamera(cameraView);
            }
        }
    }
}
