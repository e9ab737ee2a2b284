/*
 * Converts a recorded Unity transform animation into an Assimp Scene. The scene gets a node per
 * exported GameObject, meshes with optional bone weights, and one animation with a channel per
 * node. ProcessAsync fixes the order: it resamples and reduces the recording at FrameRate, writes
 * root metadata, and builds nodes. It then poses skinned skeletons in bind pose and bakes their
 * meshes, exports meshes, and finally builds channels and keys. State passes between steps through
 * dictionaries keyed by Transform, so each step relies on the earlier ones having filled them.
 * Static helpers list Assimp's export formats as file-dialog filters.
 */
using System.Collections.Generic;
using System.Linq;
using OBDALIO.Unity.SDK.Recorder;
using Assimp;
using UnityEngine;
using ProgressEventHandler = System.Action<string, float>;
using System.Threading.Tasks;
using Assimp.Configs;
using System;

namespace OBDALIO.Unity.SDK.Exporters
{
	public class AssimpExporter
	{
		/// <summary>
		/// Key under which DefineNodes and DefineAnimation store a curve's Assimp node in that
		/// curve's MetaData.
		/// </summary>
		public static readonly string NodeMetaDataKey = "AssimpNode";
		/// <summary>
		/// Each of these characters becomes '_' in GetValidName.
		/// </summary>
		static readonly char[] INVALID_CHARS = new char[] { '(', ')', '.', ' ', ':' ,'-' };
		 
		/// <summary>
		/// Serves as both the resampling rate and TicksPerSecond, so a key at 2.0 s becomes tick 60
		/// at 30 fps; it stays -1 until the constructor assigns it.
		/// </summary>
		public int FrameRate { get; private set; } = -1;    
        
		/// <summary>
		/// Filled by ExportRecursive; its keys decide which transforms get meshes, skeleton
		/// handling and animation channels.
		/// </summary>
		Dictionary<Transform, Node> _nodeByTransform = new Dictionary<Transform, Node>();
		Dictionary<Transform, Bone> _boneByTransform = new Dictionary<Transform, Bone>();
		/// <summary>
		/// Holds meshes baked in bind pose by DefineSkeletonCache; TryExportMesh takes vertices
		/// from here before falling back to the source mesh.
		/// </summary>
		Dictionary<Transform, UnityEngine.Mesh> _meshByTransform = new Dictionary<Transform, UnityEngine.Mesh>();

		/// <summary>
		/// One channel per node, rebuilt by DefineAnimationChannels and filled by DefineAnimation.
		/// </summary>
		Dictionary<Transform, NodeAnimationChannel> _animChannelByTransform = new Dictionary<Transform, NodeAnimationChannel>();
		Dictionary<NodeAnimationChannel, List<QuaternionKey>> _rotKeyframes = new Dictionary<NodeAnimationChannel, List<QuaternionKey>>();

		public Recorder.Animation Animation { get; private set; }
		public Scene Scene { get; private set; }

		/// <summary>
		/// Creates the scene with a root node and one default material, which every exported mesh
		/// references through MaterialIndex 0. Errors are only logged, so Scene can stay null
		/// afterwards.
		/// </summary>
		public AssimpExporter(
			Recorder.Animation animation,
			int frameRate)
		{
			try
			{
				Animation = animation;
				Animation.MetaData[nameof(AssimpExporter)] = this;
				FrameRate = frameRate;

				Scene = new Scene();
				Scene.RootNode = new Node("AssimpSceneRootNode");
				Scene.Materials.Add(new Assimp.Material());
			}
			catch (System.Exception e)
			{
				this.LogError($"Failed generating scene: {animation?.Name}. Error: {e.Message}");
			}
		}

		/// <summary>
		/// Replaces characters one by one; for example "Arm (1).L" becomes "Arm__1__L".
		/// </summary>
		public static string GetValidName(string name)
		{
			foreach (var c in INVALID_CHARS)
			{
				name = name.Replace(c, '_');
			}
			return name;
		}

