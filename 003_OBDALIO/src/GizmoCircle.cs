/*
 * Builds a flat, filled circle or sector mesh in the local XZ plane and keeps its material color
 * in step, both in the editor and in play. Refresh creates the mesh and picks the material once,
 * and RefreshMesh regenerates the geometry. Update rebuilds the mesh only when Angle or
 * Subdivisions differ from the values last used.
 */
using UnityEngine;
 
[RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class GizmoCircle : MonoBehaviour {

    MeshRenderer _renderer;
    MeshFilter _meshFilter;
    Mesh _mesh;

    public Material Material;

    public Color Color = Color.white;
    public float Radius = 1.0f;
    public float Angle = 360;
    public int Subdivisions = 64;

    private float _previousAngle;
    private int _previousSubdivisions;
 
    public void RefreshMesh() {
        // There are at least 3 segments; the clamp writes back to the public field.
        Subdivisions = Mathf.Max(3, Subdivisions);
 
        var vertices = new System.Collections.Generic.List<Vector3>();
        vertices.Add(Vector3.zero);
        var indices = new System.Collections.Generic.List<int>();
 
        // Vertex 0 is the centre, and rim vertex k sits at list index k+1, running from 0 to Angle
        // degrees. For example, Angle 90 with 64 subdivisions steps about 0.0245 radians and gives
        // 66 vertices.
        float dTheta = (Mathf.Deg2Rad * Angle) / Subdivisions;
 
        for (var i = 0; i <= Subdivisions; i++) {
 
            float theta = i * dTheta;

            float x = Mathf.Cos(theta) * Radius;
            float z = Mathf.Sin(theta) * Radius;
 
            vertices.Add(new Vector3(x, 0, z));
            if (i > 0) {
                // Each triangle joins the centre with the previous rim vertex (index i) and the
                // current one (index i+1).
                indices.Add(0);
                indices.Add(i);
                indices.Add(i + 1);
            }
        }

        if (Angle >= 360)
        {
            indices.Add(0);
            indices.Add(Subdivisions);
            indices.Add(1);
        }
 
        _mesh.Clear();
        _mesh.vertices = vertices.ToArray();
        _mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
        _mesh.RecalculateNormals();
        _mesh.RecalculateBounds();
 
        _meshFilter.sharedMesh = _mesh;
    }
 
    public void Refresh() {
 
        if (!_mesh) {
            _mesh = new Mesh();
            _meshFilter = GetComponent<MeshFilter>();
            _renderer = GetComponent<MeshRenderer>();
            // Without an assigned Material, a new unlit color material is made. With one, the
            // color below is written to that shared asset, so other renderers using it change too.
            _renderer.sharedMaterial = Material ? Material : new Material(Shader.Find("Unlit/Color"));
 
        }
 
        _renderer.sharedMaterial.color = Color;
        RefreshMesh();
    }
 
    void Start() {
        Refresh();
    }

    void Update()
    {
        if (!_mesh) Refresh();
 
        if (_renderer && _renderer.sharedMaterial) {
            _renderer.sharedMaterial.color = Color;
        }
 
        // Radius changes don't pass this check; they appear on the next Refresh or RefreshMesh
        // call.
        if (Angle != _previousAngle || Subdivisions != _previousSubdivisions) {
            RefreshMesh();
            _previousAngle = Angle;
            _previousSubdivisions = Subdivisions;
        }
    }
}
