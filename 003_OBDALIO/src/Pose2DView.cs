/*
 * Renders skeleton lines for one camera view into a RenderTexture shown on a RawImage over that
 * camera's feed. Each frame, Update keeps the texture sized to the target rect times Oversample,
 * moves the render Camera onto the camera's gizmo, and rebuilds the line mesh through DrawPose2D
 * when ShowPose2D is on. DrawPose2D groups skeleton markers by block id and places each joint just
 * past the near plane along that camera's ray. It then joins joint pairs listed in
 * Joints.JointLines. Start limits the camera to the Pose2D layer, so only these lines reach the
 * texture.
 */
using OBDALIO;
using OBDALIO.Unity.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Pose2DView : MonoBehaviour
{
    List<Vector3> _vertices = new List<Vector3>();
    List<int> _indices = new List<int>();
    List<Color> _colors = new List<Color>();

    public CameraView CameraView;
    public Camera Camera;
    public RectTransform TargetRect;
    public RawImage TargetRawImage;
    public CameraFeedImageView CameraFeedImageView;
    public float LineWidth = 1;
    public float Oversample = 1;

    public bool ShowPose2D;

    const string Pose2DLayerName = "Pose2D";

    CameraVisulizationContorller _cameraVisController;
    private Camera _camera;
    private Vector2 _renderTextureSize;
    private RenderTexture _renderTexture;
    private bool _isRTDirty;
    private Mesh _mesh;
    private MeshFilter _filter;
    private Material _material;
    private MeshRenderer _renderer;

    /// <summary>
    /// Size of the area to render. Dividing by the uvRect size gives the full image size the
    /// visible part is cut from. For example, a 400x300 rect with uvRect width 0.5 gives 800x300,
    /// and Oversample 3 gives 2400x900. Each side is clamped to 4..4096. If clamping changes the
    /// ratio, the height is recomputed from the width: 5000x1000 (aspect 5) becomes 4096x1000 and
    /// then 4096x819.
    /// </summary>
    private Vector2 GetTargetSize()
    {
        var size = TargetRect.rect.size;

        if (TargetRawImage)
        {
            size.x /= TargetRawImage.uvRect.width;
            size.y /= TargetRawImage.uvRect.height;
        }

        var aspect = size.x / size.y;
        size = new Vector2(Mathf.Clamp(size.x * Oversample, 4, 4096), Mathf.Clamp(size.y * Oversample, 4, 4096));

        if (size.x / size.y != aspect)
        {
            size.y = size.x / aspect;
        }

        size = size.Round(0);
        return size;
    }

    private void InitRenderTexture()
    {
        // The old texture is released before the reference is replaced.
        if (_renderTexture != null) _renderTexture.Release();

        var size = GetTargetSize();

        _renderTexture = new RenderTexture(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y), 24);
        TargetRawImage.texture = _renderTexture;
        Camera.targetTexture = _renderTexture;
        // Clearing to a transparent color lets the feed image show through everywhere except the
        // lines.
        Camera.clearFlags = CameraClearFlags.Color;
        Camera.backgroundColor = Color.clear;

        _isRTDirty = false;
        // Stores the texture's integer size, which Update compares against GetTargetSize.
        _renderTextureSize = new Vector2(_renderTexture.width, _renderTexture.height);
    }

    private void DrawPose2D(CameraView cameraView)
    {
        // The mesh is cleared before the checks, so any early return leaves nothing drawn.
        _mesh.Clear();
        _vertices.Clear();
        _indices.Clear();
        _colors.Clear();

        if (!ShowPose2D)
            return;

        if (!_cameraVisController) return;

        if (_cameraVisController.CameraViewByCameraId == null) return;

        if (cameraView == null) return;

        if (Singleton<ObjectDetectionConsumer>.Instance == null) return;

        if (Singleton<ObjectDetectionConsumer>.Instance.CameraIds == null) return;

        // Every camera id must have a view before cameraIndex is used to pick this camera's ray
        // from each marker.
        if (Singleton<ObjectDetectionConsumer>.Instance.CameraIds.Count !=
            _cameraVisController.CameraViewByCameraId.Count) return;

        var cameraIndex = Singleton<ObjectDetectionConsumer>.Instance.CameraIds.IndexOf(cameraView.Camera.Id);
        var viewPosition = cameraView.Gizmo.transform.position;

        var dictionary = new Dictionary<string, Vector3[]>();

        // Reused through ref on every iteration, and filled by TrySkeletonMarkerInfo for skeleton
        // markers.
        string blockId = null, jointLabel = null;
        foreach (var trackedMarker in Singleton<ObjectDetectionConsumer>.Instance.TrackedMarkers)
        {
            if (trackedMarker.TrackedMarker.TrySkeletonMarkerInfo(ref blockId, ref jointLabel))
            {
                var jointId = Joints.Parse(jointLabel);
                Vector3[] block;
                if (!dictionary.TryGetValue(blockId, out block))
                {
                    // One slot per joint id. Slots that are never set stay Vector3.zero, which the
                    // line loop treats as missing.
                    block = new Vector3[67];
                    dictionary[blockId] = block;
                }

                // The points sit 0.1 past the near plane. With the 0.1 near plane set by
                // Pose2DVisualizationController, they lie 0.2 from the gizmo, inside its far plane
                // of 1.
                var near = Camera ? Camera.nearClipPlane : Camera.main.nearClipPlane;
                near += 0.1f;

                var direction = trackedMarker.Rays.Value[cameraIndex];
                var position = cameraView.Gizmo.transform.position + direction.normalized * near;
                block[jointId] = position;
            }
        }

        foreach (var block in dictionary.Values)
        {
            foreach (var jointLine in Joints.JointLines)
            {
                // A line is skipped if either end is unset (zero) or sits exactly on the gizmo,
                // which is what a zero-length ray direction would produce.
                if (block[jointLine.From] == viewPosition || block[jointLine.From] == Vector3.zero ||
                    block[jointLine.To] == viewPosition || block[jointLine.To] == Vector3.zero) continue;

                // Each line gets its own two vertices, so joints shared by several lines are
                // stored more than once.
                _indices.Add(_vertices.Count);
                _vertices.Add(block[jointLine.From]);

                _indices.Add(_vertices.Count);
                _vertices.Add(block[jointLine.To]);

                _colors.Add(jointLine.Color);
                _colors.Add(jointLine.Color);
            }
        }

        _mesh.vertices = _vertices.ToArray();
        _mesh.SetIndices(_indices.ToArray(), MeshTopology.Lines, 0);
        _mesh.SetColors(_colors.ToArray());
        _material.color = Color.white;
        _material.SetFloat("_LineWidth", LineWidth);
        // The target's aspect ratio is passed so the shader can size the lines.
        _material.SetFloat("_AspectRatio", TargetRect.rect.width / TargetRect.rect.height);
    }

    private void Start()
    {
        _mesh = new Mesh();
        _filter = this.EnsureComponent<MeshFilter>();
        _renderer = this.EnsureComponent<MeshRenderer>();
        _material = new Material(Shader.Find("OBDALIO/UnlitLineColor"));
        _renderer.material = _material;
        _filter.mesh = _mesh;
        _material.color = Color.white;

        if (Camera)
        {
            // The renderer's object goes on the Pose2D layer, and the camera renders only that
            // layer, keeping scene content out of the texture.
            gameObject.SetLayer(Pose2DLayerName, false);
            Camera.cullingMask = LayerMask.GetMask(Pose2DLayerName);
        }

        // Found once by a scene search. If none exists, DrawPose2D returns without drawing.
        _cameraVisController = FindObjectOfType<CameraVisulizationContorller>();
    }

    private void Update()
    {
        // When the target UI is gone, the view removes itself and its separate camera object.
        if (!TargetRect)
        {
            if (Camera)
            {
                Destroy(Camera.gameObject);
            }

            Destroy(gameObject);
            return;
        }

        if (Camera && TargetRawImage)
        {
            if (_renderTexture == null)
            {
                InitRenderTexture();
            }
            else if (GetTargetSize() != _renderTextureSize)
            {
                _isRTDirty = true;
                _renderTextureSize = GetTargetSize();
            }
            else if (_isRTDirty)
            {
                InitRenderTexture();
            }

            // The render camera follows the gizmo each frame, so world-space joint points project
            // the way the real camera sees them.
            Camera.transform.SetPositionAndRotation(CameraView.Gizmo.transform.position, CameraView.Gizmo.transform.rotation);
        }


        if (ShowPose2D)
        {
            _renderer.enabled = true;
            if (TargetRawImage)
            {
                TargetRawImage.enabled = true;
                // The overlay uses the same uvRect as the feed, so both are cropped the same way.
                TargetRawImage.uvRect = CameraFeedImageView.RawImage.uvRect;
            }

            DrawPose2D(CameraView);
        }
        else
        {
            if (TargetRawImage)
            {
                TargetRawImage.enabled = false;
            }
            _renderer.enabled = false;
        }
    }
}
