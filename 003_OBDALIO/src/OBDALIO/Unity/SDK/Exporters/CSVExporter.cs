/*
 * Writes a recorded animation to CSV files beside a given path. Each tracked item gets one file
 * holding its pose and its first child's pose per frame. Each person gets a joint-positions file
 * and a biomechanics-angles file. All rows are resampled at FrameRate, so row i sits at time
 * i/FrameRate, and a ServerTime column adds the animation's server start timestamp. Biomechanics
 * columns are found by reflection over FullBodyAngles and filled by stepping a KinematicsManager
 * frame by frame over the curve positions. Progress goes through OnProgress: items take 0–0.3 of
 * the bar and skeletons 0.3–1.
 */
using OBDALIO.Biomech;
using OBDALIO.Unity.SDK.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

using static OBDALIO.Unity.SDK.Recorder.RecorderManager;
using OBDALIO.Filters;
using OBDALIO.MocapUI;

using Object = UnityEngine.Object;
using Animation = OBDALIO.Unity.SDK.Recorder.Animation;
using AnimationCurve = OBDALIO.Unity.SDK.Recorder.AnimationCurve;
using Range = OBDALIO.MocapUI.Range;

namespace OBDALIO.Unity.SDK.Exporters
{
    public class CSVExporter
    {
        /// <summary>
        /// Samples per second. Interpolation uses the rounded value while the time columns use it
        /// unrounded, so 29.97 resamples at 30 but row i is stamped i/29.97.
        /// </summary>
        public float FrameRate { get; set; }

        public CSVExporter(float frameRate)
        {
            FrameRate = frameRate;
        }

        /// <summary>
        /// Names a column after the joint at the bone's near end, so LeftUpperArm becomes
        /// "LeftShoulder" and LeftShoulder becomes "LeftClavicle". Bones not listed keep their enum
        /// name.
        /// </summary>
        static string GetHumanReadableName(HumanBodyBones humanBodyBones)
        {
            switch (humanBodyBones)
            {
                case HumanBodyBones.Hips:
                    return "Hips";
                case HumanBodyBones.LeftUpperLeg:
                    return "LeftHip";
                case HumanBodyBones.RightUpperLeg:
                    return "RightHip";
                case HumanBodyBones.LeftLowerLeg:
                    return "LeftKnee";
                case HumanBodyBones.RightLowerLeg:
                    return "RightKnee";
                case HumanBodyBones.LeftFoot:
                    return "LeftAnkle";
                case HumanBodyBones.RightFoot:
                    return "RightAnkle";
                case HumanBodyBones.Spine:
                    return "Spine";
                case HumanBodyBones.LeftShoulder:
                    return "LeftClavicle";
                case HumanBodyBones.RightShoulder:
                    return "RightClavicle";
                case HumanBodyBones.LeftUpperArm:
                    return "LeftShoulder";
                case HumanBodyBones.RightUpperArm:
                    return "RightShoulder";
                case HumanBodyBones.LeftLowerArm:
                    return "LeftElbow";
                case HumanBodyBones.RightLowerArm:
                    return "RightElbow";
                case HumanBodyBones.LeftHand:
                    return "LeftWrist";
                case HumanBodyBones.RightHand:
                    return "RightWrist";
                default:
                    return humanBodyBones.ToString();
            }
        }

