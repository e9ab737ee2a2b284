/*
 * Imports FBX files picked in a file dialog, using Assimp to read each file. Every Assimp node
 * becomes a GameObject under one parent that is named after the file and attached to this
 * component. Nodes are visited depth-first so that a node's parent object exists before the node
 * itself. Meshes are converted to Unity meshes in left-handed coordinates and given a new Standard
 * material.
 */
using System.IO;
using System.Collections.Generic;
using OBDALIO.Unity.SDK;
using System.Diagnostics;
using System.Linq;
using Assimp;
using OBDALIO.Unity.SDK.Exporters;
using UnityEngine;
using SFB;

public class ImportFBX : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
    
    // Update is called once per frame
    void Update()
    {
        
    }

    void SavePrefab(GameObject go)
    {
        
    }

    UnityEngine.Material ImportMaterial(Assimp.Material material)
    {
        return null;
    }
    
    void ImportMesh(GameObject go, Assimp.Mesh assimpMesh)
    {
        // Face indices are reversed along with the left-handed conversion, and quads are split
        // into two triangles: a quad reversed to [d,c,b,a] becomes (d,c,b) and (d,b,a).
        var vertices = assimpMesh.Vertices.ToUnityLH();
        var indices = assimpMesh.Faces.SelectMany(f =>
        {
            var indices = Enumerable.Reverse(f.Indices).ToArray();
            if (indices.Length == 4)
            {
                return new[] { indices[0], indices[1], indices[2], indices[0], indices[2], indices[3] };
            }

            return indices;
        }).ToArray();
        // Only the first UV channel is used, keeping the x and y of each coordinate.
        var uvs = assimpMesh.TextureCoordinateChannels[0].ToUnity().Select(v => new Vector2(v.x, v.y)).ToArray();
        var normals = assimpMesh.Normals.ToUnityLH();
        var tangents = assimpMesh.Tangents.ToUnityLH().Select(t => (Vector4)t).ToArray();

        var mr = go.EnsureComponent<MeshRenderer>();
        var mf = go.EnsureComponent<MeshFilter>();
        var mesh = new UnityEngine.Mesh();
        // 32-bit indices allow meshes with more than 65535 vertices.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.vertices = vertices;
        mesh.SetIndices(indices, MeshTopology.Triangles, 0);
        // Normals and tangents from the file are used when present; otherwise Unity computes them.
        if (normals.Length > 0)
        {
            mesh.SetNormals(normals);
        }
        else
        {
            mesh.RecalculateNormals();
        }

        if (tangents.Length > 0)
        {
            mesh.SetTangents(tangents);
        }
        else
        {
            mesh.RecalculateTangents();
        }

        mesh.uv = uvs;
        mesh.RecalculateBounds();
        mf.mesh = mesh;
        mr.material = new UnityEngine.Material(Shader.Find("Standard"));
    }

    void Import(string path)
    {
        UnityEngine.Debug.Log("Importing file: " + path);
        // Times the whole import for the completion log.
        var sw = Stopwatch.StartNew();

        var context = new AssimpContext();
        var scene = context.ImportFile(path);

        var parentGO = new GameObject(Path.GetFileNameWithoutExtension(path));
        parentGO.transform.SetParent(transform);

        // Maps each Assimp node to its GameObject so that child nodes can find their parent.
        Dictionary<Node, Transform> goLookUp = new Dictionary<Node, Transform>();
        
        foreach(var node in scene.RootNode.DFS())
        {
            var go = new GameObject(node.Name);
            goLookUp[node] = go.transform;
            Transform parentTransform;
            // Root nodes, and any node whose parent wasn't mapped, attach to the file's parent
            // object.
            if (node.Parent == null || !goLookUp.TryGetValue(node.Parent, out parentTransform))
            {
                parentTransform = parentGO.transform;
            }
            go.transform.SetParent(parentTransform);
            go.transform.SetLocalToWorld(node.Transform.ToUnityLH());
            // A single mesh goes directly on the node's object; otherwise each mesh gets its own
            // child, so a node "Body" with two meshes gets "Body_0" and "Body_1", and a node with
            // no meshes gets none.
            if (node.MeshCount == 1)
            {
                ImportMesh(go, scene.Meshes[node.MeshIndices[0]]);
            }
            else
            {
                int i = 0;
                foreach (var meshIndex in node.MeshIndices)
                {
                    var meshGo = new GameObject($"{go.name}_{i}");
                    i++;
                    meshGo.transform.SetParent(go.transform);
                    var assimpMesh = scene.Meshes[meshIndex];
                    var material = scene.Materials[assimpMesh.MaterialIndex];
                    ImportMaterial(material);
                    ImportMesh(meshGo, assimpMesh);
                }
            }
        }

        SavePrefab(parentGO);
        sw.Stop();
        
        UnityEngine.Debug.Log($"Completed importing file successfully in {sw.ElapsedMilliseconds:N2}ms path: {path}");
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(12, 12, 100, 100), "Import"))
        {
            // Multiselect is false, so at most one FBX file is chosen; the callback imports every
            // path it receives.
            StandaloneFileBrowser.OpenFilePanelAsync("Import FBX", "", new[]
            {
                new ExtensionFilter("FBX File", "fbx"),
            }, false, paths =>
            {
                foreach (var path in paths)
                {
                    Import(path);
                }
            });
        }
    }
}
