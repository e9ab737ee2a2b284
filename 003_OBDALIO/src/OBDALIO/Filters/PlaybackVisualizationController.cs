/*
 * Loads the playback manager's current animation into per-skeleton tables of joint positions by
 * frame, then derives several smoothed or corrected versions of those positions and draws each
 * enabled joint's path as a set of trail objects. OnValidate runs the whole pipeline in a fixed
 * order: reinitialize if the animation changed, ApplyFilters, ApplyFootContact,
 * ApplyLengthAdjustment, ApplyAnimation, CalcNaiveTri, then ResetTrails. The order matters because
 * ApplyFilters rebuilds the Gaussian result from raw positions, foot contact then edits that
 * result in place, and length adjustment starts from a copy of it. All steps share
 * _currentAnimation and _skeletonInfoById. The pipeline is triggered by inspector edits, by
 * property grid edits at play time, and by Update when the playing animation changes.
 */
using System.Collections.Generic;
using System.Linq;
using OBDALIO.GRPC.CVS;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Playback;
using OBDALIO.Unity.SDK.Recorder;
using UnityEngine;
using Animation = OBDALIO.Unity.SDK.Recorder.Animation;
using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;
using Vector3 = UnityEngine.Vector3;
using OBDALIO.MocapStudio;
using System;
using System.Threading.Tasks;

namespace OBDALIO.Filters
{
    public partial class PlaybackVisualizationController : MonoBehaviour
    {
        /// <summary>
        /// Holds the positions of a single skeleton over all frames, by frame and by joint,
        /// as well as the tracked markers of each joint
        /// </summary>
        class SkeletonInfo
        {
            /// <summary>
            /// Number of skeleton replies carrying this Id; every per-joint array is expected to
            /// hold this many frames.
            /// </summary>
            public int FrameCount => Skeletons.Count;
            /// <summary>
            /// Stays 0 until InitAnimation fills PositionsByJoints.
            /// </summary>
            public int JointCount => PositionsByJoints?.Length ?? 0;


            /// <summary>
            /// These three lists run in parallel, one entry per frame, in capture time order.
            /// </summary>
            public List<double> Timestamps = new List<double>();
            public List<Skeleton> Skeletons = new List<Skeleton>();
            public List<Vector3[]> PositionsByFrame = new List<Vector3[]>();

            /// <summary>
            /// Indexed by joint, with 25 slots; a slot stays null when no marker names that joint.
            /// Each list keeps markers in detection order, and CalcNaiveTri treats a marker's list
            /// index as its frame number.
            /// </summary>
            public List<TrackedMarker>[] MarkersByJointFrame = new List<TrackedMarker>[25];
            /// <summary>
            /// Raw positions as [joint][frame], the transpose of PositionsByFrame; every filter
            /// reads from this and none writes to it.
            /// </summary>
            public Vector3[][] PositionsByJoints;
            public string Id;

            /// <summary>
            /// Derived copies with the same [joint][frame] shape: Gaussian result (later edited by
            /// foot contact), Butterworth result, bone-length corrected result, and triangulated
            /// points, which keep the raw values wherever no triangulation is written.
            /// </summary>
            public Vector3[][] FilteredPositionByJoint;
            public Vector3[][] ButterworthFilteredPositionByJoint;
            public Vector3[][] LengthAdjustedPositionByJoint;
            public Vector3[][] NaiveTriaPositionByJoint;

            /// <summary>
            /// With None, no case matches and the length is 0. Percentile averages whatever
            /// GetPercentiles returns for the range, so the defaults of 0.4 and 0.6 average the
            /// lengths around the middle.
            /// </summary>
            public float GetJointLength(float[] lengths, LengthAdjustmentMethods method, float minPercentile = 0f, float maxPercentile = 1f)
            {
                float length = 0;
                switch (method)
                {
                    case LengthAdjustmentMethods.Median:
                        length = lengths.Median();
                        break;

                    case LengthAdjustmentMethods.Average:
                        length = lengths.Average();
                        break;

                    case LengthAdjustmentMethods.Percentile:
                        length = lengths.GetPercentiles(minPercentile, maxPercentile).Average();
                        break;
                }
                return length;
            }
            