        /// <summary>
        /// Replaces each character the platform forbids in file names with '-', so "a/b" becomes
        /// "a-b".
        /// </summary>
        static string GetValidFilename(string filename)
        {
            var validFilename = filename;
            foreach(var c in Path.GetInvalidFileNameChars())
            {
                validFilename = validFilename.Replace(c, '-');
            }
            return validFilename;
        }
        /// <summary>
        /// Returns identity when there is no prefab or it has no children, which makes the pivot
        /// columns equal the item's own pose.
        /// </summary>
        Matrix4x4 GetChildToParentMatrix(GameObject gameObject)
        {
            if (gameObject == null || gameObject.transform.childCount == 0)
            {
                return Matrix4x4.identity;
            }
            var child = gameObject.transform.GetChild(0);
            return child.localToParentMatrix();
        }
        /// <summary>
        /// Writes 14 columns per row. The row count is the larger of the interpolated position
        /// count and the filtered rotation count.
        /// </summary>
        void ExportItem(string filename, Animation animation, AnimationCurve curve, char separator = ',')
        {
            using (StreamWriter item = File.CreateText(filename))
            {
                item.Write($"ServerTime{separator}Time{separator}Pos X{separator}Pos Y{separator}Pos Z{separator}Euler X{separator}Euler Y{separator}Euler Z");
                item.Write($"{separator}Pivot Pos X{separator}Pivot Pos Y{separator}Pivot Pos Z{separator}Pivot Euler X{separator}Pivot Euler Y{separator}Pivot Euler Z");
                item.WriteLine();

                var combinedCurve = curve.Interpolate(Mathf.RoundToInt(FrameRate));
                var combinedPosition = combinedCurve.Positions;
                var combinedRotations = combinedCurve.GetEulerFilteredRotations();

                var count = Mathf.Max(combinedPosition.Count, combinedRotations.Count);

                // Scene objects are read through UnityThread.Invoke, and this call blocks until
                // that read completes.
                var get_transform_task = UnityThread.Invoke(() => GetChildToParentMatrix(curve.Prefab));
                get_transform_task.Wait();
                var transform = get_transform_task.Result;

                var lastEulerAngles = Vector3.zero;

                for (var i = 0; i < count; i++)
                {
                    var time = i / FrameRate;
                    item.Write(animation.ServerStartTimestamp + time);
                    item.Write(separator);
                    item.Write(time);
                    item.Write(separator);

                    var position = combinedPosition[i].Value;
                    // Euler columns come from the filtered rotation list, while the pivot pose
                    // below uses the raw quaternion.
                    var rotation = combinedCurve.Rotations[i].Value;
                    var euler = combinedRotations[i].Value;

                    item.Write(position.x);
                    item.Write(separator);
                    item.Write(position.y);
                    item.Write(separator);
                    item.Write(position.z);
                    item.Write(separator);

                    item.Write(euler.x);
                    item.Write(separator);
                    item.Write(euler.y);
                    item.Write(separator);
                    item.Write(euler.z);
                    item.Write(separator);

                    (Matrix4x4.TRS(position, rotation, Vector3.one) * transform)
                        .Decompose(out var p, out var r, out var s);

                    // p and r come from composing the item pose with the child offset, so they
                    // give the first child's pose in the same frame as the item's pose.
                    item.Write(p.x);
                    item.Write(separator);
                    item.Write(p.y);
                    item.Write(separator);
                    item.Write(p.z);
                    item.Write(separator);

                    // Filtering against the previous row keeps the angles continuous across
                    // wraparound. Row 0 has nothing before it, so it is written raw.
                    var eulerAngles = i > 0
                        ? r.eulerAngles.EulerFilter(lastEulerAngles)
                        : r.eulerAngles;

                    lastEulerAngles = eulerAngles;

                    item.Write(eulerAngles.x);
                    item.Write(separator);
                    item.Write(eulerAngles.y);
                    item.Write(separator);
                    item.Write(eulerAngles.z);

                    item.WriteLine();
                }
            }
        }
        /// <summary>
        /// Writes one file per item, named base_&lt;itemId&gt;.csv. Progress is reported after each
        /// file using the count before it was incremented. With 4 items in 0–0.3, the reports are
        /// 0, 0.075, 0.15 and 0.225. With no items, only the opening report is sent.
        /// </summary>
        void ExportItems(string baseFileName, Animation animation, char separator, Range progressRange)
        {
            InvokeProgress("CSV: Exporting items to " + baseFileName, progressRange.Min);

            var count = 0;
            float size = animation.AnimationCurvesByItemId.Count;
            foreach (var entry in animation.AnimationCurvesByItemId)
            {
                var itemId = entry.Key;
                var curve = entry.Value;

                var file = baseFileName + "_" + GetValidFilename(entry.Key) + ".csv";

                ExportItem(file, animation, curve, separator);

                float progress = progressRange.Lerp(count++ / size);
                InvokeProgress("CSV: Exporting " + entry.Key + " to " + file, progress);
            }
        }

        /// <summary>
        /// The result is indexed by (int)HumanBodyBones, so the input must cover every index. Bones
        /// without a curve stay null. Only positions are smoothed; rotations keep their
        /// interpolated values.
        /// </summary>
        AnimationCurve[] InterpolateAndFilterCurves(AnimationCurve[] humanBoneCurves)
        {
            var curves = new AnimationCurve[AllHumanBodyBones.Length];
            foreach (var humanBodyBone in AllHumanBodyBones)
            {
                var index = (int)humanBodyBone;
                var curve = humanBoneCurves[index];
                if (curve != null)
                {
                    curves[index] = curve.Interpolate(Mathf.RoundToInt(FrameRate));

                    var filteredPositions = GaussianFilter.Apply(curves[index].Positions, 15, 8f);
                    // Replaces the positions in place on the curve returned by Interpolate.
                    curves[index].Positions.Clear();
                    curves[index].Positions.AddRange(filteredPositions);
                }
            }
            return curves;
        }