		/// <summary>
		/// Builds one Assimp bone per entry in renderer.bones, names it after that transform's
		/// node, and adds four weights per vertex. The offset is the renderer's localToWorld times
		/// the inverse bind pose. Returns false only when there is no renderer.
		/// </summary>
		bool TryExportBones(UnityEngine.Mesh unityMesh, SkinnedMeshRenderer skinnedMeshRenderer, Assimp.Mesh mesh)
		{
			if (skinnedMeshRenderer == default)
			{
				return false;
			}

			new SpeedTest();

			int vertexCount = unityMesh.vertexCount;
			Transform[] unityBones = skinnedMeshRenderer.bones;

			// Throws KeyNotFoundException if a bone transform has no node, for example when
			// DontExportTag excluded it.
			var boneNameById = unityBones.Select(b => _nodeByTransform[b].Name).ToArray();

			int boneCount = unityBones.Length;
			// If the same transform appears twice in bones, the later index wins.
			var boneIndexByBone = new Dictionary<Transform, int>();
			for (int i = 0; i < unityBones.Length; i++)
			{
				boneIndexByBone[unityBones[i]] = i;
			}

			// bindposes is parallel to bones, so each bone reads the pose at its own index.
			var bindPoseByFeBone = unityBones
				.Select(b => unityMesh.bindposes[boneIndexByBone[b]])
				.ToArray();

			var localToWorldMatrix = skinnedMeshRenderer.transform.localToWorldMatrix;
			var boneOffsetByBone = bindPoseByFeBone
				.Select(bp => localToWorldMatrix * bp.inverse)
				.ToArray();

			var bones = new Bone[boneCount];

			var unityBoneWeights = unityMesh.boneWeights;
			// Maps a Unity bone index to a slot in the bones array; with distinct bone transforms
			// this is the identity.
			var vertexByBoneId = new Dictionary<int, int>();

			for (int i = 0; i < boneCount; i++)
			{
				bones[i] = new Bone() { };
				bones[i].Name = GetValidName(boneNameById[i]);
				bones[i].OffsetMatrix = boneOffsetByBone[i].ToAssimpRH();

				var boneIndex = boneIndexByBone[unityBones[i]];
				vertexByBoneId[boneIndex] = i;

				_boneByTransform[unityBones[i]] = bones[i];
			}

			// All four weight slots are added as they are, including zero weights, so a bone can
			// receive entries with weight 0.
			for (int i = 0; i < vertexCount; i++)
			{
				bones[vertexByBoneId[unityBoneWeights[i].boneIndex0]].VertexWeights.Add(new VertexWeight(i, unityBoneWeights[i].weight0));
				bones[vertexByBoneId[unityBoneWeights[i].boneIndex1]].VertexWeights.Add(new VertexWeight(i, unityBoneWeights[i].weight1));
				bones[vertexByBoneId[unityBoneWeights[i].boneIndex2]].VertexWeights.Add(new VertexWeight(i, unityBoneWeights[i].weight2));
				bones[vertexByBoneId[unityBoneWeights[i].boneIndex3]].VertexWeights.Add(new VertexWeight(i, unityBoneWeights[i].weight3));
			}

			mesh.Bones.AddRange(bones);
			return true;
		}

		/// <summary>
		/// Copies each Unity UV set whose index has an Assimp channel slot. Empty sets are skipped,
		/// and a component count of 2 makes Assimp ignore the third value.
		/// </summary>
		void ExportUVs(UnityEngine.Mesh unityMesh, Assimp.Mesh mesh)
		{
			for (int i = 0; i < mesh.TextureCoordinateChannels.Length; i++)
			{
				var uvs = new List<Vector3>();
				unityMesh.GetUVs(i, uvs);

				if (uvs.Count > 0)
				{
					mesh.TextureCoordinateChannels[i] = uvs.ToAssimp().ToList();
					mesh.UVComponentCount[i] = 2;
				}
			}
		}

		/// <summary>
		/// Treats the object as a mesh holder when it has a MeshFilter or a SkinnedMeshRenderer.
		/// </summary>
		bool IsMesh(Component component)
		{
			return component.GetComponent<MeshFilter>()
				|| component.GetComponent<SkinnedMeshRenderer>();
		}