            /// <summary>
            /// Measures the parent-to-child distance in every filtered frame and reduces those
            /// distances to one length. Each child is then placed at the length-adjusted parent
            /// plus that length along the filtered direction. Example: lengths 0.40, 0.42 and 0.44
            /// give a median of 0.42, so a frame whose direction is (0, 0.44, 0) moves the child to
            /// parent + (0, 0.42, 0). A zero direction normalizes to zero, which puts the child on
            /// the parent.
            /// </summary>
            public void AdjustLength(Joints parent, Joints child, LengthAdjustmentMethods method, float minPercentile = 0f, float maxPercentile = 1f)
            {
                int parentJoint = (int)parent, childJoint = (int)child;
                var lengths = new float[FrameCount];
                for (int i = 0; i < FrameCount; i++)
                {
                    lengths[i] = (FilteredPositionByJoint[childJoint][i] - FilteredPositionByJoint[parentJoint][i]).magnitude;
                }

                float length = GetJointLength(lengths, method, minPercentile, maxPercentile);

                for (int i = 0; i < FrameCount; i++)
                {
                    var direction = FilteredPositionByJoint[childJoint][i] - FilteredPositionByJoint[parentJoint][i];
                    // Builds on the parent's adjusted position rather than its filtered one, so
                    // chained calls carry each correction up the leg.
                    LengthAdjustedPositionByJoint[childJoint][i] = LengthAdjustedPositionByJoint[parentJoint][i] + length * direction.normalized;
                }
            }
        }

        /// <summary>
        /// The animation that the tables were built from; comparing it with the playback manager's
        /// current one tells when they need rebuilding.
        /// </summary>
        private Animation _currentAnimation;
        private Dictionary<string, SkeletonInfo> _skeletonInfoById = new Dictionary<string, SkeletonInfo>();

        /// <summary>
        /// Trail particles
        /// </summary>
        private List<MarkerTrail> _trails = new List<MarkerTrail>();

        /// <summary>
        /// Parameters of the trails to draw
        /// </summary>
        public TrailInfo[] TrailInfos = { };

        /// <summary>
        /// Serializable so that trails can be configured as an array in the inspector.
        /// </summary>
        [Serializable]
        public class TrailInfo
        {
            public Joints Joint;
            public bool Enable = true;
            public Color Color = Color.white;

            [Tooltip("The size of the trail particles in centimeters")]
            public float SizeCM = 2;

            public bool EnabledGaussianFilter;
            public Color GaussianFilteredColor = Color.white;

            public bool EnabledButterworthFilter;
            public Color ButterworthFilteredColor = Color.white;

            public bool EnabledLengthAdjusted;
            public Color LengthAdjustedColor = Color.white;

            public bool EnabledNaïveTriangulation;
            public Color NaïveTriangulationColor = Color.white;

            /// <summary>
            /// Index into the [joint] dimension of the SkeletonInfo arrays.
            /// </summary>
            public int JointIndex => (int)Joint;

            /// <summary>
            /// Enables the raw, Gaussian, length-adjusted and triangulated trails with one color,
            /// while the Butterworth trail keeps its default disabled state and white color.
            /// </summary>
            public TrailInfo(Joints join, Color color, float sizeCM)
            {
                Joint = join;
                Color = color;
                GaussianFilteredColor = color;
                LengthAdjustedColor = color;
                NaïveTriangulationColor = color;
                Enable = true;
                EnabledGaussianFilter = true;
                EnabledLengthAdjusted = true;
                EnabledNaïveTriangulation = true;
                SizeCM = sizeCM;
            }

            
        }

