/*
 * Converts an Assimp scene held by an AssimpExporter into an FBX file through the Autodesk FBX
 * SDK. Export runs a fixed pipeline: global settings, a node tree mirroring the Assimp hierarchy,
 * skeleton attributes on bone nodes, meshes with skins, then animation curves, and finally the SDK
 * writer. These steps share three lookup maps that are filled while nodes are built, so node
 * creation must come before skeletons, skins and animation. Lengths are written in centimetres,
 * and bone rest rotations are moved into pre-rotation so that animated rotations are stored
 * relative to them. Progress goes through OnProgress: 0 to 0.5 while building, 0.5 to 1 while
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIO.Filters;
using OBDALIO.Unity.SDK.Exporters;
using Autodesk.Fbx;
using UnityEngine;
using Assimp;

namespace OBDALIO.Unity.SDK.Autodesk
{
    public class AutodeskFBXExporter
    {
        public event ProgressEventHandler OnProgress;
        void InvokeProgress(string status, float progress)
        {
            OnProgress?.Invoke(status, progress);
        }
        /// <summary>
        /// Read whenever keys are turned into frames, while TimeMode is fixed in the constructor;
        /// setting this later changes frame numbers without changing the scene's time mode.
        /// </summary>
        public float FrameRate { get; set; }
        public FbxTime.EMode TimeMode { get; private set; }
        public AutodeskFBXExporter(float frameRate)
        {
            FrameRate = frameRate;
            FbxTime.EMode timeMode = FbxTime.EMode.eFrames120;
            // The mode name is built from the default's name: a rate of 30 turns eFrames120 into
            // eFrames30, which is then parsed case-insensitively. Fractional rates are truncated
            // first, and a name with no matching member falls back to 120 frames.
            if (!Enum.TryParse(timeMode.ToString().Replace("120", ((int)FrameRate).ToString()), true, out timeMode))
            {
                timeMode = FbxTime.EMode.eFrames120;
                this.LogError($"Cannot find a valid time mode for FBX for a frame rate: {FrameRate}. Using default: {timeMode}");
            }
            TimeMode = timeMode;
        }

        /// <summary>
        /// Filled by DefineSkin: for each skeleton root, the set of meshes that have a cluster
        /// bound to one of its bones.
        /// </summary>
        readonly Dictionary<FbxSkeleton, HashSet<FbxMesh>> _meshBySkeletonRoot = new Dictionary<FbxSkeleton, HashSet<FbxMesh>>();
        /// <summary>
        /// Lets skins and animation channels find nodes by their Assimp name; Add throws on a
        /// repeated name, so node names in the scene must be unique.
        /// </summary>
        readonly Dictionary<string, FbxNode> _fbxNodeByName = new Dictionary<string, FbxNode>();
        /// <summary>
        /// Pairs each Assimp node with the FBX node built for it; DefineSkeletons and DefineMeshes
        /// walk this instead of the tree. Extra mesh child nodes enter neither this nor the name
        /// map.
        /// </summary>
        readonly BiDictionary<Assimp.Node, FbxNode> _assimpNodeToFbxMap = new BiDictionary<Assimp.Node, FbxNode>();
        void DefineGlobalSettings(FbxScene fbxScene)
        {
            FbxGlobalSettings globalSettings = fbxScene.GetGlobalSettings();
            globalSettings.SetTimeMode(TimeMode);
            // Centimetres match the MetersToCm conversion applied to node translations, vertices
            // and position keys.
            globalSettings.SetSystemUnit(FbxSystemUnit.cm);
        }
        /// <summary>
        /// Builds one FBX node per Assimp node, depth-first, and registers it in both maps before
        /// recursing, so every node is known by the time later steps run. The local matrix is
        /// decomposed and only translation, Euler rotation and scale are kept; shear and sign are
        /// dropped.
        /// </summary>
        void DefineNodeRecursive(Assimp.Scene scene, Assimp.Node node, FbxNode parentFbxNode)
        {
            if (node == null) return;
            FbxNode fbxNode = FbxNode.Create(parentFbxNode.GetFbxManager(), node.Name);
            parentFbxNode.AddChild(fbxNode);
            _assimpNodeToFbxMap.Add(node, fbxNode);
            _fbxNodeByName.Add(fbxNode.GetName(), fbxNode);
            FbxVector4 translation = default, rotation = default, shear = default, scale = default;
            double sign = default;
            node.Transform.ToFbxMatrix().GetElements(ref translation, ref rotation, ref shear, ref scale, ref sign);
            fbxNode.LclTranslation.Set(FbxHelper.ToFbxDouble3(translation.MetersToCm()));
            fbxNode.LclRotation.Set(FbxHelper.ToFbxDouble3(rotation));
            fbxNode.LclScaling.Set(FbxHelper.ToFbxDouble3(scale));
            foreach (Assimp.Node child in node.Children)
            {
                DefineNodeRecursive(scene, child, fbxNode);
            }
        }
        void DefineNodes(Assimp.Scene scene, FbxScene fbxScene)
        {
            // The Assimp root itself gets no FBX node; its children hang directly under the FBX
            // scene root, and its name is used for the scene instead.
            foreach (Assimp.Node node in scene.RootNode.Children)
            {
                DefineNodeRecursive(scene, node, fbxScene.GetRootNode());
            }
        }
        /// <summary>
        /// Attaches a limb-node skeleton and moves the node's current local rotation into the
        /// pre-rotation, leaving LclRotation at zero. The rest orientation then lives in the
        /// pre-rotation, which ToEulerAngles removes from rotation keys so animated values stay
        /// relative to it.
        /// </summary>
        FbxSkeleton DefineNodeAsSkeleton(FbxNode fbxNode)
        {
            var skeletonAttribute = FbxSkeleton.Create(fbxNode.GetFbxManager(), fbxNode.GetName());
            skeletonAttribute.SetSkeletonType(FbxSkeleton.EType.eLimbNode);
            fbxNode.SetNodeAttribute(skeletonAttribute);
            fbxNode.SetPreRotation(FbxNode.EPivotSet.eSourcePivot, fbxNode.LclRotation.Get().ToFbxVector4());
            fbxNode.LclRotation.Set(new FbxDouble3(0, 0, 0));
            // The SDK applies pre-rotation only when rotation is active; without this the rest
            // orientation would be lost.
            fbxNode.SetRotationActive(true);
            return skeletonAttribute;
        }
        /// <summary>
        /// Must run after DefineNodes fills the map and before DefineMeshes, since DefineSkin
        /// accepts only bone nodes that already carry a skeleton attribute. It must also run before
        /// animation, which reads the pre-rotation.
        /// </summary>
        void DefineSkeletons()
        {
            foreach (KeyValuePair<Assimp.Node, FbxNode> pair in _assimpNodeToFbxMap)
            {
                if (pair.Key.IsBone()) DefineNodeAsSkeleton(pair.Value);
            }
        }
        void DefineTriangles(FbxMesh mesh, FbxVector4[] vertices, FbxVector4[] normals, int[] indices, FbxVector2[][] textureCoordinateChannels)
        {
            mesh.InitControlPoints(vertices.Length);
            for (int i = 0; i < vertices.Length; i++)
            {
                mesh.SetControlPointAt(vertices[i], i);
            }
            // Indices are read three at a time as triangles, so their count must be a multiple of
            // 3 or the last step reads past the array.
            for (int i = 0; i < indices.Length; i += 3)
            {
                mesh.BeginPolygon();
                mesh.AddPolygon(indices[i]);
                mesh.AddPolygon(indices[i + 1]);
                mesh.AddPolygon(indices[i + 2]);
                mesh.EndPolygon();
            }
            FbxLayerElementNormal normalElement = mesh.CreateElementNormal();
            // By-control-point direct mapping pairs normal i with vertex i, so the normal count is
            // expected to equal the vertex count; the UV layers below follow the same rule.
            normalElement.SetMappingMode(FbxLayerElement.EMappingMode.eByControlPoint);
            normalElement.SetReferenceMode(FbxLayerElement.EReferenceMode.eDirect);
            for (int i = 0; i < normals.Length; i++)
            {
                normalElement.GetDirectArray().Add(normals[i]);
            }
            for (int i = 0; i < textureCoordinateChannels.Length; i++)
            {
                // Layers are named DiffuseUV0, DiffuseUV1 and so on, by channel index.
                var uvElement = mesh.CreateElementUV("DiffuseUV" + i);
                uvElement.SetMappingMode(FbxLayerElement.EMappingMode.eByControlPoint);
                uvElement.SetReferenceMode(FbxLayerElement.EReferenceMode.eDirect);
                foreach (FbxVector2 fbxVector2 in textureCoordinateChannels[i])
                {
                    uvElement.GetDirectArray().Add(fbxVector2);
                }
            }
        }
        /// <summary>
        /// Builds one skin with a cluster per Assimp bone that maps to a skeleton node; a bone not
        /// found by name, or found without a skeleton attribute, is logged and skipped. The mesh
        /// must already be set on its node, since the skin is built from fbxMesh.GetNode().
        /// </summary>
        void DefineSkin(FbxMesh fbxMesh, Assimp.Mesh mesh)
        {
            FbxNode meshNode = fbxMesh.GetNode();
            var fbxSkin = FbxSkin.Create(meshNode.GetFbxManager(), "Skin" + fbxMesh.GetName());
            foreach (Assimp.Bone bone in mesh.Bones)
            {
                if (!_fbxNodeByName.TryGetValue(bone.Name, out FbxNode boneNode) || boneNode.GetSkeleton() == null)
                {
                    this.LogError($"Could not find an FbxSkeleton with the name: {bone.Name}");
                    continue;
                }
                FbxSkeleton skeletonRoot = boneNode.GetSkeleton().GetSkeletonRoot();
                if (!_meshBySkeletonRoot.TryGetValue(skeletonRoot, out HashSet<FbxMesh> skeletonMeshes))
                {
                    _meshBySkeletonRoot.Add(skeletonRoot, skeletonMeshes = new HashSet<FbxMesh>());
                }
                if (!skeletonMeshes.Contains(fbxMesh))
                {
                    skeletonMeshes.Add(fbxMesh);
                }
                FbxCluster boneCluster = FbxCluster.Create(meshNode.GetFbxManager(), "Cluster" + fbxMesh.GetName());
                boneCluster.SetLink(boneNode);
                boneCluster.SetLinkMode(FbxCluster.ELinkMode.eNormalize);
                // Global transforms are evaluated now, before any animation exists, so the current
                // rest placements of the bone and the mesh become the bind reference.
                boneCluster.SetTransformLinkMatrix(boneNode.EvaluateGlobalTransform());
                boneCluster.SetTransformMatrix(meshNode.EvaluateGlobalTransform());
                for (int i = 0; i < bone.VertexWeightCount; i++)
                {
                    // Zero or negative weights add nothing to the cluster; for example, a bone
                    // listing weights 0.6 and 0 gets one control point index.
                    if (bone.VertexWeights[i].Weight <= 0) continue;
                    boneCluster.AddControlPointIndex(bone.VertexWeights[i].VertexID, bone.VertexWeights[i].Weight);
                }
                fbxSkin.AddCluster(boneCluster);
            }
            fbxMesh.AddDeformer(fbxSkin);
        }
        FbxMesh DefineNodeAsMesh(FbxNode fbxNode, Assimp.Mesh mesh)
        {
            var fbxMesh = FbxMesh.Create(fbxNode.GetFbxManager(), fbxNode.GetName());
            fbxNode.SetNodeAttribute(fbxMesh);
            FbxVector4[] vertices = mesh.Vertices.Select(v => v.ToFbxVector4().MetersToCm()).ToArray();
            FbxVector4[] normals = mesh.Normals.Select(n => new FbxVector4(n.X, n.Y, n.Z)).ToArray();
            int[] indices = mesh.GetIndices();
            // At most the first texture channel is converted: Min(1, n) gives 1 for three channels
            // and 0 when there are none, in which case no UV layer is made.
            FbxVector2[][] textureCoordinateChannels = new FbxVector2[Mathf.Min(1, mesh.TextureCoordinateChannels.Length)][];
            for (int i = 0; i < textureCoordinateChannels.Length; i++)
            {
                textureCoordinateChannels[i] = new FbxVector2[mesh.TextureCoordinateChannels[i].Count];
                for (int j = 0; j < textureCoordinateChannels[i].Length; j++)
                {
                    textureCoordinateChannels[i][j] = mesh.TextureCoordinateChannels[i][j].ToFbxVector2();
                }
            }
            DefineTriangles(fbxMesh, vertices, normals, indices, textureCoordinateChannels);
            // The skin is added only after the geometry, so it attaches to a mesh that already has
            // its control points.
            if (mesh.HasBones) DefineSkin(fbxMesh, mesh);
            return fbxMesh;
        }
        void DefineMeshes(Assimp.Scene fbxScene, float startProgress, float endProgress)
        {
            // Meshes are attached to nodes that already exist, so this step relies on DefineNodes
            // and, for skins, on DefineSkeletons having run.
            var meshNodes = _assimpNodeToFbxMap.Where(p => p.Key.HasMeshes).ToArray();
            for (int i = 0; i < meshNodes.Length; i++)
            {
                var pair = meshNodes[i];
                // Progress is reported after each node; for example, with four mesh nodes in 0.15
                // to 0.25, the first reports 0.175 and the last 0.25.
                float progress = Mathf.Lerp(startProgress, endProgress, (i + 1f) / meshNodes.Length);
                InvokeProgress("Define Mesh: " + pair.Key.Name, progress);
                int meshCount = 0;
                foreach (int meshIndex in pair.Key.MeshIndices)
                {
                    // The first mesh is attached to the node itself; each further mesh gets its own
                    // child node with an identity transform, so no mesh replaces another.
                    FbxNode meshNode = meshCount++ == 0 ? pair.Value : FbxNode.Create(pair.Value.GetFbxManager(), pair.Value.GetName() + "_" + meshCount);
                    // The counter has already advanced, so the second mesh of node Body lands in
                    // Body_2 and the third in Body_3.
                    if (meshNode != pair.Value) pair.Value.AddChild(meshNode);
                    DefineNodeAsMesh(meshNode, fbxScene.Meshes[meshIndex]);
                }
            }
        }
        void DefineBindPoses(FbxScene fbxScene)
        {
        }
        /// <summary>
        /// Turns quaternion keys into Euler keys for LclRotation. Because a bone's rest rotation
        /// sits in pre-rotation, each key's rotation matrix is left-multiplied by the inverse of a
        /// pure pre-rotation matrix and then decomposed, leaving only the part LclRotation should
        /// carry. For non-bone nodes the pre-rotation is zero, the inverse is identity and keys
        /// pass through unchanged. Key times are kept as ticks.
        /// </summary>
        List<VectorKey> ToEulerAngles(FbxNode fbxNode, List<QuaternionKey> rotations)
        {
            var rotationsInEulerAngles = new List<VectorKey>(rotations.Count);
            FbxVector4 preRotation = fbxNode.GetPreRotation(FbxNode.EPivotSet.eSourcePivot);
            FbxMatrix matrixTransform = new FbxMatrix(
                new FbxVector4(0, 0, 0, 1),
                preRotation,
                new FbxVector4(1, 1, 1, 1)
            );
            matrixTransform = matrixTransform.Inverse();
            FbxVector4 translation = default, rot = default, shear = default, scale = default;
            double sign = default;
            for (int i = 0; i < rotations.Count; i++)
            {
                double time = rotations[i].Time;
                var rotation = rotations[i].Value;
                Assimp.Matrix4x4 matrix = new Assimp.Matrix4x4(rotation.GetMatrix());
                (matrixTransform * matrix.ToFbxMatrix()).GetElements(ref translation,
                    ref rot, ref shear, ref scale, ref sign);
                rotationsInEulerAngles.Add(new VectorKey(time, new Vector3D((float)rot.X, (float)rot.Y, (float)rot.Z)));
            }
            return rotationsInEulerAngles;
        }
        /// <summary>
        /// Passes each axis together with the previous key's already filtered value, so each result
        /// depends on the whole chain before it; the first key is compared against zero.
        /// </summary>
        List<VectorKey> EulerFilter(List<VectorKey> eulerAngles)
        { 
            var eulerFilter = new List<VectorKey>(eulerAngles.Count);
            var prev = new Vector3D(0, 0, 0);
            for (int i = 0; i < eulerAngles.Count; i++)
            {
                double time = eulerAngles[i].Time;
                Vector3D euler = eulerAngles[i].Value;
                euler.X = euler.X.EulerFilter(prev.X);
                euler.Y = euler.Y.EulerFilter(prev.Y);
                euler.Z = euler.Z.EulerFilter(prev.Z);
                eulerFilter.Add(new VectorKey(time, euler));
                prev = euler;
            }
            return eulerFilter;
        }
        /// <summary>
        /// Writes X, Y and Z of each key into three curves under the property's curve node for this
        /// layer, creating the node and the curves if needed. KeyModifyBegin and KeyModifyEnd
        /// bracket all key edits on each curve.
        /// </summary>
        void DefineAnimation(FbxAnimLayer animLayer, FbxPropertyDouble3 property, List<VectorKey> keyframes, double ticksPerSecond)
        {
            property.GetCurveNode(animLayer, true);
            string[] valueNames = new[]
            {
                Globals.FBXSDK_CURVENODE_COMPONENT_X,
                Globals.FBXSDK_CURVENODE_COMPONENT_Y,
                Globals.FBXSDK_CURVENODE_COMPONENT_Z
            };
            FbxAnimCurve[] fbxCurves = new FbxAnimCurve[valueNames.Length];
            for (int i = 0; i < valueNames.Length; i++)
            {
                fbxCurves[i] = property.GetCurve(animLayer, valueNames[i], true);
                fbxCurves[i].KeyModifyBegin();
            }
            foreach (VectorKey keyframe in keyframes)
            {
                // Ticks are turned into whole frames, e.g. tick 60 at 120 ticks per second (0.5 s) at
                // 30 fps gives frame 15; keys landing on the same frame share one key index and the
                // later value wins.
                FbxTime fbxTime = FbxTime.FromFrame((long)Math.Round(FrameRate * keyframe.Time / ticksPerSecond), TimeMode);
                for (int valueIndex = 0; valueIndex < 3; valueIndex++)
                {
                    float value = keyframe.Value[valueIndex];
                    int keyIndex = fbxCurves[valueIndex].KeyAdd(fbxTime);
                    fbxCurves[valueIndex].KeySet(keyIndex, fbxTime, value);
                }
            }
            foreach (FbxAnimCurve curve in fbxCurves)
            {
                curve.KeyModifyEnd();
            }
        }
        void DefineAnimation(FbxScene fbxScene, Assimp.Scene scene, float startProgress, float endProgress)
        {
            // All animations share this one stack and layer, so two animations that drive the same
            // node write into the same curves.
            FbxAnimStack animStack = FbxAnimStack.Create(fbxScene, "AnimStack");
            FbxAnimLayer animLayer = FbxAnimLayer.Create(fbxScene, "AnimLayer0");
            animStack.AddMember(animLayer);
            // The same smoothing is applied to translations and Euler rotations; scaling keys are
            // written unfiltered.
            Func<List<VectorKey>, List<VectorKey>> filterFunc = (input) => GaussianFilter.Apply(input, 15, 8f);
            for (int i = 0; i < scene.Animations.Count; i++)
            {
                // Each animation gets an equal slice of the range, which is split again per
                // channel; for example, two animations in 0.25 to 0.50 get 0.25 to 0.375 and 0.375
                // to 0.50.
                float sceneStartProgress = Mathf.Lerp(startProgress, endProgress, (i + 0f) / scene.Animations.Count);
                float sceneEndProgress = Mathf.Lerp(startProgress, endProgress, (i + 1f) / scene.Animations.Count);
                Assimp.Animation animation = scene.Animations[i];
                for (int j = 0; j < animation.NodeAnimationChannels.Count; j++)
                {
                    NodeAnimationChannel channel = animation.NodeAnimationChannels[j];
                    float channelProgress = Mathf.Lerp(sceneStartProgress, sceneEndProgress, (j + 1f) / animation.NodeAnimationChannels.Count);
                    InvokeProgress("Export Channel: " + channel.NodeName, channelProgress);
                    // The indexer throws if a channel names a node that was not built from the
                    // Assimp tree.
                    FbxNode fbxNode = _fbxNodeByName[channel.NodeName];
                    if (channel.HasPositionKeys)
                    {
                        // Smoothing runs on the raw positions, before they are converted to
                        // centimetres.
                        List<VectorKey> translations = filterFunc(channel.PositionKeys).MetersToCm();
                        DefineAnimation(animLayer, fbxNode.LclTranslation, translations, animation.TicksPerSecond);
                    }
                    if (channel.HasRotationKeys)
                    {
                        // Order matters: pre-rotation is removed first, the Euler filter then runs
                        // on the resulting angles, and smoothing comes last, on the filtered
                        // curves.
                        List<VectorKey> eulerAngles = ToEulerAngles(fbxNode, channel.RotationKeys);
                        List<VectorKey> eulerFilter = EulerFilter(eulerAngles);
                        List<VectorKey> rotations = filterFunc(eulerFilter);
                        DefineAnimation(animLayer, fbxNode.LclRotation, rotations, animation.TicksPerSecond);
                    }
                    if (channel.HasScalingKeys)
                    {
                        DefineAnimation(animLayer, fbxNode.LclScaling, channel.ScalingKeys, animation.TicksPerSecond);
                    }
                }
            }
        }
        public void Export(AssimpExporter assimpExporter, string path, bool isBinary = false)
        {
            Assimp.Scene assimpScene = assimpExporter.Scene;
            // Disposing the manager at the end releases the scene and every object created from
            // it, so the export must finish inside this block.
            using (var fbxManager = FbxManager.Create())
            {
                var ioSettings = FbxIOSettings.Create(fbxManager, Globals.IOSROOT);
                fbxManager.SetIOSettings(ioSettings);
                using (var fbxExporter = FbxExporter.Create(fbxManager, "AR51Export"))
                {
                    // A format of -1 lets the SDK choose the writer; on failure the export stops
                    // before any scene is built.
                    if (!fbxExporter.Initialize(path, -1, fbxManager.GetIOSettings()))
                    {
                        fbxExporter.LogError("Failed to initialize FbxExporter");
                        return;
                    }
                    InvokeProgress("Creating FBX Scene...", 0.01f);
                    FbxScene fbxScene = FbxScene.Create(fbxManager, assimpScene.RootNode.Name);
                    InvokeProgress("Define Global Settings...", 0.05f);
                    DefineGlobalSettings(fbxScene);
                    InvokeProgress("Define Nodes...", 0.10f);
                    DefineNodes(assimpScene, fbxScene);
                    InvokeProgress("Define Skeletons...", 0.15f);
                    DefineSkeletons();
                    InvokeProgress("Define Meshes...", 0.15f);
                    DefineMeshes(assimpScene, 0.15f, 0.25f);
                    InvokeProgress("Define Animation...", 0.25f);
                    DefineAnimation(fbxScene, assimpScene,0.25f, 0.50f);
                    fbxExporter.SetProgressCallback((p, s) =>
                    {
                        if (string.IsNullOrEmpty(s)) s = "Saving...";
                        // The SDK reports a percentage, which is mapped onto the upper half of the
                        // range; for example, 50 becomes 0.75. Returning true keeps the export
                        // running.
                        float progress = Mathf.Lerp(0.50f, 1.00f, p / 100f);
                        InvokeProgress("FBX Export: " + s, progress);
                        return true;
                    });
                    fbxExporter.Export(fbxScene);
                }
            }
        }
    }
}
