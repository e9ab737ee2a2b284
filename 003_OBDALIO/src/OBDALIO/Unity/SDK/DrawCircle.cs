/*
 * Lets the user drag out a circle with the left mouse button. The press stores the centre in
 * screen space and sets up a fresh mesh and materials. Each frame the button is held rebuilds the
 * outline, and an optional fill, around the current drag distance. Release hides the renderer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    public class DrawCircle : MonoBehaviour
    {
        public int Segments = 128;
        public Color Color = Color.white;
        public Color FillColor = Color.clear;

        private Vector3 _center;
        
        private Camera _camera;
        private Mesh _mesh;
        
        private Material _material;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;

        // Update is called once per frame
        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _center = Input.mousePosition;

                _camera = Camera.main;

                _mesh = new Mesh();

                _material = new Material(Shader.Find("UI/Unlit/Transparent"));

                _meshFilter = this.EnsureComponent<MeshFilter>();
                _meshRenderer = this.EnsureComponent<MeshRenderer>();

                _meshFilter.mesh = _mesh;

                this._material.color = this.Color;

                // The two materials pair with the two submeshes: the outline comes first and the
                // fill second, the fill being a copy in FillColor.
                if (FillColor != Color.clear)
                {
                    var mat = new Material(this._material)
                    {
                        color = FillColor
                    };
                    this._meshRenderer.materials = new Material[]
                    {
                        this._material,
                        mat
                    };
                }
                else
                {
                    this._meshRenderer.materials = new Material[]
                    {
                        this._material
                    };
                }
            }
            //holding the button down!
            else if (Input.GetMouseButton(0))
            {
                _meshRenderer.enabled = true;

                // Indices 0 to Segments lie on the circle, and index Segments lands on the same
                // point as 0 to close it; the last index is the centre.
                var vertices = new Vector3[Segments + 2];

                var radius = (Input.mousePosition - _center).magnitude;

                // With the default 128 segments each step is 2π/128, about 0.049 radians.
                var angle = (2 * Mathf.PI) / Segments;

                // A z of 1 places each point one world unit in front of the camera.
                for (var i = 0; i <= Segments; i++)
                    vertices[i] = _camera.ScreenToWorldPoint(_center + new Vector3(radius * Mathf.Cos(angle * i),
                                                                 radius * Mathf.Sin(angle * i), 1f));

                vertices[Segments + 1] = _camera.ScreenToWorldPoint(new Vector3(_center.x, _center.y, 1));

                _mesh.Clear();
                _mesh.vertices = vertices;
                _mesh.SetIndices(Enumerable.Range(0, Segments + 1).ToArray(), MeshTopology.LineStrip, 0);

                if (FillColor != Color.clear)
                {
                    _mesh.subMeshCount = 2;
                    var mesh = new List<int>();
                    // Triangle fan around the centre vertex: with 4 segments the centre is index
                    // 5, so the first triangle is 5, 1, 0.
                    for (int i = 0; i < Segments; i++)
                    {
                        mesh.Add(Segments + 1);
                        mesh.Add(i + 1);
                        mesh.Add(i + 0);
                    }
                    _mesh.SetIndices(mesh.ToArray(), MeshTopology.Triangles, 1);
                }
            }
            else if (_meshRenderer != null)
            {
                _meshRenderer.enabled = false;
            }
        }
    }
}