        /// <summary>
        /// Initializes capture object from animation
        /// </summary>
        /// <param name="animation">Animation data comes from Recorder</param>
        private void InitAnimation(Animation animation)
        {
            var jointArray = Enum.GetValues(typeof(Joints)).Cast<Joints>().ToArray();
            // Cleared before the null check, so a null animation leaves no skeletons and every
            // later step loops over nothing.
            _skeletonInfoById.Clear();

            _currentAnimation = animation;
            if (animation == null)
                return;

            // Sort skeleton replies by time stamp. CaptureTimestamp is your best bet.
            var skeletons = _currentAnimation.Skeletons.ToList();
            // Replies of all skeletons are interleaved, and sorting them puts each skeleton's
            // frames in capture order as they are appended below.
            skeletons.Sort((s0, s1) => s0.CaptureTimestamp.CompareTo(s1.CaptureTimestamp));

            for (var index = 0; index < skeletons.Count; index++)
            {
                var skeleton = skeletons[index];    
                SkeletonInfo info;
                // Groups replies by skeleton Id, so each skeleton only gets frames in which it
                // appears, and frame counts can differ between skeletons.
                if (!_skeletonInfoById.TryGetValue(skeleton.Id, out info))
                {
                    _skeletonInfoById[skeleton.Id] = info = new SkeletonInfo { Id = skeleton.Id };
                }
                info.Skeletons.Add(skeleton);
                info.PositionsByFrame.Add(skeleton.skeletonReply.Positions.ConvertToArray());
                info.Timestamps.Add(skeleton.CaptureTimestamp);
            }
            foreach (var skeletonInfo in _skeletonInfoById.Values)
            {
                // Turns the frames into per-joint time series, which is the layout the filters
                // work on.
                skeletonInfo.PositionsByJoints = skeletonInfo.PositionsByFrame.ToArray().Transpose();
                // Each derived table gets its own deep copy, so writing one table leaves the raw
                // positions and the other tables as they were.
                skeletonInfo.FilteredPositionByJoint = skeletonInfo.PositionsByJoints.DeepClone();
                skeletonInfo.ButterworthFilteredPositionByJoint = skeletonInfo.PositionsByJoints.DeepClone();
                skeletonInfo.LengthAdjustedPositionByJoint = skeletonInfo.PositionsByJoints.DeepClone();
                skeletonInfo.NaiveTriaPositionByJoint = skeletonInfo.PositionsByJoints.DeepClone();
            }
            
            // Reused as out buffers across all markers via ref.
            string skeletonId = null;
            string jointId = null;
            foreach (var detectionReply in _currentAnimation.ObjectDetections)
            {
                foreach (var trackedMarker in detectionReply.Markers)
                {
                    if (trackedMarker.TrySkeletonMarkerInfo(ref skeletonId, ref jointId))
                    {
                        // A marker naming a skeleton that has no replies is logged and skipped.
                        if (!_skeletonInfoById.TryGetValue(skeletonId, out SkeletonInfo skeletonInfo))
                        {
                            Debug.LogError("Failed in here");
                            continue;
                        }

                        var jointIndex = OBDALIO.Unity.SDK.Joints.Parse(jointId);
                        // Joint indices past the 25 slots are dropped.
                        if (jointIndex >= skeletonInfo.MarkersByJointFrame.Length)
                            continue;
                        if (skeletonInfo.MarkersByJointFrame[jointIndex] == null)
                        {
                            skeletonInfo.MarkersByJointFrame[jointIndex] = new List<TrackedMarker>();
                        }
                        skeletonInfo.MarkersByJointFrame[jointIndex].Add(trackedMarker);
                    }
                }
            }
        }


        private MarkerTrail AddTrail(string name, Color color, float sizeCM, Vector3[] points)
        {
            // Each trail is a separate child object that shows a fixed point list, not a live
            // marker.
            var go = new GameObject(name);
            var trail = go.EnsureComponent<MarkerTrail>();
            trail.Color = color;
            // Converts centimeters to Unity meters, so 2 cm gives a radius of 0.02.
            trail.Radius = sizeCM / 100f; 
            trail.RealtimeUpdate = false;
            trail.IsMatchMarkerLifecycle = false;

            trail.SetTrail(points);
            go.transform.SetParent(this.transform, false);
            // Recorded so that ResetTrails can destroy it on the next run.
            _trails.Add(trail);
            return trail;
        }


        public enum LengthAdjustmentMethods
        {
            None,
            Median,
            Percentile,
            Average
        }

        [Header("Length Adjustment")]
        public LengthAdjustmentMethods LengthAdjustment;

        [Header("Gaussian Filter")]
        public float GaussianSigma = 0.5f;

        public int GaussianKernelSize = 1;

