/*
 * Extension methods that turn FBX SDK values into Unity types: vectors, colours, rotations and
 * scales are copied component by component and narrowed to float, and meshes and materials are
 * rebuilt as Unity objects. ToUnity(FbxMesh) walks every polygon corner, gives each corner its own
 * vertex and normal, and fan-triangulates the polygon. GetMaterials makes one Standard-shader
 * material per FBX material. GetMappingIndex and GetPolyVertexIndex work out where a layer
 * element's value for a corner sits, using the same polygon and corner indices as the mesh loop.
 */
using System;
using System.Collections.Generic;
using Autodesk.Fbx;
using UnityEngine;
using UnityEngine.Rendering;

namespace OBDALIO.Unity.SDK.Autodesk
{
    public static class FbxUnityHelper
    {
        public static Vector4 ToUnity(this FbxVector4 v)
        {
            // The w component is kept here, but callers that store the result as a Vector3 drop it
            // through Unity's implicit conversion.
            return new Vector4((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
        }
        
        public static Color ToUnityColor(this FbxDouble3 c, double transparency)
        {
            // Alpha is the inverse of the FBX transparency, so a transparency of 0.25 gives alpha
            // 0.75; values outside 0 to 1 pass through unclamped.
            return new Color(
                (float)c[0],
                (float)c[1],
                (float)c[2],
                1.0f - (float)transparency);
        }

        public static Vector3 ToUnity(this FbxDouble3 v)
        {
            return new Vector3((float)v[0], (float)v[1], (float)v[2]);
        }

        // Optionally, if you need to convert FBX rotation (Euler angles) to Unity rotation:
        public static Quaternion ToUnityRotation(this FbxDouble3 v)
        {
            // The three components go straight into Quaternion.Euler, so Unity's own rotation
            // order is used and no axis or handedness change is made.
            return Quaternion.Euler((float)v[0], (float)v[1], (float)v[2]);
        }

        // Converting FBX scale to Unity scale:
        public static Vector3 ToUnityScale(this FbxDouble3 v)
        {
            return new Vector3((float)v[0], (float)v[1], (float)v[2]);
        }


    /// <summary>
    /// Converts an FBX mesh to a Unity mesh, preserving normals.
    /// </summary>
    public static Mesh ToUnity(this FbxMesh fbxMesh)
    {
        if (fbxMesh == null)
        {
            Debug.LogError("FbxMesh is null in ToUnity.");
            return null;
        }

        Mesh unityMesh = new Mesh();
        try
        {
            int controlPointsCount = fbxMesh.GetControlPointsCount();
            // Control points are converted once up front so that polygon corners sharing a point
            // can look it up by index instead of querying the SDK again.
            Vector3[] rawVertices = new Vector3[controlPointsCount];
            for (int i = 0; i < controlPointsCount; i++)
            {
                FbxVector4 pt = fbxMesh.GetControlPointAt(i);
                // Assigning a Vector4 to a Vector3 slot drops w.
                rawVertices[i] = pt.ToUnity();
            }

            List<Vector3> verticesList = new List<Vector3>(controlPointsCount);
            List<int> trianglesList = new List<int>(controlPointsCount * 3);
            List<Vector3> normalsList = new List<Vector3>(controlPointsCount);
            List<Vector2> uvsList = new List<Vector2>(controlPointsCount);
            int polyCount = fbxMesh.GetPolygonCount();

            for (int polyIdx = 0; polyIdx < polyCount; polyIdx++)
            {
                int polySize = fbxMesh.GetPolygonSize(polyIdx);
                // Holds positions in the output lists rather than control point indices, because
                // vertices are never shared between polygons.
                List<int> polygonVertexIndices = new List<int>(); // To keep track of indices in our output list

                for (int vertIdx = 0; vertIdx < polySize; vertIdx++)
                {
                    int ctrlIdx = fbxMesh.GetPolygonVertex(polyIdx, vertIdx);

                    // Get the coordinate for this vertex index.
                    Vector3 unityVertexPos = (ctrlIdx < rawVertices.Length) ? rawVertices[ctrlIdx] : Vector3.zero;

                    // Get Normal – use the polygon and position in polygon.
                    FbxVector4 normal = new FbxVector4();
                    // Normals are read per polygon corner, so a shared control point can carry a
                    // different normal in each polygon, which is why vertices are not merged.
                    fbxMesh.GetPolygonVertexNormal(polyIdx, vertIdx, ref normal);
                    normalsList.Add(normal.ToUnity());

                    // No UV data is read from the FBX file, so every vertex gets (0, 0).
                    Vector2 unityUV = Vector2.zero;

                    // Add vertex and UV to our lists.
                    verticesList.Add(unityVertexPos);
                    uvsList.Add(unityUV);

                    // Record the index of this vertex for the current polygon.
                    polygonVertexIndices.Add(verticesList.Count - 1);
                }

                // Triangulate the polygon using a fan triangulation.
                for (int i = 1; i < polygonVertexIndices.Count - 1; i++)
                {
                    // Fan triangulation: a quad with output indices 0 to 3 becomes triangles
                    // (0,1,2) and (0,2,3), and polygons with fewer than three corners add nothing.
                    trianglesList.Add(polygonVertexIndices[0]);
                    trianglesList.Add(polygonVertexIndices[i]);
                    trianglesList.Add(polygonVertexIndices[i + 1]);
                }
            }

            // An empty mesh is reported and yields null rather than an empty Unity mesh.
            if (verticesList.Count == 0)
            {
                Debug.LogError("FBX mesh contains no vertices.");
                return null;
            }

            // The 16-bit index format can address only 65535 vertices, and it must be widened
            // before SetTriangles or the larger indices are rejected.
            if (verticesList.Count > 65535)
            {
                unityMesh.indexFormat = IndexFormat.UInt32;
            }
            unityMesh.SetVertices(verticesList);
            unityMesh.SetTriangles(trianglesList, 0);
            if (normalsList.Count == verticesList.Count)
            {
                unityMesh.SetNormals(normalsList);
            }
            if (uvsList.Count == verticesList.Count)
            {
                unityMesh.SetUVs(0, uvsList);
            }

            // Bounds are recalculated after the vertices are set so culling uses the new extents.
            unityMesh.RecalculateBounds();
            if (normalsList.Count != verticesList.Count)
            {
                unityMesh.RecalculateNormals();
            }

            unityMesh.name = fbxMesh.GetName();
            return unityMesh;
        }
        catch (Exception ex)
        {
            // Any SDK or Unity error is logged and turned into a null result, so callers must
            // check for null.
            Debug.LogError("Error in ToUnity(FbxMesh): " + ex.Message);
            return null;
        }
    }


        /// <summary>
        /// Converts FBX node materials into Unity materials.
        /// Only the diffuse color (plus transparency) is used.
        /// </summary>
        public static Material[] GetMaterials(this FbxNode node)
        {
            if (node == null)
            {
                Debug.LogError("FbxNode is null in GetMaterials.");
                // A null node still returns one default material, so a renderer always gets at
                // least one slot.
                return new Material[] { new Material(Shader.Find("Standard")) };
            }
            List<Material> unityMaterials = new List<Material>();
            int materialCount = node.GetMaterialCount();
            for (int i = 0; i < materialCount; i++)
            {
                FbxSurfaceMaterial fbxMaterial = node.GetMaterial(i);
                if (fbxMaterial == null)
                {
                    Debug.LogError("FBX node material is null.");
                    // Null entries are skipped, so output positions can shift from the FBX
                    // material indices.
                    continue;
                }

                Material unityMaterial = new Material(Shader.Find("Standard"));
                unityMaterial.name = fbxMaterial.GetName();

                // Only the diffuse colour and transparency are copied; other surface types keep
                // the Standard shader's default colour.
                if (fbxMaterial is FbxSurfacePhong phongMaterial)
                {
                    FbxDouble3 diffuse = phongMaterial.Diffuse.Get();
                    unityMaterial.color = diffuse.ToUnityColor(phongMaterial.TransparencyFactor.Get());
                }
                else if (fbxMaterial is FbxSurfaceLambert lambertMaterial)
                {
                    FbxDouble3 diffuse = lambertMaterial.Diffuse.Get();
                    unityMaterial.color = diffuse.ToUnityColor(lambertMaterial.TransparencyFactor.Get());
                }

                unityMaterials.Add(unityMaterial);
            }
            if (unityMaterials.Count == 0)
            {
                // Guarantees a non-empty array when the node has no usable materials.
                unityMaterials.Add(new Material(Shader.Find("Standard")));
            }
            return unityMaterials.ToArray();
        }
        private static int GetMappingIndex(FbxLayerElement element, int polyIdx, int vertIdx, int ctrlIdx, FbxMesh mesh)
        {
            // By-control-point data is indexed by the control point, by-polygon-vertex data by the
            // running corner count; any other mode is logged and falls back to index 0.
            FbxLayerElement.EMappingMode mappingMode = element.GetMappingMode();
            switch (mappingMode)
            {
                case FbxLayerElement.EMappingMode.eByControlPoint:
                    return ctrlIdx;
                case FbxLayerElement.EMappingMode.eByPolygonVertex:
                    return GetPolyVertexIndex(polyIdx, vertIdx, mesh);
                default:
                    Debug.LogError("Unsupported mapping mode: " + element.GetMappingMode().ToString());
                    return 0;
            }
        }

        private static int GetPolyVertexIndex(int polyIdx, int vertIdx, FbxMesh mesh)
        {
            // Sum the sizes of all preceding polygons to compute the global index.
            int index = 0;
            // With polygon sizes 3 and 4, polyIdx 2 and vertIdx 1 give 3 + 4 + 1 = 8; the work
            // grows with polyIdx, since the sum is recomputed on each call.
            for (int i = 0; i < polyIdx; i++)
            {
                index += mesh.GetPolygonSize(i);
            }
            return index + vertIdx;
        }
    }
}
