using System;
using OBDALIO.Unity.SDK;
using UnityEngine;

/// <summary>
/// A cloud of points, drawn as a point mesh; the material's _PointSize gives the size of the points.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class PointCloud : MonoBehaviour
{
    private Mesh _mesh;

    public Vector3[] Points => _mesh ? _mesh.vertices : Array.Empty<Vector3>();

    public void SetPoints(Vector3[] points, float size)
    {
        if (!_mesh)
        {
            _mesh = new Mesh { name = name };
            GetComponent<MeshFilter>().mesh = _mesh;
        }
        _mesh.Clear();
        _mesh.vertices = points;
        var indices = new int[points.Length];
        for (int i = 0; i < indices.Length; i++)
        {
            indices[i] = i;
        }
        _mesh.SetIndices(indices, MeshTopology.Points, 0);
        var material = GetComponent<MeshRenderer>().sharedMaterial;
        if (material)
        {
            material.SetFloat("_PointSize", size);
        }
    }
}