		/// <summary>
		/// A MeshFilter wins over a skinned renderer. Returns false without adding anything when no
		/// mesh is found or the mesh isn't CPU-readable; otherwise the new mesh is appended to the
		/// scene and its index is added to the node.
		/// </summary>
		bool TryExportMesh(Transform transform)
		{
			var node = _nodeByTransform[transform];
			var gameObject = transform.gameObject;
			UnityEngine.Mesh unityMesh = null;

			var meshFilter = gameObject.GetComponent<MeshFilter>();
			var skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();

			if (meshFilter)
			{
				unityMesh = meshFilter.sharedMesh;
			}
			else if (skinnedMeshRenderer)
			{
				// without a MeshFilter, the skinned mesh is baked into a new mesh when tagged for it
				if (skinnedMeshRenderer.GetComponent<BakeMeshOnExportTag>())
				{
					unityMesh = new UnityEngine.Mesh();
					skinnedMeshRenderer.BakeMesh(unityMesh);
				}
				else
				{
					unityMesh = skinnedMeshRenderer.sharedMesh;
				}
			}

			if (!unityMesh)
			{
				return false;
			}

			if (!unityMesh.isReadable)
			{
				this.LogError("Cannot export mesh, mesh is readonly: " + unityMesh.name);
				return false;
			}

			var validName = GetValidName(unityMesh.name);
			Vector3D[] vertices = null;
			Vector3D[] normals = null;

			// find unused mesh name
			var subMeshName = string.Format("{0}___{1}", validName, 0);
			// The loop's suffix is taken from the list position of the clashing mesh, not from a
			// counter. If "Body___0" sits at index 3, the next candidate is "Body___4".
			var index = Scene.Meshes.FindIndex(m => m.Name == subMeshName);
			while ((index = Scene.Meshes.FindIndex(m => m.Name == subMeshName)) >= 0)
			{
				subMeshName = string.Format("{0}___{1}", validName, index + 1);
			}

			// A baked bind-pose copy exists only for skinned renderers handled in
			// DefineSkeletonCache; normals below always come from the source mesh.
			if (_meshByTransform.TryGetValue(transform, out UnityEngine.Mesh bakedMesh))
			{
				vertices = bakedMesh.vertices.ToAssimpRH();
			}
			else if (vertices == null)
			{
				vertices = unityMesh.vertices.ToAssimpRH();
			}

			normals = normals ?? unityMesh.normals.ToAssimpRH();

			var mesh = new Assimp.Mesh(subMeshName);
			mesh.Vertices.AddRange(vertices);

			var triangles = unityMesh.triangles;
			// Reversing the whole index array turns each triangle a,b,c into c,b,a, flipping the
			// winding alongside the ToAssimpRH vertex conversion.
			triangles.EfficientReverse();

			mesh.SetIndices(triangles, 3);
			mesh.MaterialIndex = 0;

			ExportUVs(unityMesh, mesh);

			mesh.Normals.AddRange(normals);

			if (skinnedMeshRenderer)
			{
				// The result is ignored; bone data is read from the shared mesh, even when a baked
				// copy supplied the vertices.
				TryExportBones(skinnedMeshRenderer.sharedMesh, skinnedMeshRenderer, mesh);
			}

			// MeshCount read before the Add equals the new mesh's index.
			node.MeshIndices.Add(Scene.MeshCount);
			Scene.Meshes.Add(mesh);
			return true;
		}

		/// <summary>
		/// Collects every name in the scene tree on each call, then appends _1, _2 and so on. If
		/// "Hips" and "Hips_1" exist, the result is "Hips_2".
		/// </summary>
		public static string GetUniqueNodeName(Scene scene, string name)
		{
			var validName = GetValidName(name);
			// find unused node name
			var nodeName = validName;
			var suffix = 1;
			var nodeNameSet = new HashSet<string>(scene.RootNode.DFS().Select(n => n.Name));
			while (nodeNameSet.Contains(nodeName))
			{
				nodeName = string.Format("{0}_{1}", validName, suffix++);
			}

			return nodeName;
		}

		void SetNodeTransform(Node node, Transform transform)
		{
			node.Transform = transform.localToParentMatrix().ToAssimpRH();
		}
		 

		/// <summary>
		/// A tagged object is skipped together with its whole subtree and returns null. Add throws
		/// if a transform already has a node, so each transform may be exported once.
		/// </summary>
		Node ExportRecursive(Node parent, GameObject go)
		{
			if (go.GetComponent<DontExportTag>() || go.tag == "DontExportTag")
			{
				return null;
			}

			var node = new Node(GetUniqueNodeName(Scene, go.name));
			_nodeByTransform.Add(go.transform, node);
			SetNodeTransform(node, go.transform);
			parent.Children.Add(node);

			foreach (Transform child in go.transform)
			{
				ExportRecursive(node, child.gameObject);
			}

			return node;
		}

