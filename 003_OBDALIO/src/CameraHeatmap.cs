/*
 * Each frame, this gathers camera poses from the visualization controller's camera views and from
 * the Cameras array. It packs their positions, forward vectors, horizontal and vertical FOVs and
 * frustum-plane coefficients into fixed-size arrays and uploads them to the renderer's material as
 * shader arrays. Camera views become Unity cameras by reusing one hidden child camera, which
 * AddCamera reads at once before the next view overwrites it. AddCamera also grows a ground-level
 * bounds box, which can reposition and rescale this object. Tracked persons' renderers get the
 * heatmap material while IsShowSkeletons is set and get their originals back otherwise or on
 * disable.
 */
using System;
using System.Linq;
using OBDALIO.Unity.SDK;
using UnityEngine;

/// <summary>
/// This class controls the visualization of cameras as a heatmap.
/// It calculates the frustum planes of each camera and passes them to the material to render.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class CameraHeatmap : MonoBehaviour
{
    public const int MAX_CAMERAS = 128;
    private readonly Plane[] _frustumPlanes = new Plane[6];
    /// <summary>
    /// Arrays are allocated once at MAX_CAMERAS size, and entries past _cameraCount are not cleared
    /// between frames, so _NumCams carries how many entries are current; plane data uses six slots
    /// per camera, indexed camera * 6 + plane.
    /// </summary>
    private readonly Vector4[] _planeCoeffs = new Vector4[MAX_CAMERAS * 6];
    private readonly Vector4[] _camPositions = new Vector4[MAX_CAMERAS];
    private readonly Vector4[] _camForwards = new Vector4[MAX_CAMERAS];
    private readonly float[] _fovH = new float[MAX_CAMERAS];
    private readonly float[] _fovV = new float[MAX_CAMERAS];
    private Renderer _renderer;
    private Material _material;
    private Camera _tmpCamera;
    private int _cameraCount;
    private Bounds _bounds;

    [Tooltip("The Controller responsible for the visualization of cameras.")]
    public CameraVisulizationContorller CameraVisulizationContorller;
    [Tooltip("Array of Cameras to be included in the heatmap visualization.")]
    public Camera[] Cameras;
    [Tooltip("Defines the maximum number of cameras that can be included in the heatmap visualization.")]
    public int MaxCameras = MAX_CAMERAS;
    [Tooltip("Defines the heatmap size margin in meters from the tight fit bounds that encapsulate all of cameras' positions.")]
    public float BoundsMargin = 2f;
    public bool AdjustTransform = true;
    [Tooltip("Toggles the visualization of skeletons' heatmap.")]
    public bool IsShowSkeletons;

    void Reset()
    {
        CameraVisulizationContorller = FindObjectOfType<CameraVisulizationContorller>();
    }

    void OnDisable()
    {
        UpdateSkeletonHeatmap(false);
    }

    void Start()
    {
        if (!CameraVisulizationContorller)
        {
            Debug.LogWarning("Cannot start CameraHeatmap, CameraVisulizationContorller is not set.");
        }

        _renderer = GetComponent<Renderer>();
        // In the editor the shared material is used, so uploads change the asset and every
        // renderer using it; at runtime renderer.material gives this renderer its own instance.
        _material = Application.isEditor ? _renderer.sharedMaterial : _renderer.material;
        if (!_material)
        {
            Debug.LogError("Cannot start CameraHeatmap, material is missing.");
            enabled = false;
        }
    }

    void InitTmpCamera()
    {
        // Any leftover child of this name is removed first so repeated initialization does not
        // pile up duplicates; DestroyImmediate is used outside play mode, where Destroy cannot be
        // used.
        var tmpCamera = transform.Find("TempHeatmapCamera");
        if (tmpCamera != null)
        {
            if (Application.isPlaying)
            {
                Destroy(tmpCamera.gameObject);
            }
            else
            {
                DestroyImmediate(tmpCamera.gameObject);
            }
        }

        _tmpCamera = new GameObject("TempHeatmapCamera").AddComponent<Camera>();
        _tmpCamera.transform.SetParent(transform);
        // Kept disabled so it never renders; it only serves as a source for FOV and frustum
        // planes.
        _tmpCamera.enabled = false;
    }

    /// <summary>
    /// Returns the one shared temporary camera, so the result is only valid until the next call and
    /// must be consumed right away, as Update does by passing it straight to AddCamera.
    /// </summary>
    Camera ToCamera(CameraView cameraView, float nearClip = 0.1f, float farClip = 1000f)
    {
        if (!_tmpCamera)
        {
            InitTmpCamera();
        }

        _tmpCamera.transform.SetPositionAndRotation(cameraView.Gizmo.transform.position, cameraView.Gizmo.transform.rotation);
        _tmpCamera.aspect = cameraView.Camera.AspectRatio;
        _tmpCamera.fieldOfView = cameraView.Camera.VerticalFOV;
        _tmpCamera.nearClipPlane = nearClip;
        _tmpCamera.farClipPlane = farClip;

        return _tmpCamera;
    }

    void AddCamera(Camera camera)
    {
        // The cap is the smaller of the inspector value and the array size, so a MaxCameras above
        // 128 cannot write past the arrays.
        if (_cameraCount >= Mathf.Min(MaxCameras, MAX_CAMERAS))
        {
            return;
        }

        var pos = camera.transform.position;
        _camPositions[_cameraCount] = camera.transform.position;
        _camForwards[_cameraCount] = camera.transform.forward;
        // Horizontal FOV derived from vertical FOV and aspect. For example, 60° at 16/9 gives about 91.5°.
        _fovH[_cameraCount] = Camera.VerticalToHorizontalFieldOfView(camera.fieldOfView, camera.aspect);
        _fovV[_cameraCount] = camera.fieldOfView;

        // Get the camera position at y = 0 for the bounds computation
        var p0 = new Vector3(pos.x, 0, pos.z);
        _bounds.Encapsulate(p0);

        // Get camera frustum planes
        GeometryUtility.CalculateFrustumPlanes(camera, _frustumPlanes);

        // Assign plane equation coefficients to plane coeffs (0 -> left, 1 -> right, 2 -> bottom, 3 -> top)
        // Assuming _FrustumPlanes itself is sorted so that planes 0-5 are #0-#5 of camera i
        for (var j = 0; j < 6; ++j)
        {
            // Each plane is stored as (normal.x, normal.y, normal.z, distance).
            _planeCoeffs[_cameraCount * 6 + j] = new Vector4(
                _frustumPlanes[j].normal.x,
                _frustumPlanes[j].normal.y,
                _frustumPlanes[j].normal.z,
                _frustumPlanes[j].distance);
        }

        _cameraCount++;
    }

    void Update()
    {
        // With ExecuteInEditMode, Update can run before Start has set the renderer, so
        // initialization is run lazily here.
        if (!_renderer)
        {
            Start();
        }

        if ((!CameraVisulizationContorller && Cameras == null) || (!_renderer || !_material))
        {
            return;
        }

        var cameraViews = Array.Empty<CameraView>();
        if (CameraVisulizationContorller && CameraVisulizationContorller.CameraViewByCameraId != null)
        {
            cameraViews = CameraVisulizationContorller.CameraViewByCameraId?.Values?.ToArray();
        }

        // Count and bounds reset every frame; controller camera views fill slots first and the
        // Cameras array takes what is left.
        _cameraCount = 0;
        // Starting as an 8 m box at the origin means the bounds always contain the origin, and
        // encapsulating y = 0 points never widens its height.
        _bounds = new Bounds(Vector3.zero, Vector3.one * 8);
        foreach (var cameraView in cameraViews)
        {
            // This check uses MaxCameras alone; AddCamera also enforces the 128 array limit.
            if (_cameraCount >= MaxCameras)
            {
                break;
            }

            if (cameraView == null || !cameraView.Gizmo)
            {
                this.LogError("Camera view is invalid.");
                continue;
            }

            AddCamera(ToCamera(cameraView));
        }

        foreach (var camera in Cameras ?? Array.Empty<Camera>())
        {
            if (_cameraCount >= MaxCameras)
            {
                break;
            }

            if (camera == null)
            {
                Debug.LogWarning("Camera is invalid.");
                continue;
            }

            AddCamera(camera);
        }

        _material.SetVectorArray("_FrustumPlanes", _planeCoeffs);
        _material.SetVectorArray("_CamPos", _camPositions);
        _material.SetVectorArray("_CamForward", _camForwards);
        _material.SetFloatArray("_FovH", _fovH);
        _material.SetFloatArray("_FovV", _fovV);
        _material.SetInt("_NumCams", _cameraCount);

        UpdateSkeletonHeatmap(true);

        // The margin is added to the full size, so each side grows by half of BoundsMargin.
        _bounds.size += new Vector3(BoundsMargin, 0, BoundsMargin);
        if (AdjustTransform)
        {
            transform.position = _bounds.center;
            // Example: one camera at x = 10 with the initial box spanning -4..4 gives x range
            // -4..10, center 3, size 14; a margin of 2 makes it 16, so localScale.x becomes 1.6.
            transform.localScale = _bounds.size / 10f;
        }
    }

    void UpdateSkeletonHeatmap(bool enable)
    {
        // Called with enable true every frame, so toggling IsShowSkeletons off restores the
        // skeleton materials on the next Update.
        var isApply = enable && IsShowSkeletons;
        if (!SkeletonConsumer.Instance || SkeletonConsumer.Instance.Persons == null)
        {
            return;
        }

        foreach (var p in SkeletonConsumer.Instance.Persons)
        {
            var renderers = p.Model.GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
            {
                var heatmap = r.GetComponent<HeatmapRenderer>();
                // On first application the original shared materials are saved and every material
                // slot is replaced by the heatmap material, keeping the slot count unchanged.
                if (isApply && !heatmap)
                {
                    heatmap = r.gameObject.AddComponent<HeatmapRenderer>();
                    heatmap.Owner = this;
                    heatmap.OriginalMaterials = r.sharedMaterials.ToArray();
                    r.materials = Enumerable.Repeat(_material, heatmap.OriginalMaterials.Length).ToArray();
                }
                else if (!isApply && heatmap && heatmap.Owner == this)
                {
                    r.materials = r.sharedMaterials = heatmap.OriginalMaterials;
                    Destroy(heatmap);
                }
            }
        }
    }

    /// <summary>
    /// Marker component recording which heatmap swapped a renderer's materials and what they were
    /// before.
    /// </summary>
    public class HeatmapRenderer : MonoBehaviour
    {
        public CameraHeatmap Owner;
        public Material[] OriginalMaterials;
    }
}