        /// <summary>
        /// Writes three columns per bone in AllHumanBodyBones order, and the row count comes from
        /// the longest curve. A bone with no sample for a row is written as 0,0,0, so every row has
        /// the same width.
        /// </summary>
        void ExportSkeletonPositions(string file, Animation animation, AnimationCurve[] humanBoneCurves, char separator, Range progressRange)
        {
            var status = "Exporting skeleton positions to: " + file;
            InvokeProgress(status, progressRange.Min);

            using (StreamWriter csv = File.CreateText(file))
            {
                // Write CSV Header:
                csv.Write("ServerTime");
                csv.Write(separator);

                csv.Write("Time");
                csv.Write(separator);

                foreach (var humanBodyBone in AllHumanBodyBones)
                {
                    var humanBodyBoneName = GetHumanReadableName(humanBodyBone);

                    csv.Write(humanBodyBoneName);
                    csv.Write(" Pos X");
                    csv.Write(separator);

                    csv.Write(humanBodyBoneName);
                    csv.Write(" Pos Y");
                    csv.Write(separator);

                    csv.Write(humanBodyBoneName);
                    csv.Write(" Pos Z");
                    csv.Write(separator);
                }

                csv.WriteLine();


                // Null curves count as zero length.
                var count = humanBoneCurves.Max(c => c?.Positions.Count ?? 0);
                for (int i = 0; i < count; i++)
                {
                    var time = i / FrameRate;
                    csv.Write(animation.ServerStartTimestamp + time);
                    csv.Write(separator);

                    csv.Write(time);
                    csv.Write(separator);

                    foreach (var humanBodyBone in AllHumanBodyBones)
                    {
                        var index = (int)humanBodyBone;

                        var curve = humanBoneCurves[index];
                        var positions = curve?.Positions;

                        if (positions?.Count > i)
                        {
                            csv.Write(positions[i].Value.x);
                            csv.Write(separator);

                            csv.Write(positions[i].Value.y);
                            csv.Write(separator);

                            csv.Write(positions[i].Value.z);
                            csv.Write(separator);
                        }
                        else
                        {
                            csv.Write('0');
                            csv.Write(separator);

                            csv.Write('0');
                            csv.Write(separator);

                            csv.Write('0');
                            csv.Write(separator);
                        }
                    }
                    csv.WriteLine();

                    // Rounding to two decimals limits updates to about 100. With count 250, i = 0
                    // gives 0.00 and i = 2 gives 0.01, and InvokeProgressIfChanged drops the
                    // repeats.
                    var progress = Math.Round((i + 1) / (float)count, 2);
                    InvokeProgressIfChanged(status, progressRange.Lerp(progress));
                }
            }
        }
        /// <summary>
        /// Every public float field inside every public struct field of FullBodyAngles becomes a
        /// column named "&lt;Parent&gt; &lt;Child&gt;", paired with a getter. The header and the
        /// getters are built in the same loop, so getter k always feeds column k. Fields of any
        /// other type are skipped.
        /// </summary>
        Func<FullBodyAngles, float>[] WriteBioMechanicsHeader(StreamWriter csv, char separator)
        {
            List<Func<FullBodyAngles, float>> headers = new List<Func<FullBodyAngles, float>>();

            var fields = typeof(FullBodyAngles).GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var parentField in fields)
            {
                var parentType = parentField.FieldType;
                if (parentType.IsValueType)
                {
                    var fieldsofBone = parentType.GetFields(BindingFlags.Instance | BindingFlags.Public);
                    foreach (var field in fieldsofBone)
                    {
                        if (field.FieldType == typeof(float))
                        {
                            csv.Write(parentField.Name);
                            csv.Write(' ');
                            csv.Write(field.Name);
                            csv.Write(separator);

                            var pf = parentField;
                            var sf = field;

                            // Reads the outer struct as a boxed copy, then reads the float field
                            // from that copy.
                            headers.Add((FullBodyAngles b) => (float)sf.GetValue(pf.GetValue(b)));
                        }
                    }
                }
            }

            csv.WriteLine();
            return headers.ToArray();
        }