		/// <summary>
		/// First exports the full hierarchy under each distinct root of an animated transform,
		/// which covers the first half of the progress. It then makes sure every curve has a node.
		/// A transform missed by the first pass is exported again as a new top-level node.
		/// </summary>
		async Task DefineNodes(ProgressEventHandler onProgress)
		{
			GameObject[] rootGameObjects = null;
			await UnityThread.Invoke(
				() => rootGameObjects = Animation.AnimationCurves.Select(
					c => c.Key.root.gameObject)
				.Distinct().ToArray());

			_nodeByTransform.Clear();
			for (int i = 0; i < rootGameObjects.Length; i++)
			{
				// Each call is awaited before i advances, so the captured loop variable still
				// holds the current index.
				await UnityThread.Invoke(() => ExportRecursive(Scene.RootNode, rootGameObjects[i]));
				// With two roots, this reports 0.25 and then 0.5.
				onProgress?.Invoke("Define node.", 0.5f * (i + 1f) / rootGameObjects.Length);
			}

			var index = 0;
			foreach (var c in Animation.AnimationCurves)
			{
				Node node = null;
				var transform = c.Key;
				var curve = c.Value;
				if (!_nodeByTransform.TryGetValue(transform, out node))
				{
					await UnityThread.Invoke(() => node = ExportRecursive(Scene.RootNode, transform.gameObject));
				}

				curve.MetaData[NodeMetaDataKey] = node;
				onProgress?.Invoke("Define node.", 0.5f + 0.5f * (index + 1f) / Animation.AnimationCurves.Count);
				index++;
			}
		}

		/// <summary>
		/// Left/right human bone pairs, ordered from shoulders down to feet.
		/// </summary>
		static (HumanBodyBones, HumanBodyBones)[] GetOrderedLimbPairs()
		{
			var limbIdPairs = new System.ValueTuple<HumanBodyBones, HumanBodyBones>[] {
				(UnityEngine.HumanBodyBones.LeftShoulder, UnityEngine.HumanBodyBones.RightShoulder),
				(UnityEngine.HumanBodyBones.LeftUpperArm, UnityEngine.HumanBodyBones.RightUpperArm),
				(UnityEngine.HumanBodyBones.LeftLowerArm, UnityEngine.HumanBodyBones.RightLowerArm),
				(UnityEngine.HumanBodyBones.LeftHand, UnityEngine.HumanBodyBones.RightHand),
				(UnityEngine.HumanBodyBones.LeftUpperLeg, UnityEngine.HumanBodyBones.RightUpperLeg),
				(UnityEngine.HumanBodyBones.LeftLowerLeg, UnityEngine.HumanBodyBones.RightLowerLeg),
				(UnityEngine.HumanBodyBones.LeftFoot, UnityEngine.HumanBodyBones.RightFoot),
			};
			return limbIdPairs;
		}

		/// <summary>
		/// Besides posing the renderer, this edits the source animation for humanoid characters:
		/// scales below the hips and limb positions collapse to single keys at time 0.
		/// </summary>
		void GoToBindPose(SkinnedMeshRenderer smr, Recorder.Animation sourceAnimation)
		{
			smr.GoToBindPose();

			// Fix the scales below the hips and make the limb positions symmetrical
			var character = smr.GetComponentInParent<AR51Character>();
			if (!character)
			{
				this.LogWarning("SkinnedMeshRenderer: " + smr.name + " found but it is not associated with AR51Character");
				return;
			}

			if (!character.Animator || !character.Animator.isHuman)
			{
				this.LogError("AR51Character: " + smr.name + " found but is not associated with a humanoid animator.");
				return;
			}

			// Each transform in the hips subtree that has a curve takes the median scale and keeps
			// it as its only scale key.
			foreach (var t in character.Animator.GetBoneTransform(HumanBodyBones.Hips).DFS())
			{
				if (sourceAnimation.AnimationCurves.TryGetValue(t, out Recorder.AnimationCurve curve))
				{
					t.localScale = curve.LocalScale.GetMedianValue();
					curve.LocalScale.Clear();
					curve.LocalScale.Add(new Vector3Keyframe(0, t.localScale));
				}
			}

			// Keeps each bone's current direction but gives both the mean of their median lengths;
			// medians of 0.30 and 0.34 give 0.32 for each side.
			var assignPositionCurve = new System.Action<Transform, Transform>(
				(left, right) =>
				{
					if (!sourceAnimation.AnimationCurves.TryGetValue(left, out Recorder.AnimationCurve curveL))
					{
						return;
					}
					if (!sourceAnimation.AnimationCurves.TryGetValue(right, out Recorder.AnimationCurve curveR))
					{
						return;
					}

					var posL = curveL.LocalPositions.GetMedianValue();
					var posR = curveR.LocalPositions.GetMedianValue();
					var len = 0.5f * (posL.magnitude + posR.magnitude);
					left.localPosition = left.localPosition.normalized * len;
					right.localPosition = right.localPosition.normalized * len;

					curveL.LocalPositions.Clear();
					curveR.LocalPositions.Clear();
					curveL.LocalPositions.Add(new Vector3Keyframe(0, left.localPosition));
					curveR.LocalPositions.Add(new Vector3Keyframe(0, right.localPosition));
				});

			var limbIdPairs = AR51Character.GetOrderedLimbPairs();
			foreach (var idPair in limbIdPairs)
			{
				var left = character.Animator.GetBoneTransform(idPair.Item1);
				var right = character.Animator.GetBoneTransform(idPair.Item2);
				if (!left || !right)
				{
					continue;
				}

				// A mismatch only warns; the loop below pairs children by index up to the smaller
				// count.
				if (left.childCount != right.childCount)
				{
					this.LogWarning("Skeleton hierarchy is not symmetrical.");
				}

				assignPositionCurve(left, right);

				for (int i = 0; i < Math.Min(left.childCount, right.childCount); i++)
				{
					var child0 = left.GetChild(i);
					var child1 = right.GetChild(i);
					assignPositionCurve(child0, child1);
				}
			}
		}

