// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): materials, shaders, meshes and renderers keep their data and draw nothing; only the members the project calls.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1,
    }

    [Flags]
    public enum MeshUpdateFlags
    {
        Default = 0,
    }

    public partial struct SubMeshDescriptor
    {
        public int indexStart { get; set; }
        public int indexCount { get; set; }
        public MeshTopology topology { get; set; }

        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
            this.topology = topology;
        }
    }
}

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Lines = 3,
        LineStrip = 4,
        Points = 5,
    }

    public enum LineTextureMode
    {
        Stretch = 0,
    }

    public enum LineAlignment
    {
        View = 0,
    }

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> ByName = new Dictionary<string, Shader>();

        // Every shader name is found: the stand-in has one placeholder shader per name.
        public static Shader Find(string name)
        {
            // Unity returns null for a name that matches no shader.
            lock (ByName)
            {
                if (!ByName.TryGetValue(name, out var shader) || shader == null)
                {
                    ByName[name] = shader = new Shader { name = name };
                }
                return shader;
            }
        }
    }

    // A material holds the property values set on it (or copied from the material it was made from);
    // HasProperty is true for exactly those.
    public partial class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Shader shader { get; set; }

        private Material()
        {
        }

        internal override void AfterClone(Object original)
        {
            foreach (var pair in ((Material)original)._properties)
            {
                _properties[pair.Key] = pair.Value is Array array ? array.Clone() : pair.Value;
            }
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source._properties)
            {
                _properties[pair.Key] = pair.Value is Array array ? array.Clone() : pair.Value;
            }
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        /// <summary>
        /// Unity answers from the properties the shader declares, whether or not they were set. Its
        /// getters then return the shader's default values rather than 0 or white.
        /// </summary>
        public bool HasProperty(string name) => _properties.ContainsKey(name);

        public void SetFloat(string name, float value) => _properties[name] = value;

        public float GetFloat(string name) => _properties.TryGetValue(name, out var v) ? Convert.ToSingle(v) : 0f;

        public void SetInt(string name, int value) => _properties[name] = (float)value;

        public void SetColor(string name, Color value) => _properties[name] = value;

        public Color GetColor(string name) => _properties.TryGetValue(name, out var v) && v is Color c ? c : new Color(1f, 1f, 1f, 1f);

        public void SetVector(string name, Vector4 value) => _properties[name] = value;

        public void SetVectorArray(string name, Vector4[] values) => _properties[name] = values.Clone();

        public void SetVectorArray(string name, List<Vector4> values) => _properties[name] = values.ToArray();

        public void SetFloatArray(string name, float[] values) => _properties[name] = values.Clone();

        public void SetFloatArray(string name, List<float> values) => _properties[name] = values.ToArray();
    }

    public partial class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private Vector3[] _normals = Array.Empty<Vector3>();
        private Vector4[] _tangents = Array.Empty<Vector4>();
        private Color[] _colors = Array.Empty<Color>();
        private readonly List<Vector4>[] _uvs = new List<Vector4>[8];
        private readonly List<SubMeshDescriptor> _subMeshes = new List<SubMeshDescriptor> { new SubMeshDescriptor(0, 0) };
        private readonly List<int[]> _indices = new List<int[]> { Array.Empty<int>() };

        /// <summary>
        /// Fixed at true here. Unity gives false for meshes imported without Read/Write enabled.
        /// </summary>
        public bool isReadable => true;

        internal override void AfterClone(Object original) => ((Mesh)original).CopyTo(this);

        internal Mesh Copy()
        {
            var copy = new Mesh { name = name + " Instance" };
            CopyTo(copy);
            return copy;
        }

        private void CopyTo(Mesh copy)
        {
            copy.indexFormat = indexFormat;
            copy.bounds = bounds;
            copy._vertices = _vertices;
            copy._normals = _normals;
            copy._tangents = _tangents;
            copy._colors = _colors;
            for (int i = 0; i < _uvs.Length; i++)
            {
                copy._uvs[i] = _uvs[i] == null ? null : new List<Vector4>(_uvs[i]);
            }
            copy._subMeshes.Clear();
            copy._subMeshes.AddRange(_subMeshes);
            copy._indices.Clear();
            copy._indices.AddRange(_indices);
            copy.boneWeights = boneWeights;
            copy.bindposes = bindposes;
        }

        public IndexFormat indexFormat { get; set; }

        public Bounds bounds { get; set; }

        public BoneWeight[] boneWeights { get; set; } = Array.Empty<BoneWeight>();

        public Matrix4x4[] bindposes { get; set; } = Array.Empty<Matrix4x4>();

        public int vertexCount => _vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            set => _normals = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone();
        }

        public Vector2[] uv
        {
            get => _uvs[0]?.ConvertAll(v => new Vector2(v.x, v.y)).ToArray() ?? Array.Empty<Vector2>();
            set => _uvs[0] = value == null ? null : new List<Vector2>(value).ConvertAll(v => new Vector4(v.x, v.y, 0f, 0f));
        }

        public Color[] colors
        {
            get => (Color[])_colors.Clone();
            set => _colors = (Color[])(value ?? Array.Empty<Color>()).Clone();
        }

        // All submeshes' triangle-topology indices, in submesh order.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < _indices.Count; i++)
                {
                    if (_subMeshes[i].topology == MeshTopology.Triangles)
                    {
                        all.AddRange(_indices[i]);
                    }
                }
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetIndices(value ?? Array.Empty<int>(), MeshTopology.Triangles, 0);
            }
        }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                value = Math.Max(1, value);
                while (_subMeshes.Count > value)
                {
                    _subMeshes.RemoveAt(_subMeshes.Count - 1);
                    _indices.RemoveAt(_indices.Count - 1);
                }
                while (_subMeshes.Count < value)
                {
                    _subMeshes.Add(new SubMeshDescriptor(0, 0));
                    _indices.Add(Array.Empty<int>());
                }
            }
        }

        public void Clear()
        {
            _vertices = Array.Empty<Vector3>();
            _normals = Array.Empty<Vector3>();
            _tangents = Array.Empty<Vector4>();
            _colors = Array.Empty<Color>();
            Array.Clear(_uvs);
            boneWeights = Array.Empty<BoneWeight>();
            for (int i = 0; i < _indices.Count; i++)
            {
                _indices[i] = Array.Empty<int>();
                _subMeshes[i] = new SubMeshDescriptor(0, 0, _subMeshes[i].topology);
            }
            bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();

        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();

        public void SetNormals(Vector3[] inNormals) => _normals = (Vector3[])inNormals.Clone();

        public void SetTangents(Vector4[] inTangents) => _tangents = (Vector4[])inTangents.Clone();

        public void SetTangents(List<Vector4> inTangents) => _tangents = inTangents.ToArray();

        public void SetColors(Color[] inColors) => _colors = (Color[])inColors.Clone();

        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs) => _uvs[channel] = uvs.ConvertAll(v => new Vector4(v.x, v.y, 0f, 0f));

        public void GetUVs(int channel, List<Vector3> uvs)
        {
            uvs.Clear();
            if (_uvs[channel] != null)
            {
                uvs.AddRange(_uvs[channel].ConvertAll(v => new Vector3(v.x, v.y, v.z)));
            }
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh >= subMeshCount)
            {
                subMeshCount = submesh + 1;
            }
            // The indices are stored without any check against the vertex count. Unity rejects
            // indices that point past the vertices and logs an error.
            _indices[submesh] = (int[])indices.Clone();
            int start = 0;
            for (int i = 0; i < submesh; i++)
            {
                start += _indices[i].Length;
            }
            _subMeshes[submesh] = new SubMeshDescriptor(start, indices.Length, topology);
            RecalculateBounds();
        }

        public void SetTriangles(List<int> triangles, int submesh) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh);

        public int[] GetIndices(int submesh) => (int[])_indices[submesh].Clone();

        // Sets the submesh as a range of the mesh's whole index list (all submeshes' indices in order).
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            var all = new List<int>();
            foreach (var list in _indices)
            {
                all.AddRange(list);
            }
            int count = Math.Max(0, Math.Min(desc.indexCount, all.Count - desc.indexStart));
            _indices[index] = count > 0 ? all.GetRange(desc.indexStart, count).ToArray() : Array.Empty<int>();
            _subMeshes[index] = desc;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var normals = new Vector3[_vertices.Length];
            var triangles = this.triangles;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                var n = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
            _normals = normals;
        }

        public void RecalculateTangents()
        {
            var tangents = new Vector4[_vertices.Length];
            for (int i = 0; i < tangents.Length; i++)
            {
                var n = i < _normals.Length ? _normals[i] : Vector3.up;
                // Unity derives tangents from the normals and the UV layout. Here each tangent is
                // only a vector perpendicular to the normal, with w fixed at 1.
                var t = Vector3.Cross(n, Math.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                tangents[i] = new Vector4(t.x, t.y, t.z, 1f);
            }
            _tangents = tangents;
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Reading mesh gives the filter its own copy of a shared mesh, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !_ownsMesh)
                {
                    sharedMesh = sharedMesh.Copy();
                    _ownsMesh = true;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                _ownsMesh = true;
            }
        }

        private bool _ownsMesh;
    }

    public partial class Renderer : Component
    {
        private Material[] _sharedMaterials = Array.Empty<Material>();
        private bool _ownsMaterials;

        public bool enabled { get; set; } = true;

        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set
            {
                _sharedMaterials = (Material[])(value ?? Array.Empty<Material>()).Clone();
                _ownsMaterials = false;
            }
        }

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
                _ownsMaterials = false;
            }
        }

        // Reading material(s) gives the renderer its own copies of shared materials, as the engine does.
        public Material[] materials
        {
            get
            {
                if (!_ownsMaterials)
                {
                    for (int i = 0; i < _sharedMaterials.Length; i++)
                    {
                        if (_sharedMaterials[i] != null)
                        {
                            // The copy keeps the source's name, whereas Unity appends "
                            // (Instance)" to instanced materials.
                            _sharedMaterials[i] = new Material(_sharedMaterials[i]);
                        }
                    }
                    _ownsMaterials = true;
                }
                return (Material[])_sharedMaterials.Clone();
            }
            set
            {
                _sharedMaterials = (Material[])(value ?? Array.Empty<Material>()).Clone();
                _ownsMaterials = true;
            }
        }

        public Material material
        {
            get
            {
                var all = materials;
                return all.Length > 0 ? all[0] : null;
            }
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
            }
        }

        // World-space box around the renderer's mesh (or its position when it has none).
        public Bounds bounds
        {
            get
            {
                var mesh = BoundsMesh;
                if (mesh == null || mesh.vertexCount == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                var box = mesh.bounds;
                var m = transform.localToWorldMatrix;
                var result = new Bounds(m.MultiplyPoint(box.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = box.center + Vector3.Scale(box.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    result.Encapsulate(m.MultiplyPoint(corner));
                }
                return result;
            }
        }

        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public Transform[] bones { get; set; } = Array.Empty<Transform>();

        public Transform rootBone { get; set; }

        internal override Mesh BoundsMesh => sharedMesh;

        // Skins the shared mesh's vertices with the bones' current poses (linear blend of the bind poses)
        // into the renderer's local space; without bone data the vertices are copied unchanged.
        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);

        public void BakeMesh(Mesh mesh, bool useScale)
        {
            mesh.Clear();
            if (sharedMesh == null)
            {
                return;
            }
            var source = sharedMesh.vertices;
            var weights = sharedMesh.boneWeights;
            var bindposes = sharedMesh.bindposes;
            var toLocal = useScale ? transform.worldToLocalMatrix : Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            var result = new Vector3[source.Length];
            bool skinned = weights.Length == source.Length && bones.Length > 0 && bindposes.Length == bones.Length;
            var skins = new Matrix4x4[bones.Length];
            for (int b = 0; skinned && b < bones.Length; b++)
            {
                skins[b] = bones[b] != null ? bones[b].localToWorldMatrix * bindposes[b] : transform.localToWorldMatrix * bindposes[b];
            }
            var fromLocal = transform.localToWorldMatrix;
            for (int i = 0; i < source.Length; i++)
            {
                Vector3 world;
                if (skinned)
                {
                    var w = weights[i];
                    world = skins[w.boneIndex0].MultiplyPoint3x4(source[i]) * w.weight0
                        + skins[w.boneIndex1].MultiplyPoint3x4(source[i]) * w.weight1
                        + skins[w.boneIndex2].MultiplyPoint3x4(source[i]) * w.weight2
                        + skins[w.boneIndex3].MultiplyPoint3x4(source[i]) * w.weight3;
                }
                else
                {
                    world = fromLocal.MultiplyPoint3x4(source[i]);
                }
                result[i] = toLocal.MultiplyPoint3x4(world);
            }
            mesh.vertices = result;
            // Normals are copied without skinning here, whereas Unity's BakeMesh skins normals
            // along with positions.
            mesh.normals = sharedMesh.normals;
            mesh.uv = sharedMesh.uv;
            mesh.triangles = sharedMesh.triangles;
            mesh.RecalculateBounds();
        }
    }

    public partial class LineRenderer : Renderer
    {
        private Vector3[] _positions = Array.Empty<Vector3>();

        public bool useWorldSpace { get; set; } = true;

        public LineTextureMode textureMode { get; set; }

        public LineAlignment alignment { get; set; }

        public float widthMultiplier { get; set; } = 1f;

        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public partial class TextMesh : Component
    {
        public string text { get; set; }

        public TextAnchor anchor { get; set; }

        public float characterSize { get; set; } = 1f;

        public int fontSize { get; set; }

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>
        /// These methods draw nothing here. Unity draws them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static partial class Graphics
    {
        // Copies the source's pixels (scaled to the target's size) when both hold pixels; no shader runs.
        public static void Blit(Texture source, RenderTexture dest) => Texture.CopyScaled(source, dest);

        /// <summary>
        /// The mat argument is ignored here. Unity renders the source through the material's
        /// shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Texture.CopyScaled(source, dest);
    }
}