        /// <summary>
        /// The estimator serves curve positions at its current Frame. Each pass computes kinematics
        /// for that frame, writes one row, then advances Frame.
        /// </summary>
        void ExportSkeletonBioMechanics(string file, Animation animation, AnimationCurve[] humanBoneCurves, char separator, Range progressRange)
        {
            var status = "Exporting Bio-Mechanics Angles to: " + file;
            InvokeProgress(status, progressRange.Min);

            var estimator = new AnimationHumanBonePositionEstimator(humanBoneCurves);
            var kinematics = new KinematicsManager(estimator, null, null);

            using (StreamWriter csv = File.CreateText(file))
            {
                // Write CSV Header:
                csv.Write("ServerTime");
                csv.Write(separator);

                csv.Write("Time");
                csv.Write(separator);

                var headers = WriteBioMechanicsHeader(csv, separator);

                var count = humanBoneCurves.Max(c => c?.Positions.Count ?? 0);
                estimator.Frame = 0;
                // Runs up to the longest curve. Beyond a shorter bone's end, the estimator reports
                // that bone as unavailable.
                while (estimator.Frame < count)
                {
                    var latestFrame = kinematics.ComputeFrame();

                    var time = estimator.Frame / FrameRate;
                    csv.Write(animation.ServerStartTimestamp + time);
                    csv.Write(separator);

                    csv.Write(time);
                    csv.Write(separator);

                    foreach (var header in headers)
                    {
                        var value = header(latestFrame);
                        csv.Write(value);
                        csv.Write(separator);
                    }

                    csv.WriteLine();

                    var progress = Math.Round((estimator.Frame + 1) / (float)count, 2);
                    InvokeProgressIfChanged(status, progressRange.Lerp(progress));

                    estimator.Frame++;
                }
            }
            // This extra call runs with Frame equal to count, where the estimator returns no
            // position for any bone.
            kinematics.ComputeFrame();
        }
        /// <summary>
        /// Person k of n gets the slice from k/n to (k+1)/n of the range. The positions file takes
        /// the first part up to range.Mid and the biomechanics file the rest. Both use the same
        /// interpolated, filtered curves.
        /// </summary>
        void ExportSkeletons(string baseFileName, Animation animation, char separator, Range progressRange)
        {
            var count = 0;
            float size = animation.AnimationCurvesByPersonId.Count;
            foreach (var entry in animation.AnimationCurvesByPersonId)
            {
                var range = new Range()
                {
                    Min = progressRange.Lerp(count / size),
                    Max = progressRange.Lerp(++count / size),
                };

                var personId = entry.Key;
                var curves = entry.Value;
                var interpolatedCurves = InterpolateAndFilterCurves(curves);
                
                var fileA = baseFileName + "_" + GetValidFilename(personId) + "_positions.csv";
                var rangeA = new Range(range.Min, range.Mid);
                ExportSkeletonPositions(fileA, animation, interpolatedCurves, separator, rangeA);
                
                var fileB = baseFileName + "_" + GetValidFilename(personId) + "_bio.csv";
                var rangeB = new Range(range.Mid, range.Max);
                ExportSkeletonBioMechanics(fileB, animation, interpolatedCurves, separator, rangeB);
            }
        }

        public event ProgressEventHandler OnProgress;

        void InvokeProgress(string status, float progress)
        {
            OnProgress?.Invoke(status, progress);
        }

        /// <summary>
        /// Last value sent by InvokeProgressIfChanged. It starts at 0 and is never reset, so an
        /// equal value in a later export is also dropped.
        /// </summary>
        float _prevProgress;

        void InvokeProgressIfChanged(string status, float progress)
        {
            // Exact float comparison, so only identical values are suppressed.
            if (_prevProgress == progress)
            {
                return;
            }
            _prevProgress = progress;
            OnProgress?.Invoke(status, _prevProgress);
        }

        /// <summary>
        /// Drops the path's extension and uses the rest as a prefix. For example, "out/run.fbx"
        /// produces "out/run_&lt;item&gt;.csv" and "out/run_&lt;person&gt;_positions.csv". The
        /// separator is always a comma.
        /// </summary>
        public void Export(AssimpExporter assimpExporter, string path)
        {
            var animation = assimpExporter.Animation;
            var scene = assimpExporter.Scene;

            var dirName = Path.GetDirectoryName(path);
            var fileName = Path.GetFileNameWithoutExtension(path);
            var baseFileName = Path.Combine(dirName, fileName);

            InvokeProgress("Exporting CSV to " + path, 0.01f);

            var separator = ',';
            ExportItems(baseFileName, animation, separator, new Range(0f, 0.3f));
            ExportSkeletons(baseFileName, animation, separator, new Range(0.3f, 1f));
        }

        /// <summary>
        /// Serves IHumanBonePositionEstimator from recorded curves, returning each bone's position
        /// at Frame. Frame is a public field that the exporter advances.
        /// </summary>
        private class AnimationHumanBonePositionEstimator : IHumanBonePositionEstimator
        {
            public readonly AnimationCurve[] HumanBoneCurves;
            public int Frame;

            public AnimationHumanBonePositionEstimator(AnimationCurve[] humanBoneCurves)
            {
                HumanBoneCurves = humanBoneCurves;
            }

            public bool TryGetPosition(HumanBodyBones bone, out Vector3 position)
            {
                var index = (int)bone;
                // Returns false with a zero vector when the array is null or too short, the bone's
                // curve is null, or Frame is past its last sample.
                if (HumanBoneCurves?.Length > index &&
                    HumanBoneCurves[index]?.Positions.Count > Frame)
                {
                    position = HumanBoneCurves[index].Positions[Frame].Value;
                    return true;
                }
                position = Vector3.zero;
                return false;
            }
        }
    }
}