		/// <summary>
		/// Must run after DefineNodes and before meshes are exported. It saves world matrices,
		/// poses the renderers, bakes meshes, and rewrites bone node transforms in bind pose. It
		/// then restores the saved matrices, but the curve edits from GoToBindPose remain.
		/// </summary>
		void DefineSkeletonCache(Recorder.Animation sourceAnimation)
		{
			var skinnedMeshRenderers = _nodeByTransform.Keys.Where((t) => t.GetComponent<SkinnedMeshRenderer>()).Select(
				(t) => t.GetComponent<SkinnedMeshRenderer>()).ToArray();

			var roots = skinnedMeshRenderers.Select((t) => t.rootBone).Distinct().ToList();
			_skeletonDFSs = new Transform[roots.Count][];

			foreach (var s in skinnedMeshRenderers)
			{
				var i = roots.IndexOf(s.rootBone);
				// For each distinct root bone, the renderer with the longest bones array supplies
				// the skeleton.
				if (_skeletonDFSs[i] == null || _skeletonDFSs[i].Length < s.bones.Length)
				{
					_skeletonDFSs[i] = s.bones.ToArray();
				}
			}

			// Captured before GoToBindPose changes the pose, so the restore below can put it back.
			var localToWorlds = _skeletonDFSs.Select(
				skeleton => skeleton.Select(j => j.localToWorldMatrix).ToArray()).ToArray();

			foreach (var smr in skinnedMeshRenderers)
			{
				GoToBindPose(smr, sourceAnimation);
			}

			foreach (var smr in skinnedMeshRenderers)
			{
				var mesh = new UnityEngine.Mesh();
				smr.BakeMesh(mesh);
				_meshByTransform[smr.transform] = mesh;
			}

			foreach (var skeleton in _skeletonDFSs)
			{
				for (int i = 0; i < skeleton.Length; i++)
				{
					if (_nodeByTransform.TryGetValue(skeleton[i], out Node node))
					{
						node.MarkAsBone();
						// Overwrites the transform that ExportRecursive stored with the bind-pose
						// local matrix.
						SetNodeTransform(node, skeleton[i]);
					}
				}
			}

			// Restore the local to world matrices saved before going to the bind pose.

			for (int j = 0; j < localToWorlds.Length; j++)
			{
				for (int i = 0; i < localToWorlds[j].Length; i++)
				{
					_skeletonDFSs[j][i].SetLocalToWorld(localToWorlds[j][i]);
				}
			}
		}

		/// <summary>
		/// Every node gets a channel, animated or not; constant pre and post states hold the first
		/// and last keys outside the key range.
		/// </summary>
		void DefineAnimationChannels()
		{
			_animChannelByTransform.Clear();
			foreach (var kvp in _nodeByTransform)
			{
				var transform = kvp.Key;
				var node = kvp.Value;

				var channel = new NodeAnimationChannel()
				{
					NodeName = node.Name,
					PreState = AnimationBehaviour.Constant,
					PostState = AnimationBehaviour.Constant
				};

				_animChannelByTransform.Add(transform, channel);
			}
		}

