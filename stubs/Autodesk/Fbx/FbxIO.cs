// Stand-in for the Autodesk FBX SDK C# binding (Autodesk.Fbx): exporter and importer of FBX 7.4 ASCII files, only the members the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Fbx
{
    public delegate bool FbxProgressCallback(float percentage, string status);

    public partial class FbxStatus
    {
        internal string ErrorString { get; set; } = string.Empty;

        public string GetErrorString() => ErrorString;
    }

    public partial class FbxIOBase : FbxObject
    {
        internal FbxIOBase(FbxManager manager, string name) : base(manager, name)
        {
        }

        internal string FileName { get; set; }
        internal FbxStatus Status { get; } = new FbxStatus();

        public FbxStatus GetStatus() => Status;

        internal bool Fail(string error)
        {
            Status.ErrorString = error;
            return false;
        }
    }

    public partial class FbxExporter : FbxIOBase
    {
        FbxProgressCallback _progress;

        FbxExporter(FbxManager manager, string name) : base(manager, name)
        {
        }

        public static FbxExporter Create(FbxManager manager, string name) => new FbxExporter(manager, name);

        // The file format is always FBX ASCII here; the folder must exist.
        public bool Initialize(string fileName, int fileFormat, FbxIOSettings ioSettings)
        {
            // fileFormat and ioSettings are ignored. In the FBX SDK, fileFormat selects the
            // writer, so a caller asking for binary output still gets ASCII from this stub.
            FileName = null;
            if (string.IsNullOrEmpty(fileName))
            {
                return Fail("No file name given.");
            }
            var folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!Directory.Exists(folder))
            {
                return Fail("Folder not found: " + folder);
            }
            FileName = fileName;
            Status.ErrorString = string.Empty;
            return true;
        }

        public void SetProgressCallback(FbxProgressCallback callback) => _progress = callback;

        public bool Export(FbxScene scene)
        {
            if (FileName == null)
            {
                return Fail("The exporter is not initialized.");
            }
            if (scene == null)
            {
                return Fail("No scene given.");
            }
            if (!Report(0, "Writing objects"))
            {
                return Fail("Export cancelled.");
            }
            string text = FbxAsciiWriter.Write(scene);
            if (!Report(80, "Writing file"))
            {
                return Fail("Export cancelled.");
            }
            try
            {
                File.WriteAllText(FileName, text, new UTF8Encoding(false));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return Fail(e.Message);
            }
            Report(100, "Done");
            return true;
        }

        bool Report(float percentage, string status) => _progress == null || _progress(percentage, status);
    }

    public partial class FbxImporter : FbxIOBase
    {
        FbxImporter(FbxManager manager, string name) : base(manager, name)
        {
        }

        public static FbxImporter Create(FbxManager manager, string name) => new FbxImporter(manager, name);

        // Only FBX ASCII files are read; a binary FBX file is refused here.
        public bool Initialize(string fileName, int fileFormat, FbxIOSettings ioSettings)
        {
            // fileFormat and ioSettings are ignored here, whereas the FBX SDK uses them to choose
            // the reader and the import options.
            FileName = null;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return Fail("File not found: " + fileName);
            }
            var head = new byte[18];
            using (var stream = File.OpenRead(fileName))
            {
                int read = stream.Read(head, 0, head.Length);
                if (read == head.Length && Encoding.ASCII.GetString(head) == "Kaydara FBX Binary")
                {
                    return Fail("Binary FBX files are not supported; only FBX ASCII files are read.");
                }
            }
            FileName = fileName;
            Status.ErrorString = string.Empty;
            return true;
        }

        // Adds the file's nodes, meshes, skeletons and materials under the scene's root node.
        public bool Import(FbxScene scene)
        {
            // Skins, clusters, animation stacks, layers and curves in the file are skipped, so the
            // imported scene has no deformers or animation, unlike one loaded by the FBX SDK.
            if (FileName == null)
            {
                return Fail("The importer is not initialized.");
            }
            try
            {
                FbxAsciiReader.Read(File.ReadAllText(FileName), scene);
                return true;
            }
            catch (Exception e) when (e is IOException || e is FormatException)
            {
                return Fail(e.Message);
            }
        }
    }

    internal static class FbxAsciiWriter
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static string Write(FbxScene scene)
        {
            long nextId = 1000000;
            var ids = new Dictionary<object, long>();
            long Id(object o)
            {
                if (!ids.TryGetValue(o, out long id))
                {
                    ids[o] = id = nextId++;
                }
                return id;
            }

            var root = scene.GetRootNode();
            var nodes = Descendants(root).ToList();
            var attributes = nodes.Where(n => n.Attribute != null).Select(n => n.Attribute).ToList();
            var meshes = attributes.OfType<FbxMesh>().ToList();
            var skins = meshes.SelectMany(m => m.Deformers).Distinct().ToList();
            var clusters = skins.SelectMany(s => s.Clusters).Distinct().ToList();
            var materials = nodes.SelectMany(n => n.Materials).Distinct().ToList();
            var stacks = scene.AnimStacks;
            var layers = stacks.SelectMany(s => s.Layers).Distinct().ToList();
            var curveNodes = layers.SelectMany(l => l.CurveNodes).Where(c => nodes.Contains(c.Property.Owner)).ToList();
            var curves = curveNodes.SelectMany(c => c.Curves.Values).ToList();
            var settings = scene.GetGlobalSettings();
            double fps = FbxTime.FrameRate(settings.TimeMode);
            long stop = curves.SelectMany(c => c.KeyTimes).DefaultIfEmpty(0).Max();

            var w = new StringBuilder();
            w.Append("; FBX 7.4.0 project file\n");
            w.Append("; ----------------------------------------------------\n\n");
            w.Append("FBXHeaderExtension:  {\n\tFBXHeaderVersion: 1003\n\tFBXVersion: 7400\n\tCreator: \"FBX SDK stand-in\"\n}\n");

            w.Append("GlobalSettings:  {\n\tVersion: 1000\n\tProperties70:  {\n");
            // The axis entries are written as fixed values whatever the scene holds, whereas the
            // FBX SDK writes the scene's own axis system.
            w.Append("\t\tP: \"UpAxis\", \"int\", \"Integer\", \"\",1\n");
            w.Append("\t\tP: \"UpAxisSign\", \"int\", \"Integer\", \"\",1\n");
            w.Append("\t\tP: \"FrontAxis\", \"int\", \"Integer\", \"\",2\n");
            w.Append("\t\tP: \"FrontAxisSign\", \"int\", \"Integer\", \"\",1\n");
            w.Append("\t\tP: \"CoordAxis\", \"int\", \"Integer\", \"\",0\n");
            w.Append("\t\tP: \"CoordAxisSign\", \"int\", \"Integer\", \"\",1\n");
            w.Append("\t\tP: \"UnitScaleFactor\", \"double\", \"Number\", \"\",").Append(D(settings.SystemUnit.ScaleFactor)).Append('\n');
            w.Append("\t\tP: \"TimeMode\", \"enum\", \"\", \"\",").Append((int)settings.TimeMode).Append('\n');
            w.Append("\t\tP: \"TimeSpanStart\", \"KTime\", \"Time\", \"\",0\n");
            w.Append("\t\tP: \"TimeSpanStop\", \"KTime\", \"Time\", \"\",").Append(stop).Append('\n');
            w.Append("\t\tP: \"CustomFrameRate\", \"double\", \"Number\", \"\",").Append(D(fps)).Append('\n');
            w.Append("\t}\n}\n\n");

            w.Append("Definitions:  {\n\tVersion: 100\n");
            var counts = new (string type, int count)[]
            {
                ("GlobalSettings", 1), ("Model", nodes.Count), ("NodeAttribute", attributes.Count - meshes.Count),
                ("Geometry", meshes.Count), ("Material", materials.Count), ("Deformer", skins.Count + clusters.Count),
                ("AnimationStack", stacks.Count), ("AnimationLayer", layers.Count),
                ("AnimationCurveNode", curveNodes.Count), ("AnimationCurve", curves.Count),
            };
            w.Append("\tCount: ").Append(counts.Sum(c => c.count)).Append('\n');
            foreach (var (type, count) in counts.Where(c => c.count > 0))
            {
                w.Append("\tObjectType: \"").Append(type).Append("\" {\n\t\tCount: ").Append(count).Append("\n\t}\n");
            }
            w.Append("}\n\n");

            w.Append("Objects:  {\n");
            foreach (var attribute in attributes.OfType<FbxSkeleton>())
            {
                w.Append("\tNodeAttribute: ").Append(Id(attribute)).Append(", ").Append(Str("NodeAttribute::" + attribute.GetName()))
                    .Append(", ").Append(Str(attribute.TypeName)).Append(" {\n\t\tTypeFlags: \"Skeleton\"\n\t}\n");
            }
            foreach (var mesh in meshes)
            {
                WriteGeometry(w, Id(mesh), mesh);
            }
            foreach (var node in nodes)
            {
                string type = node.Attribute is FbxMesh ? "Mesh" : node.Attribute is FbxSkeleton s ? s.TypeName : "Null";
                w.Append("\tModel: ").Append(Id(node)).Append(", ").Append(Str("Model::" + node.GetName())).Append(", ").Append(Str(type)).Append(" {\n");
                w.Append("\t\tVersion: 232\n\t\tProperties70:  {\n");
                // Only RotationActive, PreRotation and the three local transform properties are
                // written; other node properties, such as rotation order or pivots, are lost on
                // export, unlike with the FBX SDK.
                var pre = node.GetPreRotation(FbxNode.EPivotSet.eSourcePivot);
                w.Append("\t\t\tP: \"RotationActive\", \"bool\", \"\", \"\",").Append(node.RotationActive ? 1 : 0).Append('\n');
                w.Append("\t\t\tP: \"PreRotation\", \"Vector3D\", \"Vector\", \"\",").Append(D(pre.X)).Append(',').Append(D(pre.Y)).Append(',').Append(D(pre.Z)).Append('\n');
                foreach (var p in new[] { node.LclTranslation, node.LclRotation, node.LclScaling })
                {
                    var v = p.Get();
                    w.Append("\t\t\tP: ").Append(Str(p.Name)).Append(", ").Append(Str(p.Name)).Append(", \"\", \"A\",")
                        .Append(D(v.X)).Append(',').Append(D(v.Y)).Append(',').Append(D(v.Z)).Append('\n');
                }
                w.Append("\t\t}\n\t\tShading: Y\n\t\tCulling: \"CullingOff\"\n\t}\n");
            }
            foreach (var material in materials)
            {
                w.Append("\tMaterial: ").Append(Id(material)).Append(", ").Append(Str("Material::" + material.GetName())).Append(", \"\" {\n");
                w.Append("\t\tVersion: 102\n\t\tShadingModel: ").Append(Str(material.ShadingModel)).Append("\n\t\tMultiLayer: 0\n");
                // Only the Lambert diffuse color and transparency factor are written, whereas the
                // FBX SDK also writes the material's other properties, such as a Phong material's
                // specular values.
                if (material is FbxSurfaceLambert lambert)
                {
                    var d = lambert.Diffuse.Get();
                    w.Append("\t\tProperties70:  {\n");
                    w.Append("\t\t\tP: \"DiffuseColor\", \"Color\", \"\", \"A\",").Append(D(d.X)).Append(',').Append(D(d.Y)).Append(',').Append(D(d.Z)).Append('\n');
                    w.Append("\t\t\tP: \"TransparencyFactor\", \"Number\", \"\", \"A\",").Append(D(lambert.TransparencyFactor.Get())).Append('\n');
                    w.Append("\t\t}\n");
                }
                w.Append("\t}\n");
            }
            foreach (var skin in skins)
            {
                w.Append("\tDeformer: ").Append(Id(skin)).Append(", ").Append(Str("Deformer::" + skin.GetName()))
                    .Append(", \"Skin\" {\n\t\tVersion: 101\n\t\tLink_DeformAcuracy: 50\n\t}\n");
            }
            foreach (var cluster in clusters)
            {
                w.Append("\tDeformer: ").Append(Id(cluster)).Append(", ").Append(Str("SubDeformer::" + cluster.GetName()))
                    .Append(", \"Cluster\" {\n\t\tVersion: 100\n\t\tUserData: \"\", \"\"\n");
                w.Append("\t\tMode: ").Append(Str(cluster.LinkMode.ToString().Substring(1))).Append('\n');
                WriteArray(w, "\t\t", "Indexes", cluster.Indices.Select(i => i.ToString(Inv)));
                WriteArray(w, "\t\t", "Weights", cluster.Weights.Select(D));
                WriteArray(w, "\t\t", "Transform", cluster.TransformMatrix.ToArray().Select(D));
                WriteArray(w, "\t\t", "TransformLink", cluster.TransformLinkMatrix.ToArray().Select(D));
                w.Append("\t}\n");
            }
            foreach (var stack in stacks)
            {
                w.Append("\tAnimationStack: ").Append(Id(stack)).Append(", ").Append(Str("AnimStack::" + stack.GetName())).Append(", \"\" {\n\t\tProperties70:  {\n");
                w.Append("\t\t\tP: \"LocalStop\", \"KTime\", \"Time\", \"\",").Append(stop).Append('\n');
                w.Append("\t\t\tP: \"ReferenceStop\", \"KTime\", \"Time\", \"\",").Append(stop).Append('\n');
                w.Append("\t\t}\n\t}\n");
            }
            foreach (var layer in layers)
            {
                w.Append("\tAnimationLayer: ").Append(Id(layer)).Append(", ").Append(Str("AnimLayer::" + layer.GetName())).Append(", \"\" {\n\t}\n");
            }
            foreach (var curveNode in curveNodes)
            {
                var v = curveNode.Property.Get();
                w.Append("\tAnimationCurveNode: ").Append(Id(curveNode)).Append(", ").Append(Str("AnimCurveNode::" + curveNode.GetName())).Append(", \"\" {\n\t\tProperties70:  {\n");
                for (int i = 0; i < 3; i++)
                {
                    w.Append("\t\t\tP: \"d|").Append(FbxAnimCurveNode.Channels[i]).Append("\", \"Number\", \"\", \"A\",").Append(D(v[i])).Append('\n');
                }
                w.Append("\t\t}\n\t}\n");
            }
            foreach (var curve in curves)
            {
                w.Append("\tAnimationCurve: ").Append(Id(curve)).Append(", ").Append(Str("AnimCurve::" + curve.GetName())).Append(", \"\" {\n");
                w.Append("\t\tDefault: ").Append(D(curve.KeyValues.Count > 0 ? curve.KeyValues[0] : 0)).Append("\n\t\tKeyVer: 4009\n");
                WriteArray(w, "\t\t", "KeyTime", curve.KeyTimes.Select(t => t.ToString(Inv)));
                WriteArray(w, "\t\t", "KeyValueFloat", curve.KeyValues.Select(v => v.ToString("R", Inv)));
                // Every key is cubic with automatic tangents (eInterpolationCubic | eTangentAuto).
                WriteArray(w, "\t\t", "KeyAttrFlags", new[] { "264" });
                // The FBX SDK keeps each key's own interpolation, tangent and weight data, so keys
                // set to linear or constant are still saved as cubic here.
                WriteArray(w, "\t\t", "KeyAttrDataFloat", new[] { "0", "0", "0", "0" });
                WriteArray(w, "\t\t", "KeyAttrRefCount", new[] { curve.KeyTimes.Count.ToString(Inv) });
                w.Append("\t}\n");
            }
            w.Append("}\n\n");

            w.Append("Connections:  {\n");
            void OO(object child, long parent) => w.Append("\tC: \"OO\",").Append(Id(child)).Append(',').Append(parent).Append('\n');
            foreach (var node in nodes)
            {
                OO(node, node.GetParent() == root ? 0 : Id(node.GetParent()));
                if (node.Attribute != null)
                {
                    OO(node.Attribute, Id(node));
                }
                foreach (var material in node.Materials)
                {
                    OO(material, Id(node));
                }
            }
            foreach (var mesh in meshes)
            {
                foreach (var skin in mesh.Deformers)
                {
                    OO(skin, Id(mesh));
                }
            }
            foreach (var skin in skins)
            {
                foreach (var cluster in skin.Clusters)
                {
                    OO(cluster, Id(skin));
                    if (cluster.Link != null && nodes.Contains(cluster.Link))
                    {
                        OO(cluster.Link, Id(cluster));
                    }
                }
            }
            foreach (var stack in stacks)
            {
                foreach (var layer in stack.Layers)
                {
                    OO(layer, Id(stack));
                }
            }
            foreach (var layer in layers)
            {
                foreach (var curveNode in layer.CurveNodes.Where(curveNodes.Contains))
                {
                    OO(curveNode, Id(layer));
                    w.Append("\tC: \"OP\",").Append(Id(curveNode)).Append(',').Append(Id(curveNode.Property.Owner)).Append(", ").Append(Str(curveNode.Property.Name)).Append('\n');
                    foreach (var pair in curveNode.Curves)
                    {
                        w.Append("\tC: \"OP\",").Append(Id(pair.Value)).Append(',').Append(Id(curveNode)).Append(", ").Append(Str("d|" + pair.Key)).Append('\n');
                    }
                }
            }
            w.Append("}\n");
            return w.ToString();
        }

        static void WriteGeometry(StringBuilder w, long id, FbxMesh mesh)
        {
            w.Append("\tGeometry: ").Append(id).Append(", ").Append(Str("Geometry::" + mesh.GetName())).Append(", \"Mesh\" {\n");
            WriteArray(w, "\t\t", "Vertices", mesh.ControlPoints.SelectMany(p => new[] { p.X, p.Y, p.Z }).Select(D));
            var ends = new HashSet<int>(mesh.PolygonEnds());
            WriteArray(w, "\t\t", "PolygonVertexIndex", mesh.PolygonVertices.Select((v, i) => (ends.Contains(i) ? -v - 1 : v).ToString(Inv)));
            w.Append("\t\tGeometryVersion: 124\n");
            // Geometry is written with normal and UV layers only, whereas the FBX SDK also writes
            // other layer elements, such as the per-polygon material assignment.
            for (int i = 0; i < mesh.Normals.Count; i++)
            {
                var layer = mesh.Normals[i];
                w.Append("\t\tLayerElementNormal: ").Append(i).Append(" {\n\t\t\tVersion: 101\n\t\t\tName: ").Append(Str(layer.Name)).Append('\n');
                w.Append("\t\t\tMappingInformationType: ").Append(Str(Mapping(layer.GetMappingMode()))).Append('\n');
                w.Append("\t\t\tReferenceInformationType: \"Direct\"\n");
                WriteArray(w, "\t\t\t", "Normals", layer.GetDirectArray().Items.SelectMany(n => new[] { n.X, n.Y, n.Z }).Select(D));
                w.Append("\t\t}\n");
            }
            for (int i = 0; i < mesh.UVs.Count; i++)
            {
                var layer = mesh.UVs[i];
                w.Append("\t\tLayerElementUV: ").Append(i).Append(" {\n\t\t\tVersion: 101\n\t\t\tName: ").Append(Str(layer.Name)).Append('\n');
                w.Append("\t\t\tMappingInformationType: ").Append(Str(Mapping(layer.GetMappingMode()))).Append('\n');
                w.Append("\t\t\tReferenceInformationType: \"Direct\"\n");
                WriteArray(w, "\t\t\t", "UV", layer.GetDirectArray().Items.SelectMany(n => new[] { n.X, n.Y }).Select(D));
                w.Append("\t\t}\n");
            }
            int layerCount = Math.Max(mesh.Normals.Count, mesh.UVs.Count);
            for (int i = 0; i < layerCount; i++)
            {
                w.Append("\t\tLayer: ").Append(i).Append(" {\n\t\t\tVersion: 100\n");
                if (i < mesh.Normals.Count)
                {
                    w.Append("\t\t\tLayerElement:  {\n\t\t\t\tType: \"LayerElementNormal\"\n\t\t\t\tTypedIndex: ").Append(i).Append("\n\t\t\t}\n");
                }
                if (i < mesh.UVs.Count)
                {
                    w.Append("\t\t\tLayerElement:  {\n\t\t\t\tType: \"LayerElementUV\"\n\t\t\t\tTypedIndex: ").Append(i).Append("\n\t\t\t}\n");
                }
                w.Append("\t\t}\n");
            }
            w.Append("\t}\n");
        }

        /// <summary>
        /// Any mode other than per control point is written as ByPolygonVertex, whereas the FBX SDK
        /// writes the mode itself, such as ByPolygon or AllSame.
        /// </summary>
        static string Mapping(FbxLayerElement.EMappingMode mode) => mode == FbxLayerElement.EMappingMode.eByControlPoint ? "ByVertice" : "ByPolygonVertex";

        static void WriteArray(StringBuilder w, string indent, string name, IEnumerable<string> values)
        {
            var list = values.ToList();
            w.Append(indent).Append(name).Append(": *").Append(list.Count).Append(" {\n").Append(indent).Append("\ta: ")
                .Append(string.Join(",", list)).Append('\n').Append(indent).Append("} \n");
        }

        static IEnumerable<FbxNode> Descendants(FbxNode node)
        {
            for (int i = 0; i < node.GetChildCount(); i++)
            {
                var child = node.GetChild(i);
                yield return child;
                foreach (var n in Descendants(child))
                {
                    yield return n;
                }
            }
        }

        static string D(double v) => v.ToString("R", Inv);

        static string Str(string s) => "\"" + (s ?? string.Empty).Replace("&", "&amp;").Replace("\"", "&quot;").Replace("\n", "&#10;") + "\"";
    }

    internal static class FbxAsciiReader
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // One record of the file: "Name: value, value, ... { children }".
        sealed class Record
        {
            internal string Name;
            internal readonly List<object> Values = new List<object>();
            internal readonly List<Record> Children = new List<Record>();

            internal Record Child(string name) => Children.FirstOrDefault(c => c.Name == name);

            // The numbers of an array record ("Name: *N { a: ... }") or of a plain value list.
            internal double[] Numbers()
            {
                var a = Child("a");
                var source = a != null ? a.Values : Values;
                return source.Where(v => v is double || v is long).Select(v => Convert.ToDouble(v, Inv)).ToArray();
            }

            internal string Text(int index) => index < Values.Count ? Values[index] as string : null;

            internal double Number(int index) => index < Values.Count && (Values[index] is double || Values[index] is long) ? Convert.ToDouble(Values[index], Inv) : 0;

            // Object ids are 64-bit integers and keep every digit.
            internal long Id(int index) => index < Values.Count && Values[index] is long l ? l : (long)Number(index);
        }

        internal static void Read(string text, FbxScene scene)
        {
            var records = new Parser(text).ReadAll();
            var manager = scene.GetFbxManager();
            var objects = new Dictionary<long, object>();

            var settings = records.FirstOrDefault(r => r.Name == "GlobalSettings");
            // Only the unit scale and time mode are read from GlobalSettings; the file's axis
            // system is not applied to the scene, unlike in the FBX SDK.
            if (settings != null)
            {
                foreach (var p in Properties(settings))
                {
                    if (p.Text(0) == "UnitScaleFactor")
                    {
                        scene.GetGlobalSettings().SetSystemUnit(FbxSystemUnit.FromScaleFactor(p.Number(4)));
                    }
                    else if (p.Text(0) == "TimeMode" && Enum.IsDefined(typeof(FbxTime.EMode), (int)p.Number(4)))
                    {
                        scene.GetGlobalSettings().SetTimeMode((FbxTime.EMode)(int)p.Number(4));
                    }
                }
            }

            var objectsRecord = records.FirstOrDefault(r => r.Name == "Objects");
            if (objectsRecord == null)
            {
                throw new FormatException("The file has no Objects section.");
            }
            foreach (var record in objectsRecord.Children)
            {
                long id = record.Id(0);
                string name = ObjectName(record.Text(1));
                string type = record.Text(2) ?? string.Empty;
                switch (record.Name)
                {
                    case "Model":
                        objects[id] = ReadModel(manager, name, record);
                        break;
                    case "NodeAttribute":
                        // Attributes of other types, such as cameras or lights, are not created
                        // here, whereas the FBX SDK imports them.
                        if (type == "Root" || type == "Limb" || type == "LimbNode" || type == "Effector")
                        {
                            objects[id] = FbxSkeleton.CreateNamed(manager, name, type);
                        }
                        break;
                    case "Geometry":
                        if (type == "Mesh")
                        {
                            objects[id] = ReadMesh(manager, name, record);
                        }
                        break;
                    case "Material":
                        objects[id] = ReadMaterial(manager, name, record);
                        break;
                }
            }

            var connections = records.FirstOrDefault(r => r.Name == "Connections");
            // Only object-to-object links are followed; property connections (OP), which the FBX
            // SDK uses for textures and animation, are ignored.
            foreach (var c in connections?.Children.Where(c => c.Name == "C" && c.Text(0) == "OO") ?? Enumerable.Empty<Record>())
            {
                objects.TryGetValue(c.Id(1), out var child);
                long parentId = c.Id(2);
                var parent = parentId == 0 ? scene.GetRootNode() : objects.TryGetValue(parentId, out var p) ? p as FbxNode : null;
                if (parent == null || child == null)
                {
                    continue;
                }
                switch (child)
                {
                    case FbxNode node:
                        parent.AddChild(node);
                        break;
                    case FbxNodeAttribute attribute:
                        parent.SetNodeAttribute(attribute);
                        break;
                    case FbxSurfaceMaterial material:
                        parent.Materials.Add(material);
                        break;
                }
            }
        }

        static FbxNode ReadModel(FbxManager manager, string name, Record record)
        {
            var node = FbxNode.Create(manager, name);
            foreach (var p in Properties(record))
            {
                var v = new FbxDouble3(p.Number(4), p.Number(5), p.Number(6));
                switch (p.Text(0))
                {
                    case "Lcl Translation": node.LclTranslation.Set(v); break;
                    case "Lcl Rotation": node.LclRotation.Set(v); break;
                    case "Lcl Scaling": node.LclScaling.Set(v); break;
                    case "PreRotation": node.SetPreRotation(FbxNode.EPivotSet.eSourcePivot, new FbxVector4(v.X, v.Y, v.Z, 0)); break;
                    case "RotationActive": node.SetRotationActive(p.Number(4) != 0); break;
                }
            }
            return node;
        }

        static FbxMesh ReadMesh(FbxManager manager, string name, Record record)
        {
            var mesh = FbxMesh.Create(manager, name);
            var vertices = record.Child("Vertices")?.Numbers() ?? new double[0];
            mesh.InitControlPoints(vertices.Length / 3);
            for (int i = 0; i + 2 < vertices.Length; i += 3)
            {
                mesh.SetControlPointAt(new FbxVector4(vertices[i], vertices[i + 1], vertices[i + 2]), i / 3);
            }
            mesh.SetPolygons((record.Child("PolygonVertexIndex")?.Numbers() ?? new double[0]).Select(d => (int)d));

            foreach (var layer in record.Children.Where(c => c.Name == "LayerElementNormal"))
            {
                var values = ReadLayer(layer, "Normals", "NormalsIndex", 3, out var mode);
                if (values == null)
                {
                    continue;
                }
                var element = mesh.CreateElementNormal();
                element.SetMappingMode(mode);
                for (int i = 0; i + 2 < values.Length; i += 3)
                {
                    element.GetDirectArray().Add(new FbxVector4(values[i], values[i + 1], values[i + 2], 0));
                }
            }
            foreach (var layer in record.Children.Where(c => c.Name == "LayerElementUV"))
            {
                var values = ReadLayer(layer, "UV", "UVIndex", 2, out var mode);
                if (values == null)
                {
                    continue;
                }
                var element = mesh.CreateElementUV(layer.Child("Name")?.Text(0) ?? string.Empty);
                element.SetMappingMode(mode);
                for (int i = 0; i + 1 < values.Length; i += 2)
                {
                    element.GetDirectArray().Add(new FbxVector2(values[i], values[i + 1]));
                }
            }
            return mesh;
        }

        // Direct values of a layer; indexed values are resolved. Null for mappings other than per
        // control point or per polygon corner.
        static double[] ReadLayer(Record layer, string valuesName, string indexName, int stride, out FbxLayerElement.EMappingMode mode)
        {
            mode = FbxLayerElement.EMappingMode.eByControlPoint;
            string mapping = layer.Child("MappingInformationType")?.Text(0);
            if (mapping == "ByVertice" || mapping == "ByVertex" || mapping == "ByControlPoint")
            {
                mode = FbxLayerElement.EMappingMode.eByControlPoint;
            }
            else if (mapping == "ByPolygonVertex")
            {
                mode = FbxLayerElement.EMappingMode.eByPolygonVertex;
            }
            else
            {
                // The FBX SDK also reads other mappings, such as ByPolygon, ByEdge and AllSame;
                // here such a layer is dropped from the mesh.
                return null;
            }
            var values = layer.Child(valuesName)?.Numbers() ?? new double[0];
            string reference = layer.Child("ReferenceInformationType")?.Text(0);
            // Indexed values are expanded into a direct array here, whereas the FBX SDK keeps the
            // file's reference mode and index array. For example, indices 1,0 with stride 2 over
            // values a,b,c,d give c,d,a,b.
            if (reference == "IndexToDirect" || reference == "Index")
            {
                var indices = layer.Child(indexName)?.Numbers() ?? new double[0];
                var direct = new double[indices.Length * stride];
                for (int i = 0; i < indices.Length; i++)
                {
                    int k = (int)indices[i];
                    for (int j = 0; j < stride; j++)
                    {
                        direct[i * stride + j] = k >= 0 && (k + 1) * stride <= values.Length ? values[k * stride + j] : 0;
                    }
                }
                return direct;
            }
            return values;
        }

        static FbxSurfaceMaterial ReadMaterial(FbxManager manager, string name, Record record)
        {
            string shading = (record.Child("ShadingModel")?.Text(0) ?? string.Empty).ToLowerInvariant();
            FbxSurfaceMaterial material = shading == "phong" ? new FbxSurfacePhong(manager, name)
                : shading == "lambert" ? new FbxSurfaceLambert(manager, name)
                : new FbxSurfaceMaterial(manager, name);
            // Phong-specific values such as specular or shininess are not read, whereas the FBX
            // SDK loads them.
            if (material is FbxSurfaceLambert lambert)
            {
                foreach (var p in Properties(record))
                {
                    if (p.Text(0) == "DiffuseColor" || p.Text(0) == "Diffuse")
                    {
                        lambert.Diffuse.Set(new FbxDouble3(p.Number(4), p.Number(5), p.Number(6)));
                    }
                    else if (p.Text(0) == "TransparencyFactor")
                    {
                        lambert.TransparencyFactor.SetValue(p.Number(4));
                    }
                }
            }
            return material;
        }

        static IEnumerable<Record> Properties(Record record)
        {
            return record.Child("Properties70")?.Children.Where(c => c.Name == "P") ?? Enumerable.Empty<Record>();
        }

        // "Model::Hips" gives "Hips".
        static string ObjectName(string s)
        {
            if (s == null)
            {
                return string.Empty;
            }
            int i = s.IndexOf("::", StringComparison.Ordinal);
            return i >= 0 ? s.Substring(i + 2) : s;
        }

        sealed class Parser
        {
            readonly string _text;
            int _pos;

            internal Parser(string text)
            {
                _text = text;
            }

            internal List<Record> ReadAll()
            {
                var list = new List<Record>();
                while (SkipSpace())
                {
                    list.Add(ReadRecord());
                }
                return list;
            }

            FormatException Error(string message)
            {
                int line = 1 + _text.Take(Math.Min(_pos, _text.Length)).Count(c => c == '\n');
                return new FormatException($"FBX ASCII line {line}: {message}");
            }

            // Skips white space and ';' comments; false at the end of the text.
            bool SkipSpace()
            {
                while (_pos < _text.Length)
                {
                    char c = _text[_pos];
                    if (char.IsWhiteSpace(c))
                    {
                        _pos++;
                    }
                    else if (c == ';')
                    {
                        while (_pos < _text.Length && _text[_pos] != '\n')
                        {
                            _pos++;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }

            Record ReadRecord()
            {
                int start = _pos;
                while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_' || _text[_pos] == '|'))
                {
                    _pos++;
                }
                if (_pos == start || _pos >= _text.Length || _text[_pos] != ':')
                {
                    throw Error("expected a record name followed by ':'");
                }
                var record = new Record { Name = _text.Substring(start, _pos - start) };
                _pos++;

                // Values up to the end of the list: a value not followed by a comma ends it.
                if (SkipSpace() && _text[_pos] != '{' && _text[_pos] != '}' && !AtRecordName())
                {
                    while (true)
                    {
                        record.Values.Add(ReadValue());
                        SkipSpace();
                        if (_pos < _text.Length && _text[_pos] == ',')
                        {
                            _pos++;
                            SkipSpace();
                            continue;
                        }
                        break;
                    }
                }
                if (SkipSpace() && _text[_pos] == '{')
                {
                    _pos++;
                    while (true)
                    {
                        if (!SkipSpace())
                        {
                            throw Error("missing '}'");
                        }
                        if (_text[_pos] == '}')
                        {
                            _pos++;
                            break;
                        }
                        record.Children.Add(ReadRecord());
                    }
                }
                return record;
            }

            bool AtRecordName()
            {
                int p = _pos;
                while (p < _text.Length && (char.IsLetterOrDigit(_text[p]) || _text[p] == '_' || _text[p] == '|'))
                {
                    p++;
                }
                return p > _pos && p < _text.Length && _text[p] == ':';
            }

            object ReadValue()
            {
                char c = _text[_pos];
                if (c == '"')
                {
                    int end = _text.IndexOf('"', _pos + 1);
                    if (end < 0)
                    {
                        throw Error("unterminated string");
                    }
                    var s = _text.Substring(_pos + 1, end - _pos - 1);
                    _pos = end + 1;
                    return s.Replace("&quot;", "\"").Replace("&#10;", "\n").Replace("&amp;", "&");
                }
                if (c == '*')
                {
                    _pos++;
                    return "*" + ReadWord();
                }
                var word = ReadWord();
                if (long.TryParse(word, NumberStyles.AllowLeadingSign, Inv, out long l))
                {
                    return l;
                }
                if (double.TryParse(word, NumberStyles.Float, Inv, out double d))
                {
                    return d;
                }
                return word;
            }

            string ReadWord()
            {
                int start = _pos;
                while (_pos < _text.Length && !char.IsWhiteSpace(_text[_pos]) && _text[_pos] != ',' && _text[_pos] != '{' && _text[_pos] != '}')
                {
                    _pos++;
                }
                if (_pos == start)
                {
                    throw Error("expected a value");
                }
                return _text.Substring(start, _pos - start);
            }
        }
    }
}
