// Stand-in for the Assimp library (AssimpNet): import and export of scenes in a plain text format, only the members the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Assimp
{
    public partial class ExportFormatDescription
    {
        internal ExportFormatDescription(string formatId, string description, string fileExtension)
        {
            FormatId = formatId;
            Description = description;
            FileExtension = fileExtension;
        }

        public string FormatId { get; }
        public string Description { get; }
        public string FileExtension { get; }
    }

    public partial class AssimpContext
    {
        /// <summary>
        /// Only one export format is offered, this text format; AssimpNet instead lists the formats
        /// its native library can export, such as Collada or OBJ, and this format is not among
        /// them.
        /// </summary>
        static readonly ExportFormatDescription[] ExportFormats =
        {
            new ExportFormatDescription(SceneText.FormatId, "Scene text (nodes, meshes, bones, animations)", SceneText.Extension),
        };

        public ExportFormatDescription[] GetSupportedExportFormats()
        {
            return ExportFormats.ToArray();
        }

        // False when formatId names no supported format.
        public bool ExportFile(Scene scene, string fileName, string exportFormatId)
        {
            if (scene == null)
            {
                throw new ArgumentNullException(nameof(scene));
            }
            if (exportFormatId != SceneText.FormatId)
            {
                return false;
            }
            File.WriteAllText(fileName, SceneText.Write(scene), new UTF8Encoding(false));
            return true;
        }

        public Scene ImportFile(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Cannot import, file not found: " + file, file);
            }
            // Only this text format can be read, and a malformed file throws InvalidDataException;
            // AssimpNet reads many formats and reports a failed import with AssimpException.
            return SceneText.Read(File.ReadAllText(file), file);
        }
    }

    /// <summary>
    /// The "scene text" format. Tokens are separated by white space; names are double-quoted with
    /// backslash escapes; numbers use the invariant culture. Line breaks are for reading only.
    /// <code>
    /// scenetext 1
    /// materials M
    /// nodes N                          (pre-order, a parent comes before its children)
    /// node PARENT "NAME" A1..D4 meshes K I1..IK meta E     (PARENT is a node index or -1)
    ///   "KEY" string "VALUE" | "KEY" bool true|false       (E entries)
    /// meshes M
    /// mesh "NAME" MATERIALINDEX
    ///   vertices V  (x y z)*V      normals V (x y z)*V      tangents V (x y z)*V
    ///   uvchannels C  then per channel: uv CHANNEL COMPONENTS V (x y z)*V
    ///   faces F  then per face: K I1..IK
    ///   bones B  then per bone: bone "NAME" A1..D4 weights W (VERTEXID WEIGHT)*W
    /// animations A
    /// animation "NAME" DURATIONINTICKS TICKSPERSECOND channels C
    ///   channel "NODENAME" PRESTATE POSTSTATE
    ///     positions P (time x y z)*P   rotations R (time w x y z)*R   scalings S (time x y z)*S
    /// end
    /// </code>
    /// </summary>
    internal static class SceneText
    {
        internal const string FormatId = "scenetxt";
        internal const string Extension = "scenetxt";
        const string Magic = "scenetext";
        const int Version = 1;

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static string Write(Scene scene)
        {
            var w = new StringBuilder();
            w.Append(Magic).Append(' ').Append(Version).Append('\n');
            // Only the material count is written, and Read gives back that many empty materials,
            // so material properties are lost on a round trip; Assimp's own exporters write
            // material properties.
            w.Append("materials ").Append(scene.Materials.Count).Append('\n');

            var nodes = scene.RootNode == null ? new List<Node>() : PreOrder(scene.RootNode).ToList();
            var indexByNode = new Dictionary<Node, int>();
            w.Append("nodes ").Append(nodes.Count).Append('\n');
            foreach (var node in nodes)
            {
                indexByNode[node] = indexByNode.Count;
                int parent = node.Parent != null && indexByNode.TryGetValue(node.Parent, out var p) ? p : -1;
                w.Append("node ").Append(parent).Append(' ').Append(Quote(node.Name)).Append(' ');
                AppendMatrix(w, node.Transform);
                w.Append(" meshes ").Append(node.MeshIndices.Count);
                foreach (var i in node.MeshIndices)
                {
                    w.Append(' ').Append(i);
                }
                w.Append(" meta ").Append(node.Metadata.Count).Append('\n');
                foreach (var entry in node.Metadata)
                {
                    w.Append("  ").Append(Quote(entry.Key)).Append(' ');
                    switch (entry.Value.DataType)
                    {
                        case MetaDataType.Bool:
                            w.Append("bool ").Append((bool)entry.Value.Data ? "true" : "false");
                            break;
                        case MetaDataType.String:
                            w.Append("string ").Append(Quote(Convert.ToString(entry.Value.Data, Inv)));
                            break;
                        // Only bool and string metadata are handled and any other type throws,
                        // while Assimp metadata can also hold integers, floats, doubles and
                        // vectors.
                        default:
                            throw new NotSupportedException("Metadata type not supported: " + entry.Value.DataType);
                    }
                    w.Append('\n');
                }
            }

            w.Append("meshes ").Append(scene.Meshes.Count).Append('\n');
            foreach (var mesh in scene.Meshes)
            {
                w.Append("mesh ").Append(Quote(mesh.Name)).Append(' ').Append(mesh.MaterialIndex).Append('\n');
                AppendVectors(w, "vertices", mesh.Vertices);
                AppendVectors(w, "normals", mesh.Normals);
                AppendVectors(w, "tangents", mesh.Tangents);
                var channels = Enumerable.Range(0, mesh.TextureCoordinateChannels.Length)
                    .Where(c => mesh.TextureCoordinateChannels[c] != null && mesh.TextureCoordinateChannels[c].Count > 0).ToList();
                w.Append("uvchannels ").Append(channels.Count).Append('\n');
                foreach (var c in channels)
                {
                    w.Append("uv ").Append(c).Append(' ').Append(mesh.UVComponentCount[c]).Append(' ');
                    AppendVectors(w, null, mesh.TextureCoordinateChannels[c]);
                }
                w.Append("faces ").Append(mesh.Faces.Count).Append('\n');
                foreach (var face in mesh.Faces)
                {
                    w.Append(face.Indices.Count);
                    foreach (var i in face.Indices)
                    {
                        w.Append(' ').Append(i);
                    }
                    w.Append('\n');
                }
                w.Append("bones ").Append(mesh.Bones.Count).Append('\n');
                foreach (var bone in mesh.Bones)
                {
                    w.Append("bone ").Append(Quote(bone.Name)).Append(' ');
                    AppendMatrix(w, bone.OffsetMatrix);
                    w.Append(" weights ").Append(bone.VertexWeights.Count).Append('\n');
                    foreach (var vw in bone.VertexWeights)
                    {
                        w.Append(vw.VertexID).Append(' ').Append(F(vw.Weight)).Append('\n');
                    }
                }
            }

            w.Append("animations ").Append(scene.Animations.Count).Append('\n');
            foreach (var anim in scene.Animations)
            {
                w.Append("animation ").Append(Quote(anim.Name)).Append(' ').Append(D(anim.DurationInTicks)).Append(' ')
                    .Append(D(anim.TicksPerSecond)).Append(" channels ").Append(anim.NodeAnimationChannels.Count).Append('\n');
                foreach (var ch in anim.NodeAnimationChannels)
                {
                    w.Append("channel ").Append(Quote(ch.NodeName)).Append(' ').Append(ch.PreState).Append(' ').Append(ch.PostState).Append('\n');
                    w.Append("positions ").Append(ch.PositionKeys.Count).Append('\n');
                    foreach (var k in ch.PositionKeys)
                    {
                        w.Append(D(k.Time)).Append(' ').Append(F(k.Value.X)).Append(' ').Append(F(k.Value.Y)).Append(' ').Append(F(k.Value.Z)).Append('\n');
                    }
                    w.Append("rotations ").Append(ch.RotationKeys.Count).Append('\n');
                    foreach (var k in ch.RotationKeys)
                    {
                        w.Append(D(k.Time)).Append(' ').Append(F(k.Value.W)).Append(' ').Append(F(k.Value.X)).Append(' ')
                            .Append(F(k.Value.Y)).Append(' ').Append(F(k.Value.Z)).Append('\n');
                    }
                    w.Append("scalings ").Append(ch.ScalingKeys.Count).Append('\n');
                    foreach (var k in ch.ScalingKeys)
                    {
                        w.Append(D(k.Time)).Append(' ').Append(F(k.Value.X)).Append(' ').Append(F(k.Value.Y)).Append(' ').Append(F(k.Value.Z)).Append('\n');
                    }
                }
            }
            w.Append("end\n");
            return w.ToString();
        }

        internal static Scene Read(string text, string source)
        {
            var r = new TokenReader(text, source);
            r.Expect(Magic);
            int version = r.Int();
            if (version != Version)
            {
                throw r.Error("unsupported version " + version);
            }

            var scene = new Scene();
            r.Expect("materials");
            int materialCount = r.Count();
            for (int i = 0; i < materialCount; i++)
            {
                scene.Materials.Add(new Material());
            }

            r.Expect("nodes");
            var nodes = new List<Node>();
            int nodeCount = r.Count();
            for (int n = 0; n < nodeCount; n++)
            {
                r.Expect("node");
                int parent = r.Int();
                var node = new Node(r.String()) { Transform = r.Matrix() };
                r.Expect("meshes");
                int meshIndexCount = r.Count();
                for (int i = 0; i < meshIndexCount; i++)
                {
                    node.MeshIndices.Add(r.Int());
                }
                r.Expect("meta");
                int metaCount = r.Count();
                for (int i = 0; i < metaCount; i++)
                {
                    var key = r.String();
                    var type = r.Word();
                    if (type == "bool")
                    {
                        node.Metadata[key] = new Metadata.Entry(MetaDataType.Bool, r.Bool());
                    }
                    else if (type == "string")
                    {
                        node.Metadata[key] = new Metadata.Entry(MetaDataType.String, r.String());
                    }
                    else
                    {
                        throw r.Error("unknown metadata type " + type);
                    }
                }
                if (parent == -1)
                {
                    if (scene.RootNode != null)
                    {
                        throw r.Error("more than one root node");
                    }
                    scene.RootNode = node;
                }
                else if (parent >= 0 && parent < nodes.Count)
                {
                    nodes[parent].Children.Add(node);
                }
                else
                {
                    throw r.Error("parent index out of range: " + parent);
                }
                nodes.Add(node);
            }

            r.Expect("meshes");
            int meshCount = r.Count();
            for (int m = 0; m < meshCount; m++)
            {
                r.Expect("mesh");
                var mesh = new Mesh(r.String()) { MaterialIndex = r.Int() };
                r.Expect("vertices");
                mesh.Vertices.AddRange(r.Vectors(r.Count()));
                r.Expect("normals");
                mesh.Normals.AddRange(r.Vectors(r.Count()));
                r.Expect("tangents");
                mesh.Tangents.AddRange(r.Vectors(r.Count()));
                r.Expect("uvchannels");
                int channelCount = r.Count();
                for (int c = 0; c < channelCount; c++)
                {
                    r.Expect("uv");
                    int channel = r.Int();
                    if (channel < 0 || channel >= Mesh.MaxTextureCoordinateChannels)
                    {
                        throw r.Error("texture coordinate channel out of range: " + channel);
                    }
                    mesh.UVComponentCount[channel] = r.Int();
                    mesh.TextureCoordinateChannels[channel].AddRange(r.Vectors(r.Count()));
                }
                r.Expect("faces");
                int faceCount = r.Count();
                for (int f = 0; f < faceCount; f++)
                {
                    var face = new Face();
                    int k = r.Count();
                    for (int i = 0; i < k; i++)
                    {
                        face.Indices.Add(r.Int());
                    }
                    mesh.Faces.Add(face);
                }
                r.Expect("bones");
                int boneCount = r.Count();
                for (int b = 0; b < boneCount; b++)
                {
                    r.Expect("bone");
                    var bone = new Bone { Name = r.String(), OffsetMatrix = r.Matrix() };
                    r.Expect("weights");
                    int weightCount = r.Count();
                    for (int i = 0; i < weightCount; i++)
                    {
                        bone.VertexWeights.Add(new VertexWeight(r.Int(), r.Float()));
                    }
                    mesh.Bones.Add(bone);
                }
                scene.Meshes.Add(mesh);
            }

            r.Expect("animations");
            int animCount = r.Count();
            for (int a = 0; a < animCount; a++)
            {
                r.Expect("animation");
                var anim = new Animation { Name = r.String(), DurationInTicks = r.Double(), TicksPerSecond = r.Double() };
                r.Expect("channels");
                int channelCount = r.Count();
                for (int c = 0; c < channelCount; c++)
                {
                    r.Expect("channel");
                    var ch = new NodeAnimationChannel { NodeName = r.String(), PreState = r.Behaviour(), PostState = r.Behaviour() };
                    r.Expect("positions");
                    int n = r.Count();
                    for (int i = 0; i < n; i++)
                    {
                        ch.PositionKeys.Add(new VectorKey(r.Double(), r.Vector()));
                    }
                    r.Expect("rotations");
                    n = r.Count();
                    for (int i = 0; i < n; i++)
                    {
                        ch.RotationKeys.Add(new QuaternionKey(r.Double(), new Quaternion(r.Float(), r.Float(), r.Float(), r.Float())));
                    }
                    r.Expect("scalings");
                    n = r.Count();
                    for (int i = 0; i < n; i++)
                    {
                        ch.ScalingKeys.Add(new VectorKey(r.Double(), r.Vector()));
                    }
                    anim.NodeAnimationChannels.Add(ch);
                }
                scene.Animations.Add(anim);
            }
            r.Expect("end");

            foreach (var node in nodes)
            {
                if (node.MeshIndices.Any(i => i < 0 || i >= scene.Meshes.Count))
                {
                    throw r.Error($"node '{node.Name}' refers to a missing mesh");
                }
            }
            return scene;
        }

        static IEnumerable<Node> PreOrder(Node node)
        {
            yield return node;
            foreach (var child in node.Children)
            {
                foreach (var n in PreOrder(child))
                {
                    yield return n;
                }
            }
        }

        static string F(float v) => v.ToString("R", Inv);

        static string D(double v) => v.ToString("R", Inv);

        static void AppendMatrix(StringBuilder w, Matrix4x4 m)
        {
            w.Append(string.Join(" ", m.ToArray().Select(F)));
        }

        static void AppendVectors(StringBuilder w, string label, List<Vector3D> vectors)
        {
            if (label != null)
            {
                w.Append(label).Append(' ');
            }
            w.Append(vectors.Count).Append('\n');
            foreach (var v in vectors)
            {
                w.Append(F(v.X)).Append(' ').Append(F(v.Y)).Append(' ').Append(F(v.Z)).Append('\n');
            }
        }

        static string Quote(string s)
        {
            if (s == null)
            {
                return "null";
            }
            var b = new StringBuilder("\"");
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    default: b.Append(c); break;
                }
            }
            return b.Append('"').ToString();
        }

        sealed class TokenReader
        {
            readonly string _text;
            readonly string _source;
            int _pos;

            internal TokenReader(string text, string source)
            {
                _text = text;
                _source = source;
            }

            internal Exception Error(string message)
            {
                int line = 1 + _text.Take(Math.Min(_pos, _text.Length)).Count(c => c == '\n');
                return new InvalidDataException($"{_source}: line {line}: {message}");
            }

            // Next token; quoted tokens come back with isQuoted set and their escapes resolved.
            string Next(out bool isQuoted)
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                {
                    _pos++;
                }
                if (_pos >= _text.Length)
                {
                    throw Error("unexpected end of file");
                }
                isQuoted = _text[_pos] == '"';
                if (!isQuoted)
                {
                    int start = _pos;
                    while (_pos < _text.Length && !char.IsWhiteSpace(_text[_pos]))
                    {
                        _pos++;
                    }
                    return _text.Substring(start, _pos - start);
                }
                var b = new StringBuilder();
                _pos++;
                while (true)
                {
                    if (_pos >= _text.Length)
                    {
                        throw Error("unterminated string");
                    }
                    char c = _text[_pos++];
                    if (c == '"')
                    {
                        return b.ToString();
                    }
                    if (c == '\\' && _pos < _text.Length)
                    {
                        char e = _text[_pos++];
                        b.Append(e == 'n' ? '\n' : e == 'r' ? '\r' : e == 't' ? '\t' : e);
                    }
                    else
                    {
                        b.Append(c);
                    }
                }
            }

            internal string Word()
            {
                var token = Next(out bool quoted);
                if (quoted)
                {
                    throw Error($"expected a word, found \"{token}\"");
                }
                return token;
            }

            internal void Expect(string word)
            {
                var token = Next(out bool quoted);
                if (quoted || token != word)
                {
                    throw Error($"expected '{word}', found '{token}'");
                }
            }

            internal string String()
            {
                var token = Next(out bool quoted);
                if (!quoted && token == "null")
                {
                    return null;
                }
                if (!quoted)
                {
                    throw Error($"expected a quoted string, found '{token}'");
                }
                return token;
            }

            internal int Int()
            {
                var token = Word();
                if (!int.TryParse(token, NumberStyles.Integer, Inv, out int v))
                {
                    throw Error($"expected an integer, found '{token}'");
                }
                return v;
            }

            internal int Count()
            {
                int v = Int();
                if (v < 0)
                {
                    throw Error("negative count " + v);
                }
                return v;
            }

            internal double Double()
            {
                var token = Word();
                if (!double.TryParse(token, NumberStyles.Float, Inv, out double v))
                {
                    throw Error($"expected a number, found '{token}'");
                }
                return v;
            }

            internal float Float()
            {
                var token = Word();
                if (!float.TryParse(token, NumberStyles.Float, Inv, out float v))
                {
                    throw Error($"expected a number, found '{token}'");
                }
                return v;
            }

            internal bool Bool()
            {
                var token = Word();
                if (token == "true")
                {
                    return true;
                }
                if (token == "false")
                {
                    return false;
                }
                throw Error($"expected true or false, found '{token}'");
            }

            internal AnimationBehaviour Behaviour()
            {
                var token = Word();
                if (!Enum.TryParse(token, false, out AnimationBehaviour v) || !Enum.IsDefined(typeof(AnimationBehaviour), v))
                {
                    throw Error($"unknown animation behaviour '{token}'");
                }
                return v;
            }

            internal Vector3D Vector() => new Vector3D(Float(), Float(), Float());

            internal IEnumerable<Vector3D> Vectors(int count)
            {
                var list = new List<Vector3D>(count);
                for (int i = 0; i < count; i++)
                {
                    list.Add(Vector());
                }
                return list;
            }

            internal Matrix4x4 Matrix()
            {
                var v = new float[16];
                for (int i = 0; i < 16; i++)
                {
                    v[i] = Float();
                }
                return Matrix4x4.FromArray(v);
            }
        }
    }
}