		/// <summary>
		/// Curves without a channel or node are logged and skipped. Rotations pass through
		/// GetEulerFilteredRotations before the quaternion conversion.
		/// </summary>
		void DefineAnimation(Recorder.Animation animation)
		{
			foreach (var kvp in animation.AnimationCurves)
			{
				var transform = kvp.Key;
				var curve = kvp.Value;

				if (!_animChannelByTransform.TryGetValue(transform, out NodeAnimationChannel channel))
				{
					this.LogError("Failed getting animation channel for transform: " + transform.name);
					continue;
				}

				if (!_nodeByTransform.TryGetValue(transform, out Node node))
				{
					this.LogError("Failed getting node channel for transform: " + transform.name);
					continue;
				}

				curve.MetaData[NodeMetaDataKey] = node;

				// Keys are already resampled and reduced at FrameRate, so their times are in
				// seconds; times FrameRate they are in ticks, as DurationInTicks and TicksPerSecond are.
				channel.PositionKeys.AddRange(curve.LocalPositions.ToAssimpRH()
					.Select(k => new VectorKey(k.Time * FrameRate, k.Value)));

				var rots = curve.GetEulerFilteredRotations();

				for (int i = 0; i < rots.Count; i++)
				{
					var r = rots[i];
					var q = r.Value.EulerToQuaternion2().ToAssimpRH();
					channel.RotationKeys.Add(new QuaternionKey(r.Time * FrameRate, q));
				}

				// Scale curves aren't read here; each channel gets one key at tick 0 from the
				// transform's current local scale.
				if (channel.ScalingKeys.Count == 0)
				{
					channel.ScalingKeys.Add(new VectorKey(0d, transform.localScale.ToAssimp()));
				}
			}

			// The duration counts rotation keys only. If rotations end at tick 90 and positions at
			// 120, the duration is 90; with no rotation keys at all, it is 0.
			var anim = new Assimp.Animation()
			{
				Name = animation.Name,
				DurationInTicks = _animChannelByTransform.Values
					.Where(v => v.RotationKeyCount > 0)
					.Select(v => v.RotationKeys.Max(vv => vv.Time))
					.DefaultIfEmpty(0)
					.Max(),
				TicksPerSecond = FrameRate,
			};
			anim.NodeAnimationChannels.AddRange(_animChannelByTransform.Values);
			Scene.Animations.Add(anim);
		}

		void DefineMetaData()
		{
			Scene.RootNode.Metadata["FrameRate"] = new Assimp.Metadata.Entry(MetaDataType.String, FrameRate.ToString());
			Scene.RootNode.Metadata["FrontAxisSign"] = new Assimp.Metadata.Entry(MetaDataType.String, 1.ToString());
			Scene.RootNode.Metadata["UnitScaleFactor"] = new Assimp.Metadata.Entry(MetaDataType.String, 1.ToString());
		}