        [Header("Butterworth Filter")]
        public float ButterworthSampleRate = 120.0f;

        public float ButterworthCutoffFreq = 15.0f;

        public int ButterworthOrder = 3;

        /// <summary>
        /// Only used by the Percentile method.
        /// </summary>
        [Range(0f, 1f)]
        public float MinPercentile = 0.4f;

        [Range(0f, 1f)]
        public float MaxPercentile = 0.6f;

        [Header("Foot Contact")]

        public bool EnableFootContact;

        /// <summary>
        /// A heel whose filtered y is below this value counts as touching the floor.
        /// </summary>
        public float FloorLevel;

        /// <summary>
        /// Number of frames by which each contact run is padded on both sides, and the maximum
        /// length of the blend at each end.
        /// </summary>
        public int FootContactInterpolationFrameCount = 3;

        /// <summary>
        /// Rebuilds the length-adjusted table from the current filtered one on every run, so
        /// corrections never pile up across runs. With None, it is a plain copy.
        /// </summary>
        private void ApplyLengthAdjustment()
        {
            foreach (var skeletonInfo in _skeletonInfoById.Values)
            {
                skeletonInfo.LengthAdjustedPositionByJoint = skeletonInfo.FilteredPositionByJoint.DeepClone();
            }

            if (LengthAdjustment == LengthAdjustmentMethods.None)
                return;

            foreach (var skeletonInfo in _skeletonInfoById.Values)
            {
                // Ankle to knee must come before knee to hip, because the second call reads the
                // knee that the first one moved. The ankles themselves keep their filtered
                // positions.
                skeletonInfo.AdjustLength(Joints.LAnkle, Joints.LKnee, LengthAdjustment, MinPercentile, MaxPercentile);
                skeletonInfo.AdjustLength(Joints.LKnee, Joints.LHip, LengthAdjustment, MinPercentile, MaxPercentile);
                skeletonInfo.AdjustLength(Joints.RAnkle, Joints.RKnee, LengthAdjustment, MinPercentile, MaxPercentile);
                skeletonInfo.AdjustLength(Joints.RKnee, Joints.RHip, LengthAdjustment, MinPercentile, MaxPercentile);

                // set spine to middle of hips
                for (int i = 0; i < skeletonInfo.FrameCount; i++)
                {
                    // The spine is the MidHip joint. It is set to the hips' midpoint so it follows
                    // the moved hips.
                    var hipsLeft = (int)Joints.LHip;
                    var hipsRight = (int)Joints.RHip;
                    var spine = (int)Joints.MidHip;
                    skeletonInfo.LengthAdjustedPositionByJoint[spine][i] =
                        0.5f * (skeletonInfo.LengthAdjustedPositionByJoint[hipsLeft][i] +
                                skeletonInfo.LengthAdjustedPositionByJoint[hipsRight][i]);
                }
            }
        }

        private void ApplyFilters()
        {
            // Built once per run from the current inspector settings and shared by all joints.
            var butterworthFilter = new ButterworthFilter(ButterworthSampleRate, ButterworthCutoffFreq, ButterworthOrder);
            foreach (var skeletonInfo in _skeletonInfoById.Values)
            {
                for (var i = 0; i < skeletonInfo.PositionsByJoints.Length; i++)
                {
                    // Overwrites the Gaussian result from raw positions, discarding foot contact
                    // edits from the previous run. Each joint's series is filtered on its own.
                    skeletonInfo.FilteredPositionByJoint[i] = GaussianFilter.Apply(skeletonInfo.PositionsByJoints[i], GaussianKernelSize, GaussianSigma);
                    skeletonInfo.ButterworthFilteredPositionByJoint[i] = butterworthFilter.ApplyFilter(skeletonInfo.PositionsByJoints[i]);
                }
            }
        }

