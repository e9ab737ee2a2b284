// Stand-in for the Autodesk FBX SDK C# binding (Autodesk.Fbx): the scene object model (nodes, meshes, skins, materials, animation curves), only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Fbx
{
    public static partial class Globals
    {
        public const string IOSROOT = "IOSRoot";
        public const string FBXSDK_CURVENODE_COMPONENT_X = "X";
        public const string FBXSDK_CURVENODE_COMPONENT_Y = "Y";
        public const string FBXSDK_CURVENODE_COMPONENT_Z = "Z";
    }

    public partial class FbxManager : IDisposable
    {
        FbxIOSettings _ioSettings;

        FbxManager()
        {
        }

        public static FbxManager Create() => new FbxManager();

        public FbxIOSettings GetIOSettings() => _ioSettings;

        public void SetIOSettings(FbxIOSettings ioSettings) => _ioSettings = ioSettings;

        /// <summary>
        /// Disposing the manager here only drops its IO settings, and objects made with it keep
        /// working. In the SDK, destroying the manager destroys every object it created.
        /// </summary>
        public void Dispose()
        {
            _ioSettings = null;
        }
    }

    public partial class FbxObject : IDisposable
    {
        readonly FbxManager _manager;
        string _name;

        internal FbxObject(FbxManager manager, string name)
        {
            _manager = manager;
            _name = name ?? string.Empty;
        }

        public string GetName() => _name;

        public FbxManager GetFbxManager() => _manager;

        internal bool IsDisposed { get; private set; }

        /// <summary>
        /// Disposal here only sets the flag and releases or disconnects nothing, whereas the SDK
        /// destroys the underlying native object.
        /// </summary>
        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }

    public partial class FbxIOSettings : FbxObject
    {
        FbxIOSettings(FbxManager manager, string name) : base(manager, name)
        {
        }

        public static FbxIOSettings Create(FbxManager manager, string name) => new FbxIOSettings(manager, name);
    }

    public partial class FbxSystemUnit
    {
        FbxSystemUnit(double scaleFactor)
        {
            ScaleFactor = scaleFactor;
        }

        // Centimetres per unit.
        internal double ScaleFactor { get; }

        /// <summary>
        /// Only the centimetre unit is exposed here, while the SDK also offers other units, such as
        /// mm, m and Inch, as static members.
        /// </summary>
        public static FbxSystemUnit cm { get; } = new FbxSystemUnit(1.0);

        internal static FbxSystemUnit FromScaleFactor(double scaleFactor) => scaleFactor == 1.0 ? cm : new FbxSystemUnit(scaleFactor);
    }

    public partial class FbxGlobalSettings : FbxObject
    {
        internal FbxGlobalSettings(FbxManager manager) : base(manager, "GlobalSettings")
        {
        }

        internal FbxTime.EMode TimeMode { get; private set; } = FbxTime.EMode.eFrames30;
        internal FbxSystemUnit SystemUnit { get; private set; } = FbxSystemUnit.cm;

        public void SetTimeMode(FbxTime.EMode timeMode) => TimeMode = timeMode;

        public void SetSystemUnit(FbxSystemUnit unit) => SystemUnit = unit ?? throw new ArgumentNullException(nameof(unit));
    }

    public partial class FbxScene : FbxObject
    {
        readonly FbxNode _rootNode;
        readonly FbxGlobalSettings _globalSettings;

        FbxScene(FbxManager manager, string name) : base(manager, name)
        {
            _rootNode = new FbxNode(manager, "RootNode");
            _globalSettings = new FbxGlobalSettings(manager);
        }

        internal List<FbxAnimStack> AnimStacks { get; } = new List<FbxAnimStack>();

        public static FbxScene Create(FbxManager manager, string name) => new FbxScene(manager, name);

        public FbxNode GetRootNode() => _rootNode;

        public FbxGlobalSettings GetGlobalSettings() => _globalSettings;
    }

    public partial class FbxPropertyDouble3
    {
        FbxDouble3 _value;

        internal FbxPropertyDouble3(FbxObject owner, string name, FbxDouble3 value)
        {
            Owner = owner;
            Name = name;
            _value = value;
        }

        internal FbxObject Owner { get; }
        internal string Name { get; }

        public FbxDouble3 Get() => _value;

        public bool Set(FbxDouble3 value)
        {
            _value = value;
            return true;
        }

        // The curve node animating this property in the layer; created when asked for.
        public FbxAnimCurveNode GetCurveNode(FbxAnimLayer layer, bool create)
        {
            var node = layer.CurveNodes.FirstOrDefault(n => n.Property == this);
            if (node == null && create)
            {
                node = new FbxAnimCurveNode(Owner.GetFbxManager(), this);
                layer.CurveNodes.Add(node);
            }
            return node;
        }

        // The curve of one channel ("X", "Y" or "Z") of this property in the layer.
        public FbxAnimCurve GetCurve(FbxAnimLayer layer, string channel, bool create)
        {
            var node = GetCurveNode(layer, create);
            if (node == null)
            {
                return null;
            }
            if (!node.Curves.TryGetValue(channel, out var curve) && create)
            {
                if (!FbxAnimCurveNode.Channels.Contains(channel))
                {
                    throw new ArgumentException("Unknown curve channel: " + channel, nameof(channel));
                }
                curve = new FbxAnimCurve(Owner.GetFbxManager());
                node.Curves[channel] = curve;
            }
            return curve;
        }
    }

    public partial class FbxPropertyDouble
    {
        double _value;

        internal FbxPropertyDouble(double value)
        {
            _value = value;
        }

        public double Get() => _value;

        internal void SetValue(double value) => _value = value;
    }

    public partial class FbxNode : FbxObject
    {
        readonly List<FbxNode> _children = new List<FbxNode>();
        FbxNode _parent;
        FbxNodeAttribute _attribute;
        FbxVector4 _preRotation = new FbxVector4(0, 0, 0, 0);
        bool _rotationActive;

        internal FbxNode(FbxManager manager, string name) : base(manager, name)
        {
            LclTranslation = new FbxPropertyDouble3(this, "Lcl Translation", new FbxDouble3(0, 0, 0));
            LclRotation = new FbxPropertyDouble3(this, "Lcl Rotation", new FbxDouble3(0, 0, 0));
            LclScaling = new FbxPropertyDouble3(this, "Lcl Scaling", new FbxDouble3(1, 1, 1));
        }

        public enum EPivotSet
        {
            eSourcePivot,
        }

        public FbxPropertyDouble3 LclTranslation { get; }
        public FbxPropertyDouble3 LclRotation { get; }
        public FbxPropertyDouble3 LclScaling { get; }

        internal List<FbxSurfaceMaterial> Materials { get; } = new List<FbxSurfaceMaterial>();
        internal FbxNodeAttribute Attribute => _attribute;
        internal bool RotationActive => _rotationActive;

        public static FbxNode Create(FbxManager manager, string name) => new FbxNode(manager, name);

        // Moves the child from its former parent; a node cannot become its own ancestor.
        public bool AddChild(FbxNode child)
        {
            if (child == null || child == this)
            {
                return false;
            }
            for (var n = this; n != null; n = n._parent)
            {
                if (n == child)
                {
                    return false;
                }
            }
            child._parent?._children.Remove(child);
            child._parent = this;
            _children.Add(child);
            return true;
        }

        public FbxNode GetChild(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int GetChildCount() => _children.Count;

        public FbxNode GetParent() => _parent;

        // Replaces the node's attribute and returns the previous one.
        public FbxNodeAttribute SetNodeAttribute(FbxNodeAttribute attribute)
        {
            var previous = _attribute;
            if (previous != null)
            {
                previous.Node = null;
            }
            _attribute = attribute;
            if (attribute != null)
            {
                attribute.Node?.ClearAttribute(attribute);
                attribute.Node = this;
            }
            return previous;
        }

        void ClearAttribute(FbxNodeAttribute attribute)
        {
            if (_attribute == attribute)
            {
                _attribute = null;
            }
        }

        public FbxMesh GetMesh() => _attribute as FbxMesh;

        public FbxSkeleton GetSkeleton() => _attribute as FbxSkeleton;

        /// <summary>
        /// The pivot set argument is ignored, so the node keeps a single pre-rotation. The SDK
        /// keeps separate values for its source and destination pivot sets.
        /// </summary>
        public void SetPreRotation(EPivotSet pivotSet, FbxVector4 rotation) => _preRotation = rotation;

        public FbxVector4 GetPreRotation(EPivotSet pivotSet) => _preRotation;

        // Pre-rotation counts only while rotation is active.
        public void SetRotationActive(bool active) => _rotationActive = active;

        public int GetMaterialCount() => Materials.Count;

        public FbxSurfaceMaterial GetMaterial(int index) => index >= 0 && index < Materials.Count ? Materials[index] : null;

        // Parent's global transform times T * PreRotation * R * S of the current property values.
        public FbxMatrix EvaluateGlobalTransform()
        {
            // The SDK returns an FbxAMatrix, takes an optional time and evaluates the animation at
            // that time. This stub reads only the static property values and applies no rotation
            // or scaling offsets, pivots or post-rotation.
            var t = LclTranslation.Get();
            var r = LclRotation.Get();
            var s = LclScaling.Get();
            var local = new FbxMatrix(new FbxVector4(t.X, t.Y, t.Z), new FbxVector4(r.X, r.Y, r.Z), new FbxVector4(s.X, s.Y, s.Z));
            if (_rotationActive)
            {
                var pre = new FbxMatrix(new FbxVector4(0, 0, 0), _preRotation, new FbxVector4(1, 1, 1));
                var translation = new FbxMatrix(new FbxVector4(t.X, t.Y, t.Z), new FbxVector4(0, 0, 0), new FbxVector4(1, 1, 1));
                var rotationScale = new FbxMatrix(new FbxVector4(0, 0, 0), new FbxVector4(r.X, r.Y, r.Z), new FbxVector4(s.X, s.Y, s.Z));
                local = translation * pre * rotationScale;
            }
            return _parent == null ? local : _parent.EvaluateGlobalTransform() * local;
        }
    }

    public partial class FbxNodeAttribute : FbxObject
    {
        internal FbxNodeAttribute(FbxManager manager, string name) : base(manager, name)
        {
        }

        internal FbxNode Node { get; set; }

        public FbxNode GetNode() => Node;
    }

    public partial class FbxSkeleton : FbxNodeAttribute
    {
        FbxSkeleton(FbxManager manager, string name) : base(manager, name)
        {
        }

        public enum EType
        {
            eLimbNode,
        }

        // The type as the file names it ("Root", "Limb", "LimbNode", "Effector").
        internal string TypeName { get; set; } = "Root";

        public static FbxSkeleton Create(FbxManager manager, string name) => new FbxSkeleton(manager, name);

        internal static FbxSkeleton CreateNamed(FbxManager manager, string name, string typeName) => new FbxSkeleton(manager, name) { TypeName = typeName };

        public void SetSkeletonType(EType type) => TypeName = type.ToString().Substring(1);
    }

    public partial class FbxLayerElement
    {
        internal FbxLayerElement(string name)
        {
            Name = name ?? string.Empty;
        }

        /// <summary>
        /// Only two mapping modes are declared here, while the SDK also has eNone, eByPolygon,
        /// eByEdge and eAllSame.
        /// </summary>
        public enum EMappingMode
        {
            eByControlPoint = 1,
            eByPolygonVertex = 2,
        }

        /// <summary>
        /// Only eDirect exists here, while the SDK also has eIndex and eIndexToDirect. As a result,
        /// layer elements in this stub carry no index array, and values are read straight from the
        /// direct array.
        /// </summary>
        public enum EReferenceMode
        {
            eDirect = 0,
        }

        internal string Name { get; }
        EMappingMode _mappingMode = EMappingMode.eByControlPoint;
        EReferenceMode _referenceMode = EReferenceMode.eDirect;

        public void SetMappingMode(EMappingMode mode) => _mappingMode = mode;

        public EMappingMode GetMappingMode() => _mappingMode;

        public void SetReferenceMode(EReferenceMode mode) => _referenceMode = mode;

        internal EReferenceMode ReferenceMode => _referenceMode;
    }

    public partial class FbxLayerElementArrayTemplateFbxVector4
    {
        internal List<FbxVector4> Items { get; } = new List<FbxVector4>();

        public int Add(FbxVector4 item)
        {
            Items.Add(item);
            return Items.Count - 1;
        }
    }

    public partial class FbxLayerElementArrayTemplateFbxVector2
    {
        internal List<FbxVector2> Items { get; } = new List<FbxVector2>();

        public int Add(FbxVector2 item)
        {
            Items.Add(item);
            return Items.Count - 1;
        }
    }

    public partial class FbxLayerElementNormal : FbxLayerElement
    {
        readonly FbxLayerElementArrayTemplateFbxVector4 _direct = new FbxLayerElementArrayTemplateFbxVector4();

        internal FbxLayerElementNormal(string name) : base(name)
        {
        }

        public FbxLayerElementArrayTemplateFbxVector4 GetDirectArray() => _direct;
    }

    public partial class FbxLayerElementUV : FbxLayerElement
    {
        readonly FbxLayerElementArrayTemplateFbxVector2 _direct = new FbxLayerElementArrayTemplateFbxVector2();

        internal FbxLayerElementUV(string name) : base(name)
        {
        }

        public FbxLayerElementArrayTemplateFbxVector2 GetDirectArray() => _direct;
    }

    public partial class FbxMesh : FbxNodeAttribute
    {
        FbxVector4[] _controlPoints = new FbxVector4[0];
        readonly List<int> _polygonStarts = new List<int>();
        readonly List<int> _polygonVertices = new List<int>();
        bool _inPolygon;

        FbxMesh(FbxManager manager, string name) : base(manager, name)
        {
        }

        internal List<FbxLayerElementNormal> Normals { get; } = new List<FbxLayerElementNormal>();
        internal List<FbxLayerElementUV> UVs { get; } = new List<FbxLayerElementUV>();
        internal List<FbxSkin> Deformers { get; } = new List<FbxSkin>();
        internal IReadOnlyList<FbxVector4> ControlPoints => _controlPoints;
        internal IReadOnlyList<int> PolygonVertices => _polygonVertices;

        public static FbxMesh Create(FbxManager manager, string name) => new FbxMesh(manager, name);

        // Sets the number of control points, keeping the ones already set.
        public void InitControlPoints(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            Array.Resize(ref _controlPoints, count);
        }

        // Grows the control points when the index is past the end, as the SDK does.
        public void SetControlPointAt(FbxVector4 point, int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            if (index >= _controlPoints.Length)
            {
                Array.Resize(ref _controlPoints, index + 1);
            }
            _controlPoints[index] = point;
        }

        public FbxVector4 GetControlPointAt(int index)
        {
            if (index < 0 || index >= _controlPoints.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return _controlPoints[index];
        }

        public int GetControlPointsCount() => _controlPoints.Length;

        public void BeginPolygon()
        {
            if (_inPolygon)
            {
                EndPolygon();
            }
            _polygonStarts.Add(_polygonVertices.Count);
            _inPolygon = true;
        }

        public void AddPolygon(int index)
        {
            if (!_inPolygon)
            {
                throw new InvalidOperationException("AddPolygon outside BeginPolygon/EndPolygon.");
            }
            _polygonVertices.Add(index);
        }

        // A polygon with fewer than three vertices is dropped.
        public void EndPolygon()
        {
            if (!_inPolygon)
            {
                return;
            }
            _inPolygon = false;
            int start = _polygonStarts[_polygonStarts.Count - 1];
            if (_polygonVertices.Count - start < 3)
            {
                _polygonVertices.RemoveRange(start, _polygonVertices.Count - start);
                _polygonStarts.RemoveAt(_polygonStarts.Count - 1);
            }
        }

        public int GetPolygonCount() => _inPolygon ? _polygonStarts.Count - 1 : _polygonStarts.Count;

        public int GetPolygonSize(int polygonIndex)
        {
            if (polygonIndex < 0 || polygonIndex >= GetPolygonCount())
            {
                return -1;
            }
            int end = polygonIndex + 1 < _polygonStarts.Count ? _polygonStarts[polygonIndex + 1] : _polygonVertices.Count;
            return end - _polygonStarts[polygonIndex];
        }

        public int GetPolygonVertex(int polygonIndex, int positionInPolygon)
        {
            int size = GetPolygonSize(polygonIndex);
            if (positionInPolygon < 0 || positionInPolygon >= size)
            {
                return -1;
            }
            return _polygonVertices[_polygonStarts[polygonIndex] + positionInPolygon];
        }

        // The normal of the first normal layer at that polygon corner; false when there is none.
        public bool GetPolygonVertexNormal(int polygonIndex, int positionInPolygon, ref FbxVector4 normal)
        {
            int controlPoint = GetPolygonVertex(polygonIndex, positionInPolygon);
            var layer = Normals.FirstOrDefault();
            if (controlPoint < 0 || layer == null)
            {
                return false;
            }
            int index = layer.GetMappingMode() == FbxLayerElement.EMappingMode.eByControlPoint
                ? controlPoint
                : _polygonStarts[polygonIndex] + positionInPolygon;
            var items = layer.GetDirectArray().Items;
            if (index < 0 || index >= items.Count)
            {
                return false;
            }
            normal = items[index];
            return true;
        }

        public FbxLayerElementNormal CreateElementNormal()
        {
            var element = new FbxLayerElementNormal(string.Empty);
            Normals.Add(element);
            return element;
        }

        public FbxLayerElementUV CreateElementUV(string name)
        {
            var element = new FbxLayerElementUV(name);
            UVs.Add(element);
            return element;
        }

        public int AddDeformer(FbxSkin deformer)
        {
            if (deformer == null)
            {
                return -1;
            }
            if (!Deformers.Contains(deformer))
            {
                Deformers.Add(deformer);
            }
            return Deformers.IndexOf(deformer);
        }

        internal void SetPolygons(IEnumerable<int> fileIndices)
        {
            _polygonStarts.Clear();
            _polygonVertices.Clear();
            bool open = false;
            foreach (var i in fileIndices)
            {
                if (!open)
                {
                    _polygonStarts.Add(_polygonVertices.Count);
                    open = true;
                }
                // The file marks a polygon's last index as -(index + 1).
                _polygonVertices.Add(i < 0 ? -i - 1 : i);
                if (i < 0)
                {
                    open = false;
                }
            }
        }

        internal IEnumerable<int> PolygonEnds()
        {
            for (int p = 0; p < GetPolygonCount(); p++)
            {
                yield return _polygonStarts[p] + GetPolygonSize(p) - 1;
            }
        }
    }

    public partial class FbxSkin : FbxObject
    {
        FbxSkin(FbxManager manager, string name) : base(manager, name)
        {
        }

        internal List<FbxCluster> Clusters { get; } = new List<FbxCluster>();

        public static FbxSkin Create(FbxManager manager, string name) => new FbxSkin(manager, name);

        public bool AddCluster(FbxCluster cluster)
        {
            if (cluster == null || Clusters.Contains(cluster))
            {
                return false;
            }
            Clusters.Add(cluster);
            return true;
        }
    }

    public partial class FbxCluster : FbxObject
    {
        FbxCluster(FbxManager manager, string name) : base(manager, name)
        {
        }

        /// <summary>
        /// Only eNormalize is declared here, while the SDK also has eAdditive and eTotalOne.
        /// </summary>
        public enum ELinkMode
        {
            eNormalize = 0,
        }

        internal FbxNode Link { get; private set; }
        internal ELinkMode LinkMode { get; private set; }
        internal List<int> Indices { get; } = new List<int>();
        internal List<double> Weights { get; } = new List<double>();
        internal FbxMatrix TransformMatrix { get; private set; } = FbxMatrix.Identity();
        internal FbxMatrix TransformLinkMatrix { get; private set; } = FbxMatrix.Identity();

        public static FbxCluster Create(FbxManager manager, string name) => new FbxCluster(manager, name);

        public void SetLink(FbxNode node) => Link = node;

        public void SetLinkMode(FbxCluster.ELinkMode mode) => LinkMode = mode;

        public void AddControlPointIndex(int index, double weight)
        {
            Indices.Add(index);
            Weights.Add(weight);
        }

        public void SetTransformMatrix(FbxMatrix matrix) => TransformMatrix = matrix;

        public void SetTransformLinkMatrix(FbxMatrix matrix) => TransformLinkMatrix = matrix;
    }

    public partial class FbxAnimStack : FbxObject
    {
        FbxAnimStack(FbxManager manager, string name) : base(manager, name)
        {
        }

        internal List<FbxAnimLayer> Layers { get; } = new List<FbxAnimLayer>();

        public static FbxAnimStack Create(FbxScene scene, string name)
        {
            var stack = new FbxAnimStack(scene.GetFbxManager(), name);
            scene.AnimStacks.Add(stack);
            return stack;
        }

        public bool AddMember(FbxAnimLayer layer)
        {
            if (layer == null || Layers.Contains(layer))
            {
                return false;
            }
            Layers.Add(layer);
            return true;
        }
    }

    public partial class FbxAnimLayer : FbxObject
    {
        FbxAnimLayer(FbxManager manager, string name) : base(manager, name)
        {
        }

        internal List<FbxAnimCurveNode> CurveNodes { get; } = new List<FbxAnimCurveNode>();

        public static FbxAnimLayer Create(FbxScene scene, string name) => new FbxAnimLayer(scene.GetFbxManager(), name);
    }

    public partial class FbxAnimCurveNode : FbxObject
    {
        internal static readonly string[] Channels =
        {
            Globals.FBXSDK_CURVENODE_COMPONENT_X, Globals.FBXSDK_CURVENODE_COMPONENT_Y, Globals.FBXSDK_CURVENODE_COMPONENT_Z,
        };

        internal FbxAnimCurveNode(FbxManager manager, FbxPropertyDouble3 property)
            : base(manager, property.Name == "Lcl Translation" ? "T" : property.Name == "Lcl Rotation" ? "R" : property.Name == "Lcl Scaling" ? "S" : property.Name)
        {
            Property = property;
        }

        internal FbxPropertyDouble3 Property { get; }
        internal Dictionary<string, FbxAnimCurve> Curves { get; } = new Dictionary<string, FbxAnimCurve>();
    }

    public partial class FbxAnimCurve : FbxObject
    {
        internal FbxAnimCurve(FbxManager manager) : base(manager, string.Empty)
        {
        }

        internal List<long> KeyTimes { get; } = new List<long>();
        internal List<float> KeyValues { get; } = new List<float>();
        int _modifyDepth;

        public void KeyModifyBegin() => _modifyDepth++;

        public void KeyModifyEnd() => _modifyDepth = Math.Max(0, _modifyDepth - 1);

        // Keys stay sorted by time; a key at an existing time returns that key's index.
        public int KeyAdd(FbxTime time)
        {
            int i = KeyTimes.BinarySearch(time.Ticks);
            if (i >= 0)
            {
                return i;
            }
            i = ~i;
            KeyTimes.Insert(i, time.Ticks);
            KeyValues.Insert(i, 0f);
            return i;
        }

        /// <summary>
        /// This stub stores only the key's time and value. The SDK's KeySet also takes an
        /// interpolation type, which is cubic by default, and this stub keeps nothing of it.
        /// </summary>
        public void KeySet(int keyIndex, FbxTime time, float value)
        {
            if (keyIndex < 0 || keyIndex >= KeyTimes.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(keyIndex));
            }
            KeyTimes.RemoveAt(keyIndex);
            KeyValues.RemoveAt(keyIndex);
            int i = KeyTimes.BinarySearch(time.Ticks);
            if (i >= 0)
            {
                KeyValues[i] = value;
                return;
            }
            i = ~i;
            KeyTimes.Insert(i, time.Ticks);
            KeyValues.Insert(i, value);
        }
    }

    public partial class FbxSurfaceMaterial : FbxObject
    {
        internal FbxSurfaceMaterial(FbxManager manager, string name) : base(manager, name)
        {
        }

        internal virtual string ShadingModel => "unknown";
    }

    public partial class FbxSurfaceLambert : FbxSurfaceMaterial
    {
        internal FbxSurfaceLambert(FbxManager manager, string name) : base(manager, name)
        {
            Diffuse = new FbxPropertyDouble3(this, "DiffuseColor", new FbxDouble3(0.2, 0.2, 0.2));
            TransparencyFactor = new FbxPropertyDouble(0);
        }

        public FbxPropertyDouble3 Diffuse { get; }
        public FbxPropertyDouble TransparencyFactor { get; }

        internal override string ShadingModel => "lambert";
    }

    public partial class FbxSurfacePhong : FbxSurfaceLambert
    {
        internal FbxSurfacePhong(FbxManager manager, string name) : base(manager, name)
        {
        }

        internal override string ShadingModel => "phong";
    }
}
