// Stand-in for the Assimp library (AssimpNet): the scene model (nodes, meshes, bones, materials, animations), only the members the project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Assimp
{
    public partial class Scene
    {
        public Node RootNode { get; set; }
        public List<Mesh> Meshes { get; } = new List<Mesh>();
        public int MeshCount => Meshes.Count;
        public List<Material> Materials { get; } = new List<Material>();
        public List<Animation> Animations { get; } = new List<Animation>();
    }

    public partial class Node
    {
        public Node(string name)
        {
            Name = name;
            Children = new NodeCollection(this);
        }

        public string Name { get; set; }
        public Node Parent { get; internal set; }
        public NodeCollection Children { get; }
        public Matrix4x4 Transform { get; set; } = Matrix4x4.IdentityMatrix;
        public List<int> MeshIndices { get; } = new List<int>();
        public int MeshCount => MeshIndices.Count;
        public bool HasMeshes => MeshIndices.Count > 0;
        public Metadata Metadata { get; } = new Metadata();
    }

    // Adding a node to a collection makes the collection's owner its parent.
    public partial class NodeCollection : Collection<Node>
    {
        readonly Node _owner;

        internal NodeCollection(Node owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, Node item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            item.Parent = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Node item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            this[index].Parent = null;
            item.Parent = _owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var node in this)
            {
                node.Parent = null;
            }
            base.ClearItems();
        }
    }

    /// <summary>
    /// Only Bool and String are defined here, with the same numbers as in AssimpNet, which also has
    /// numeric and vector metadata types such as Int32 and Float.
    /// </summary>
    public enum MetaDataType
    {
        Bool = 0,
        String = 5,
    }

    public partial class Metadata : Dictionary<string, Metadata.Entry>
    {
        public partial struct Entry
        {
            public Entry(MetaDataType dataType, object data)
            {
                DataType = dataType;
                Data = data;
            }

            public MetaDataType DataType { get; }
            public object Data { get; }
        }
    }

    public partial class Face
    {
        public List<int> Indices { get; } = new List<int>();
    }

    public partial class Mesh
    {
        internal const int MaxTextureCoordinateChannels = 8;

        public Mesh(string name)
        {
            Name = name;
            for (int i = 0; i < TextureCoordinateChannels.Length; i++)
            {
                TextureCoordinateChannels[i] = new List<Vector3D>();
            }
        }

        public string Name { get; set; }
        public List<Vector3D> Vertices { get; } = new List<Vector3D>();
        public List<Vector3D> Normals { get; } = new List<Vector3D>();
        public List<Vector3D> Tangents { get; } = new List<Vector3D>();
        public List<Face> Faces { get; } = new List<Face>();
        public List<Vector3D>[] TextureCoordinateChannels { get; } = new List<Vector3D>[MaxTextureCoordinateChannels];
        public int[] UVComponentCount { get; } = new int[MaxTextureCoordinateChannels];
        public int MaterialIndex { get; set; }
        public List<Bone> Bones { get; } = new List<Bone>();
        public bool HasBones => Bones.Count > 0;

        // Replaces the faces by consecutive runs of indicesPerFace indices; a count that is not a multiple is refused.
        public bool SetIndices(int[] indices, int indicesPerFace)
        {
            if (indices == null || indicesPerFace <= 0 || indices.Length % indicesPerFace != 0)
            {
                return false;
            }
            Faces.Clear();
            for (int i = 0; i < indices.Length; i += indicesPerFace)
            {
                var face = new Face();
                face.Indices.AddRange(indices.Skip(i).Take(indicesPerFace));
                Faces.Add(face);
            }
            return true;
        }

        /// <summary>
        /// A mesh without faces gives an empty array here, whereas AssimpNet's GetIndices returns
        /// null in that case.
        /// </summary>
        public int[] GetIndices()
        {
            return Faces.SelectMany(f => f.Indices).ToArray();
        }
    }

    public partial class Bone
    {
        public string Name { get; set; }
        public Matrix4x4 OffsetMatrix { get; set; } = Matrix4x4.IdentityMatrix;
        public List<VertexWeight> VertexWeights { get; } = new List<VertexWeight>();
        public int VertexWeightCount => VertexWeights.Count;
    }

    public partial class Material
    {
    }

    public enum AnimationBehaviour
    {
        Default = 0,
        Constant = 1,
    }

    public partial class NodeAnimationChannel
    {
        public string NodeName { get; set; }
        public List<VectorKey> PositionKeys { get; } = new List<VectorKey>();
        public List<QuaternionKey> RotationKeys { get; } = new List<QuaternionKey>();
        public List<VectorKey> ScalingKeys { get; } = new List<VectorKey>();
        public int RotationKeyCount => RotationKeys.Count;
        public bool HasPositionKeys => PositionKeys.Count > 0;
        public bool HasRotationKeys => RotationKeys.Count > 0;
        public bool HasScalingKeys => ScalingKeys.Count > 0;
        public AnimationBehaviour PreState { get; set; }
        public AnimationBehaviour PostState { get; set; }
    }

    public partial class Animation
    {
        public string Name { get; set; }
        public double DurationInTicks { get; set; }
        public double TicksPerSecond { get; set; }
        public List<NodeAnimationChannel> NodeAnimationChannels { get; } = new List<NodeAnimationChannel>();
    }
}
