using System.IO;
using UnityEngine;
using Autodesk.Fbx;

namespace OBDALIO.Unity.SDK.Autodesk
{
    public class AutodeskFBXImporter
    {
        public GameObject ImportFbx(string filePath)
        {
            GameObject importedRoot = null;

            if (string.IsNullOrEmpty(filePath))
            {
                Debug.LogError("FBX import failed: file path is null or empty.");
                return importedRoot;
            }

            using (FbxManager fbxManager = FbxManager.Create())
            {
                FbxIOSettings ioSettings = FbxIOSettings.Create(fbxManager, Globals.IOSROOT);
                fbxManager.SetIOSettings(ioSettings);

                using (FbxImporter importer = FbxImporter.Create(fbxManager, "Importer"))
                {
                    // -1 lets the SDK detect the file format.
                    if (!importer.Initialize(filePath, -1, fbxManager.GetIOSettings()))
                    {
                        Debug.LogError("FBX Importer initialization failed: " + importer.GetStatus().GetErrorString());
                        return importedRoot;
                    }

                    using (FbxScene fbxScene = FbxScene.Create(fbxManager, "Scene"))
                    {
                        if (!importer.Import(fbxScene))
                        {
                            Debug.LogError("FBX Import failed!");
                            return importedRoot;
                        }

                        // ✅ **Find the actual root node**
                        FbxNode fbxRootNode = fbxScene.GetRootNode();
                        if (fbxRootNode == null)
                        {
                            Debug.LogError("FBX import failed: no root node found.");
                            return importedRoot;
                        }

                        // ✅ **Create the root Unity object**
                        importedRoot = new GameObject(Path.GetFileNameWithoutExtension(filePath));

                        // ✅ **Now import the rest recursively**
                        ImportFbxNodeRecursive(fbxRootNode, importedRoot.transform);
                    }
                }
            }

            return importedRoot;
        }

        /// <summary>
        /// Recursively imports FBX nodes as Unity GameObjects, skipping Autodesk_Hidden_Root.
        /// </summary>
        private void ImportFbxNodeRecursive(FbxNode fbxNode, Transform parent)
        {
            if (fbxNode == null) return;

            // ✅ Skip creating a Unity object for Autodesk_Hidden_Root
            if (fbxNode.GetParent() == null)
            {
                // Parent is null, meaning this is Autodesk_Hidden_Root
                // Instead of creating a new GameObject, its children are placed under the given parent


                for (int i = 0; i < fbxNode.GetChildCount(); i++)
                {
                    ImportFbxNodeRecursive(fbxNode.GetChild(i), parent);
                }

                return; // ✅ Stop processing this node, but still go through children
            }

            // ✅ Create Unity GameObject for real FBX nodes
            GameObject unityObject = new GameObject(fbxNode.GetName());
            // Local transform values are set after parenting, so they are read relative to the
            // parent.
            unityObject.transform.parent = parent;

            // ✅ Apply Transformations
            unityObject.transform.localPosition = fbxNode.LclTranslation.Get().ToUnity();
            // Only local rotation is read; pre-rotation and pivots are not applied here.
            unityObject.transform.localRotation = fbxNode.LclRotation.Get().ToUnityRotation();
            unityObject.transform.localScale = fbxNode.LclScaling.Get().ToUnityScale();

            // ✅ Handle Mesh Import
            FbxMesh fbxMesh = fbxNode.GetMesh();
            if (fbxMesh != null)
            {
                Mesh unityMesh = fbxMesh.ToUnity();
                // A mesh that cannot be converted leaves the object without renderer components,
                // while its children are still imported.
                if (unityMesh != null)
                {
                    MeshFilter meshFilter = unityObject.AddComponent<MeshFilter>();
                    meshFilter.sharedMesh = unityMesh;

                    MeshRenderer meshRenderer = unityObject.AddComponent<MeshRenderer>();
                    meshRenderer.sharedMaterials = fbxNode.GetMaterials();
                }
            }

            // ✅ Continue importing child nodes
            for (int i = 0; i < fbxNode.GetChildCount(); i++)
            {
                ImportFbxNodeRecursive(fbxNode.GetChild(i), unityObject.transform);
            }
        }
    }
}
