/*
 * Draws one Euler-angle component of a rotation curve as a line strip. Start creates the mesh and
 * an unlit material in Color, so it must run before UpdateCurve. UpdateCurve turns keyframes into
 * Euler angles, optionally filtered, and rebuilds the vertices from them.
 */
using System.Collections.Generic;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Recorder;
using UnityEngine;

public class Graph : MonoBehaviour
{
    MeshFilter _meshFilter;
    MeshRenderer _renderer;
    Mesh _mesh;

    public Color Color;
    public GraphAxis Axis;
    public bool IsApplyEularFilter;

    public void UpdateCurve(List<QuaternionKeyframe> curve)
    {
        var vertices = new Vector3[curve.Count];
        var indices = new int[curve.Count];

        // The enum's integer value selects which Euler component is plotted.
        int axis = (int)Axis;

        var eulerAngles = IsApplyEularFilter ? OBDALIO.Unity.SDK.Recorder.AnimationCurve.GetEulerFilteredRotations(curve) : OBDALIO.Unity.SDK.Recorder.AnimationCurve.GetEulerRotations(curve);
        for (var i = 0; i < eulerAngles.Count; i++)
        {
            // x is keyframe time, and y is the angle divided by 180. For example, 90° at t = 2
            // gives the vertex (2, 0.5, 0).
            vertices[i] = new Vector3(curve[i].Time, eulerAngles[i].Value[axis] / 180f, 0);
            indices[i] = i;
        }

        _mesh.Clear();
        _mesh.vertices = vertices;
        _mesh.SetIndices(indices, MeshTopology.LineStrip, 0);
    }

    // Start is called before the first frame update
    public void Start()
    {
        _mesh = new Mesh();
        _meshFilter = gameObject.EnsureComponent<MeshFilter>();
        _renderer = gameObject.EnsureComponent<MeshRenderer>();
        // The color is copied only here, so later changes to Color do not reach the material.
        _renderer.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
        _renderer.sharedMaterial.color = Color;
        _meshFilter.mesh = _mesh;
    }
}
