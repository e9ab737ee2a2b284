/*
 * Draws a growing line that follows a marker's transform. Start creates the mesh, filter, renderer
 * and a point-cloud material, then copies Color and Radius into the shader. Each frame, Update
 * reads the current points back from the mesh, adds the marker's position if it moved, and
 * rebuilds the line strip through SetTrail. SetTrail calls Start itself when no mesh exists yet,
 * so it works before Unity runs Start. If the marker transform is gone and IsMatchMarkerLifecycle
 * is set, the trail object destroys itself.
 */
using OBDALIO.Unity.SDK;
using System.Linq;
using UnityEngine;

public class MarkerTrail : MonoBehaviour
{
    /// <summary>
    /// Indicates whether the trail should match the marker lifecycle. The trail will be destroyed when the marker is destroyed.
    /// </summary>
    public bool IsMatchMarkerLifecycle = true;
    public Color Color = Color.white;

    [Tooltip("The radius of the particles in meters")]
    public float Radius = 0.05f;

    public bool RealtimeUpdate = true;
    public Vector3[] Vertices => _vertices;

    private Vector3[] _vertices;
    private Mesh _mesh;
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;
    private Material _material;

    public Transform MarkerTransform;

    void Start()
    {
        if (!_mesh)
        {
            _mesh = new Mesh();
            _meshFilter = this.EnsureComponent<MeshFilter>();
            _meshRenderer = this.EnsureComponent<MeshRenderer>();
            _material = new Material(Shader.Find("OBDALIO/PointCloudShader"));
            _meshFilter.mesh = _mesh;
            _meshRenderer.sharedMaterial = _material;
        }

        _material.SetColor("_StartColor", Color);
        _material.SetColor("_EndColor", Color);
        // Start size is half the end size: Radius 0.05 gives _StartSize 0.003125 and _EndSize
        // 0.00625.
        _material.SetFloat("_StartSize", Radius * 0.125f / 2);
        _material.SetFloat("_EndSize", Radius * 0.125f);
    }

    public void SetTrail(Vector3[] v)
    {
        if (!_mesh)
            Start();
        // ToArray makes a copy, so later edits to the caller's array do not change Vertices.
        _vertices = v.ToArray();
        _mesh.Clear();
        // Above 65535 vertices the 32-bit format is chosen, and it is set before the vertices are
        // assigned, because a 16-bit index mesh cannot take more.
        _mesh.indexFormat = _vertices.Length > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
        _mesh.vertices = _vertices;
        // The indices 0..n-1 in a LineStrip join each point to the next, so n points give n-1
        // segments.
        _mesh.SetIndices(Enumerable.Range(0, v.Length).ToArray(), MeshTopology.LineStrip, 0);
    }

    void Update()
    {
        if (!RealtimeUpdate)
            return;

        // Destroy is deferred, so the check below still returns this frame instead of reading the
        // missing transform.
        if (!MarkerTransform && IsMatchMarkerLifecycle)
            Destroy(gameObject);

        if (!MarkerTransform)
            return;

        // Each frame copies the whole vertex array, so the cost grows with the length of the
        // trail.
        var verticesList = _mesh.vertices.ToList();

        var currentMarkerPosition = MarkerTransform.position;
        // Skips a point when the marker has not moved. On an empty mesh, LastOrDefault is
        // Vector3.zero, so a marker that sits exactly at the origin adds no first point.
        if (verticesList.LastOrDefault() == currentMarkerPosition) return;

        verticesList.Add(currentMarkerPosition);

        SetTrail(verticesList.ToArray());
    }
}
