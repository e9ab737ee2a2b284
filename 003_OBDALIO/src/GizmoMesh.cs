/*
 * Shows a mesh as lines: either the edges of every triangle of a readable source mesh, or a
 * polyline through the Lines points. Refresh builds a new mesh and a new unlit color material on
 * each call. It runs at Start, or from Update when the mesh is missing; otherwise Update only
 * copies Color to the material.
 */
using OBDALIO.Unity.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class GizmoMesh : MonoBehaviour {

    MeshRenderer _renderer;
    MeshFilter _meshFilter;
    Mesh _mesh;
    Material _material;

    public Vector3[] Lines;
    public Mesh SourceMesh;

    public Color Color = Color.white;
 
    public void Refresh() {
        _mesh = new Mesh();

        _meshFilter = gameObject.EnsureComponent<MeshFilter>();
        _renderer = gameObject.EnsureComponent<MeshRenderer>();
        _renderer.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
        _renderer.sharedMaterial.color = Color;

        if (SourceMesh)
        {
            
            // Vertex data can't be read from a mesh without read access, so this case only logs an
            // error.
            if (SourceMesh.isReadable == false)
            {
                Debug.LogError("Failed in GizmoMesh.Refresh(). Source mesh is readonly.");
            }
            else if (SourceMesh.vertices.Length == 0)
            {
                Debug.LogError("Failed in GizmoMesh.Refresh(). Source mesh has no vertices.");
            }
            else
            {
                var indices = new List<int>();

                for (var i = 0; i < SourceMesh.triangles.Length; i += 3)
                {
                    var a = SourceMesh.triangles[i];
                    var b = SourceMesh.triangles[i + 1];
                    var c = SourceMesh.triangles[i + 2];

                    // Each triangle becomes three separate line pairs: a-b, b-c and c-a. An edge
                    // shared by neighbouring triangles is emitted once per triangle.
                    indices.Add(a);
                    indices.Add(b);
                    indices.Add(b);
                    indices.Add(c);
                    indices.Add(c);
                    indices.Add(a);
                }

                _mesh.vertices = SourceMesh.vertices;
                _mesh.SetIndices(indices.ToArray(), MeshTopology.Lines, 0);
            }
        }
        else if (Lines != null && Lines.Length > 1) {
            _mesh.vertices = Lines;
            // The indices run 0 to n-1 in order, so the strip connects the points as listed; at
            // least two points are required.
            _mesh.SetIndices(Enumerable.Range(0, Lines.Length).ToArray(), MeshTopology.LineStrip, 0);
        
        }

        // A fresh mesh returns an empty vertex array, so when neither source applied, the filter
        // keeps its previous mesh.
        if (_mesh.vertices?.Length > 1)
        {
            _meshFilter.sharedMesh = _mesh;
        }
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
    }
}