        /// <summary>
        /// For each foot, finds runs of frames where the heel is below FloorLevel and pads them. It
        /// then pins the ankle, heel and toes to their positions at the run's middle frame, with
        /// linear blends in and out. A run is only handled when a later frame rises above the
        /// floor, so contact lasting to the last frame is left unchanged.
        /// </summary>
        private void ApplyFootContact()
        {
            if (!EnableFootContact)
                return;

            var footJointGroups = new Dictionary<Joints, Joints[]> 
            {
                {Joints.LHeel, new [] {Joints.LAnkle, Joints.LHeel, Joints.LBigToe, Joints.LSmallToe}},
                {Joints.RHeel, new [] {Joints.RAnkle, Joints.RHeel, Joints.RBigToe, Joints.RSmallToe}}
            };
            
            foreach (var skeletonInfo in _skeletonInfoById.Values)
            {
                var areFeetOnTheGround = false;
                var firstFeetOnGroundFrame = 0;
                
                foreach (var footJoints in footJointGroups)
                {
                    var mainJointIx = footJoints.Key;
                    // Reset per foot, so an open run of the left foot is not carried over to the
                    // right one.
                    areFeetOnTheGround = false;

                    for (var frameIx = 0; frameIx < skeletonInfo.FrameCount; ++frameIx)
                    {
                        var isFeetOnGround = skeletonInfo.FilteredPositionByJoint[(int)mainJointIx][frameIx].y < FloorLevel;
                        
                        if (isFeetOnGround)
                        {
                            if (!areFeetOnTheGround)
                            {
                                areFeetOnTheGround = true;
                                firstFeetOnGroundFrame = frameIx;
                            }
                        }
                        else if (areFeetOnTheGround)
                        {
                            var lastFeetOnGroundFrame = frameIx;

                            // Example: with the heel down on frames 10–19, frame 20 up and a
                            // padding of 3, the run becomes 7–23. The count is 16, the center is
                            // frame 15, and the blend length is min(8, 3) = 3. Frames 7–10 blend
                            // toward the center, frames 10–19 hold it, and frames 23 down to 20
                            // blend toward it.
                            lastFeetOnGroundFrame = Mathf.Min(skeletonInfo.FrameCount - 1, lastFeetOnGroundFrame + FootContactInterpolationFrameCount);
                            firstFeetOnGroundFrame = Mathf.Max(0, firstFeetOnGroundFrame - FootContactInterpolationFrameCount);

                            var feetOnGroundFrameCount = lastFeetOnGroundFrame - firstFeetOnGroundFrame;

                            foreach (var jointIx in footJoints.Value)
                            {
                                var jointIxCast = (int)jointIx;
                                // Read from the untouched middle frame before this joint's frames
                                // are rewritten. The other joints in the group live in separate
                                // arrays.
                                var centerPoint = skeletonInfo.FilteredPositionByJoint[jointIxCast][feetOnGroundFrameCount / 2 + firstFeetOnGroundFrame];
                                var interpolationFrameCount = Mathf.Min(feetOnGroundFrameCount / 2, FootContactInterpolationFrameCount);

                                for (var i = 0; i <= interpolationFrameCount; ++i)
                                {
                                    var ix = firstFeetOnGroundFrame + i;
                                    // For very short runs the blend length is 0, and t = 1 moves
                                    // the frame straight to the center point.
                                    var t = interpolationFrameCount > 0 ? (float)i / interpolationFrameCount : 1f;
                                    skeletonInfo.FilteredPositionByJoint[jointIxCast][ix] = Vector3.Lerp(skeletonInfo.FilteredPositionByJoint[jointIxCast][firstFeetOnGroundFrame], centerPoint, t);
                                }

                                // Holds the center point between the two blends.
                                for (var i = firstFeetOnGroundFrame + interpolationFrameCount; i < lastFeetOnGroundFrame - interpolationFrameCount; ++i)
                                {
                                    skeletonInfo.FilteredPositionByJoint[jointIxCast][i] = centerPoint;
                                }

                                for (var i = 0; i <= interpolationFrameCount; ++i)
                                {
                                    var ix = lastFeetOnGroundFrame - i;
                                    var t = interpolationFrameCount > 0 ? (float)i / interpolationFrameCount : 1f;
                                    skeletonInfo.FilteredPositionByJoint[jointIxCast][ix] = Vector3.Lerp(skeletonInfo.FilteredPositionByJoint[jointIxCast][lastFeetOnGroundFrame], centerPoint, t);
                                }
                            }

                            areFeetOnTheGround = false;
                        }
                    }
                }
            }

        }