		/// <summary>
		/// Progress is mapped into fixed bands: 5–25% interpolation, 25–35% reduction, 40–45%
		/// nodes, 50–95% meshes, then 97% and 100%.
		/// </summary>
		public async Task ProcessAsync(ProgressEventHandler onProgress)
		{
			var stopwatch = System.Diagnostics.Stopwatch.StartNew();
			var prevMessage = string.Empty;
			var prevProgress = 0f;
			// Forwards a report only when the rounded percent changes; 0.251 followed by 0.254 is
			// dropped. It then logs the previous message with the time since the last forwarded
			// report.
			var onProgressLocal = new ProgressEventHandler(
				(message, progress) =>
				{
					if (Mathf.RoundToInt(100f * prevProgress) != Mathf.RoundToInt(100f * progress))
					{
						if (!string.IsNullOrEmpty(prevMessage))
						{
							this.Log(string.Format("{0} Progress: {1:P0}. Duration: {2:N2}ms", prevMessage, progress, stopwatch.ElapsedMilliseconds));
						}
						prevMessage = message;
						prevProgress = progress;

						if (progress >= 1f)
						{
							this.Log(message);
						}

						onProgress?.Invoke(message, progress);
						stopwatch.Restart();
					}
				});

			onProgressLocal.Invoke("Interpolating & Reducing...", 0.05f);
			var interpolated = Animation.Interpolate(
				FrameRate, (p) =>
				{
					float lerp = Mathf.Lerp(0.05f, 0.25f, p);
					onProgressLocal.Invoke($"Interpolating: {p:P0}", lerp);
				});
			onProgressLocal.Invoke("Reduce...", 0.25f);
			var reduced = interpolated.Reduce(
				(p) =>
				{
					float lerp = Mathf.Lerp(0.25f, 0.35f, p);
					onProgressLocal.Invoke($"Reducing: {p:P0}", lerp);
				});
			// Later steps use the reduced copy; the Animation property still refers to the
			// original recording.
			var sourceAnimation = reduced;
			onProgressLocal.Invoke("Defining Meta Data...", 0.35f);
			DefineMetaData();
			onProgressLocal.Invoke("Define Nodes...", 0.4f);
			await DefineNodes(
				(message, p) =>
				{
					float lerp = Mathf.Lerp(0.4f, 0.45f, p);
					onProgressLocal.Invoke($"Define Nodes: {p:P0}", lerp);
				});
			onProgressLocal.Invoke("Define Skeletons...", 0.45f);

			await UnityThread.Invoke(() => DefineSkeletonCache(sourceAnimation));

			onProgressLocal.Invoke("Define mesh...", 0.5f);

			var meshTransforms = await UnityThread.Invoke(
					() => _nodeByTransform.Keys.Where(IsMesh).ToArray());

			var meshProgress = 0;
			for (int i = 0; i < meshTransforms.Length; i++)
			{
				await UnityThread.Invoke(() =>
				{
					TryExportMesh(meshTransforms[i]);
					// With four meshes, the first gives Lerp(50, 95, 0.25) = 61.25, reported as
					// 0.61.
					var progress = Mathf.RoundToInt(Mathf.Lerp(50, 95, (i + 1f) / meshTransforms.Length));
					if (progress != meshProgress)
					{
						onProgressLocal.Invoke("Define mesh: " + meshTransforms[i].name, progress * 0.01f);
						meshProgress = progress;
					}
				});
			}

			onProgressLocal.Invoke("Define Animation & Channels...", 0.97f);
			await UnityThread.Invoke(() =>
			{
				DefineAnimationChannels();
				DefineAnimation(sourceAnimation);
			});

			onProgressLocal.Invoke("Processing Completed Successfully.", 1f);
		}

		/// <summary>
		/// One bone array per distinct root bone, set by DefineSkeletonCache; index j matches that
		/// method's saved matrices.
		/// </summary>
		Transform[][] _skeletonDFSs;

		/// <summary>
		/// Built lazily on the first call and then reused.
		/// </summary>
		static Dictionary<string, ExportFormatDescription> _supportedExportFormatByExt;

		public static Dictionary<string, ExportFormatDescription> GetSupportedExportFormats()
		{
			if (_supportedExportFormatByExt == null)
			{
				var context = new AssimpContext();
				var exportFormats = context.GetSupportedExportFormats().ToList();
				_supportedExportFormatByExt = new Dictionary<string, ExportFormatDescription>();
				for (int i = 0; i < exportFormats.Count; i++)
				{
					var extension = exportFormats[i].FileExtension;
					// A repeated extension gets underscores appended, so a second "fbx" is stored
					// as "fbx_".
					while (_supportedExportFormatByExt.ContainsKey(extension))
					{
						extension += "_";
					}
					_supportedExportFormatByExt.Add(extension, exportFormats[i]);
				}
			}

			return _supportedExportFormatByExt;
		}

		public static SFB.ExtensionFilter[] GetExtensionFilters()
		{
			var filters = GetSupportedExportFormats()
				.Select(p => new SFB.ExtensionFilter(p.Value.Description, p.Key)).ToList();

			// Puts extensions containing "fbx" first, then orders the rest with string CompareTo.
			filters.Sort((a, b) =>
			{
				if (a.Extensions[0].Contains("fbx") && !b.Extensions[0].Contains("fbx"))
				{
					return -1;
				}
				if (b.Extensions[0].Contains("fbx") && !a.Extensions[0].Contains("fbx"))
				{
					return 1;
				}
				return a.Extensions[0].CompareTo(b.Extensions[0]);
			});
			return filters.ToArray();
		}
	}
}