        [Header("Export")]
        public bool IsOverrideAnimation;
        public bool IsOverrideAnimationUsingLengthAdjusted;

        /// <summary>
        /// For every joint with EnabledNaïveTriangulation, turns each tracked marker's camera rays
        /// into a point and writes it into NaiveTriaPositionByJoint at the marker's list index.
        /// Camera order comes from the first detection reply, and camera positions come from the
        /// gizmos of the scene's camera views.
        /// </summary>
        private void CalcNaiveTri()
        {

            // Without detections, the triangulated table keeps the raw copy that InitAnimation
            // made.
            if (_currentAnimation == null || _currentAnimation.ObjectDetections.Count == 0)
                return;
            var msStopwatch = Stopwatch.StartNew();
            var cameraVisualization = FindObjectOfType<CameraVisulizationContorller>();
            if (!cameraVisualization)
                return;
            var cameraViews = cameraVisualization.CameraViewByCameraId.Values.ToArray();

            var cameraIds = _currentAnimation.ObjectDetections[0].Cameras.ToArray();
            var allCameaPositions = new Vector3[cameraIds.Length];
            double[] weights = new double[cameraIds.Length];

            for (int i = 0; i < cameraIds.Length; i++)
            {
                // If any camera has no view shown, the whole step is abandoned.
                var cameraView = cameraViews.FirstOrDefault(v => v.Camera.Id == cameraIds[i]);
                if (cameraView == null)
                {
                    Debug.LogWarning($"Cannot triangulate: camera {cameraIds[i]} is not shown.");
                    return;
                }
                allCameaPositions[i] = cameraView.Gizmo.transform.position;
                weights[i] = 1;
            }

            msStopwatch.Stop();
            Debug.Log($"Preparation: {msStopwatch.Elapsed.TotalSeconds:N3}");
            msStopwatch.Restart();
            double totalMSStage0 = 0;
            double totalMSStage1 = 0;
            long count =0;

            // A set, so a joint listed in several TrailInfos is triangulated only once.
            HashSet<int> jointIndices = new HashSet<int>(
                TrailInfos.Where(t => t.EnabledNaïveTriangulation).Select(t => (int)t.Joint)
                );
            foreach (var info in _skeletonInfoById.Values)
            {
                foreach (var jointIndex in jointIndices)
                {
                        if (info.MarkersByJointFrame.Length <= jointIndex || info.MarkersByJointFrame[jointIndex] == null)
                            continue;
                        // Markers run in parallel. Each iteration writes only its own frame slot.
                        Parallel.For(0, info.MarkersByJointFrame[jointIndex].Count, (frame) =>
                    {
                        var stopWatchParalel = Stopwatch.StartNew();
                        // Keeps the first ray for each camera, in the same order as
                        // allCameaPositions.
                        Vector3[] rays = info.MarkersByJointFrame[jointIndex][frame].Rays.ToList().GetRange(0, allCameaPositions.Length).Select(b => b.ToUnity()).ToArray();

                        List<Vector3> cameraPositions = new List<Vector3>();
                        List<Vector3> censoredRays = new List<Vector3>();
                        for (int i = 0; i < rays.Length; i++)
                        {
                            // A zero ray counts as that camera not seeing the marker, so it is
                            // left out together with the camera position.
                            if (rays[i] != Vector3.zero)
                            {
                                cameraPositions.Add(allCameaPositions[i]);
                                censoredRays.Add(rays[i]);
                            }
                        }
                        totalMSStage0 += stopWatchParalel.Elapsed.TotalMilliseconds;
                        stopWatchParalel.Restart();
                        var redPoint = Triangulation.TriangulateUnnormalizedBearingsMidpoint(cameraPositions.ToArray(), censoredRays.ToArray(), weights);
                        totalMSStage1 += stopWatchParalel.Elapsed.TotalMilliseconds;

                        // Markers beyond the skeleton's frame count are computed but not stored.
                        if (frame < info.NaiveTriaPositionByJoint[jointIndex].Length)
                            info.NaiveTriaPositionByJoint[jointIndex][frame] = redPoint;
                        System.Threading.Interlocked.Increment(ref count);
                    });
                    
                }
            }
            Debug.Log($"NOT Parallel: {msStopwatch.Elapsed.TotalMilliseconds:N2}");
            // Max(1, count) avoids dividing by zero when nothing was triangulated.
            Debug.Log($"Stage0: {totalMSStage0/System.Math.Max(1, count):N2}");
            Debug.Log($"Stage1: {totalMSStage1 / System.Math.Max(1, count):N2}");
        }
        private void ResetTrails()
        {
            if (!Singleton<PlaybackManager>.Instance)
                return;

            // Playback loop may have changed
            if (Singleton<PlaybackManager>.Instance.CurrentAnimation != _currentAnimation)
            {
                InitAnimation(Singleton<PlaybackManager>.Instance.CurrentAnimation);
            }

            // Every trail from the previous run is destroyed before the new set is built.
            _trails.ForEach(m => Destroy(m.gameObject));
            _trails.Clear();

            foreach (var pair in TrailInfos)
            {
                foreach (var info in _skeletonInfoById.Values)
                {
                    // Trails are named per joint and skeleton, for example the joint name, an
                    // underscore, then the skeleton Id, with a prefix per variant.
                    var id = $"{pair.Joint}_{info.Id}";
                    if (pair.Enable)
                    {
                        AddTrail(id, pair.Color, pair.SizeCM, info.PositionsByJoints[pair.JointIndex]);
                    }
                    if (pair.EnabledGaussianFilter)
                    {
                        AddTrail("Filtered" + id, pair.GaussianFilteredColor, pair.SizeCM, info.FilteredPositionByJoint[pair.JointIndex]);
                    }
                    if (pair.EnabledButterworthFilter)
                    {
                        AddTrail("Butterworth" + id, pair.ButterworthFilteredColor, pair.SizeCM, info.ButterworthFilteredPositionByJoint[pair.JointIndex]);
                    }
                    if (pair.EnabledLengthAdjusted)
                    {
                        AddTrail("Lengthy" + id, pair.LengthAdjustedColor, pair.SizeCM, info.LengthAdjustedPositionByJoint[pair.JointIndex]);
                    }
                    if (pair.EnabledNaïveTriangulation)
                    {
                        AddTrail("NaiveTri" + id, pair.NaïveTriangulationColor, pair.SizeCM, info.NaiveTriaPositionByJoint[pair.JointIndex]);
                    }
            


                }
            }
        }

        /// <summary>
        /// Unity lifecycle function.
        /// </summary>
        private void OnValidate()
        {
            // Only acts in play mode with a playback manager, since the tables depend on the
            // playing animation.
            if (!Application.isPlaying || !Singleton<PlaybackManager>.Instance)
                return;
            if (Singleton<PlaybackManager>.Instance.CurrentAnimation != _currentAnimation)
                InitAnimation(Singleton<PlaybackManager>.Instance.CurrentAnimation);
            ApplyFilters();
            ApplyFootContact();
            ApplyLengthAdjustment();
            ApplyAnimation();
            CalcNaiveTri();
            ResetTrails();
        }


        /// <summary>
        /// Unity lifecycle function.
        /// </summary>
        private void Start()
        {
            if (!Singleton<PlaybackManager>.Instance)
            {
                Debug.LogError($"Failed starting {GetType().Name}. PlaybackManager is missing.");
                // Disabling the component also stops Update from running.
                enabled = false;
                return;
            }

            // At play the property grid stands in for the inspector, so its edits of the analysis
            // run the pipeline again, as OnValidate does in the editor.
            var propertyGrid = FindObjectOfType<PropertyGrid.PropertyGrid>();
            if (propertyGrid)
                propertyGrid.OnEndEdit += (sender, e) => { if (e.PropertyInfoUI.PropertyInfo.Items.Contains(this)) OnValidate(); };
        }

        /// <summary>
        /// Unity lifecycle function.
        /// </summary>
        private void Update()
        {
            if (!Singleton<PlaybackManager>.Instance)
                return;

            // Playback loop may have changed
            if (Singleton<PlaybackManager>.Instance.CurrentAnimation != _currentAnimation)
            {
                // OnValidate reinitializes from the new animation and rebuilds every table and
                // trail.
                OnValidate();
            }
        }
    }
}
