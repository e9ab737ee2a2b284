using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OBDALIO.Unity.SDK.Recorder
{
    /// <summary>
    /// The keyframes of one transform over a take: its world and local positions and rotations and
    /// its local scale. Times are seconds from the start of the take.
    /// </summary>
    public class AnimationCurve
    {
        /// <summary>
        /// Reduce drops a key when its neighbours give it back within these: metres and degrees.
        /// </summary>
        public const float PositionTolerance = 1e-4f, RotationTolerance = 0.05f;

        /// <summary>
        /// Reduce keeps at least one key in this many, so a slow drift is never dropped whole.
        /// </summary>
        public const int MaxReducedSpan = 30;

        public AnimationCurve(string name, string shortPath)
        {
            Name = name;
            ShortPath = shortPath;
        }

        public IDictionary<string, object> MetaData { get; } = new Dictionary<string, object>();

        public string Name { get; set; }

        /// <summary>
        /// The transform's path from its root, e.g. "Mannequin 1/Hips/Spine".
        /// </summary>
        public string ShortPath { get; set; }

        /// <summary>
        /// Exported as a marker track (C3D, NumPy).
        /// </summary>
        public bool IsC3DPoint { get; set; }

        /// <summary>
        /// The object the transform belongs to, for a tracked item its model.
        /// </summary>
        public GameObject Prefab { get; set; }

        public List<Vector3Keyframe> Positions { get; } = new List<Vector3Keyframe>();

        public List<Vector3Keyframe> LocalPositions { get; } = new List<Vector3Keyframe>();

        public List<Vector3Keyframe> LocalScale { get; } = new List<Vector3Keyframe>();

        public List<QuaternionKeyframe> Rotations { get; } = new List<QuaternionKeyframe>();

        public List<QuaternionKeyframe> LocalRotations { get; } = new List<QuaternionKeyframe>();

        /// <summary>
        /// The time of the last key of any list; 0 for an empty curve.
        /// </summary>
        public double EndTime => new[]
        {
            Positions.LastOrDefault()?.Time ?? 0, LocalPositions.LastOrDefault()?.Time ?? 0, LocalScale.LastOrDefault()?.Time ?? 0,
            Rotations.LastOrDefault()?.Time ?? 0, LocalRotations.LastOrDefault()?.Time ?? 0,
        }.Max();

        /// <summary>
        /// Adds the transform's pose at the time. A time not after the last key's is ignored, so a
        /// frame recorded twice gives one key.
        /// </summary>
        public void Record(Transform transform, float time)
        {
            if (Positions.Count > 0 && Positions[Positions.Count - 1].Time >= time)
            {
                return;
            }
            Positions.Add(new Vector3Keyframe(time, transform.position));
            LocalPositions.Add(new Vector3Keyframe(time, transform.localPosition));
            LocalScale.Add(new Vector3Keyframe(time, transform.localScale));
            Rotations.Add(new QuaternionKeyframe(time, transform.rotation));
            LocalRotations.Add(new QuaternionKeyframe(time, transform.localRotation));
        }

        /// <summary>
        /// The curve sampled at the frame rate from time 0 to its end: key i is at i / frameRate.
        /// Before its first key a list holds the first value, after its last the last one.
        /// </summary>
        public AnimationCurve Interpolate(int frameRate)
        {
            return Interpolate(frameRate, EndTime);
        }

        internal AnimationCurve Interpolate(int frameRate, double endTime)
        {
            if (frameRate <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(frameRate), frameRate, "The frame rate must be positive.");
            }
            var count = (int)Math.Floor(endTime * frameRate + 1e-6) + 1;
            var curve = CopyHeader();
            curve.Positions.AddRange(Resample(Positions, frameRate, count));
            curve.LocalPositions.AddRange(Resample(LocalPositions, frameRate, count));
            curve.LocalScale.AddRange(Resample(LocalScale, frameRate, count));
            curve.Rotations.AddRange(Resample(Rotations, frameRate, count));
            curve.LocalRotations.AddRange(Resample(LocalRotations, frameRate, count));
            return curve;
        }

        /// <summary>
        /// The curve without the keys that linear interpolation between the kept ones gives back
        /// within the tolerances; the first and last keys are kept. The local positions and
        /// rotations keep every key: the FBX export smooths them over a fixed number of keys.
        /// </summary>
        public AnimationCurve Reduce()
        {
            var curve = CopyHeader();
            curve.Positions.AddRange(Reduce(Positions, k => k.Time, (a, b, t) => Vector3.Lerp(a.Value, b.Value, t), (k, v) => (k.Value - v).magnitude <= PositionTolerance));
            curve.LocalPositions.AddRange(LocalPositions);
            curve.LocalScale.AddRange(Reduce(LocalScale, k => k.Time, (a, b, t) => Vector3.Lerp(a.Value, b.Value, t), (k, v) => (k.Value - v).magnitude <= PositionTolerance));
            curve.Rotations.AddRange(Reduce(Rotations, k => k.Time, (a, b, t) => Quaternion.Slerp(a.Value, b.Value, t), (k, v) => Quaternion.Angle(k.Value, v) <= RotationTolerance));
            curve.LocalRotations.AddRange(LocalRotations);
            return curve;
        }

        /// <summary>
        /// The local rotations as Euler angles kept continuous from key to key (see the static form).
        /// </summary>
        public List<Vector3Keyframe> GetEulerFilteredRotations()
        {
            return GetEulerFilteredRotations(LocalRotations);
        }

        /// <summary>
        /// Euler angles in degrees, each in 0..360 as the engine gives them.
        /// </summary>
        public static List<Vector3Keyframe> GetEulerRotations(List<QuaternionKeyframe> rotations)
        {
            return rotations.Select(r => new Vector3Keyframe(r.Time, r.Value.eulerAngles)).ToList();
        }

        /// <summary>
        /// Euler angles in degrees, each angle shifted by whole turns to within 180 degrees of the
        /// key before, so 350 after 10 becomes -10 and a curve has no jumps of a turn.
        /// </summary>
        public static List<Vector3Keyframe> GetEulerFilteredRotations(List<QuaternionKeyframe> rotations)
        {
            var result = new List<Vector3Keyframe>(rotations.Count);
            var previous = Vector3.zero;
            foreach (var rotation in rotations)
            {
                var euler = rotation.Value.eulerAngles;
                if (result.Count > 0)
                {
                    euler = euler.EulerFilter(previous);
                }
                previous = euler;
                result.Add(new Vector3Keyframe(rotation.Time, euler));
            }
            return result;
        }

        private AnimationCurve CopyHeader()
        {
            return new AnimationCurve(Name, ShortPath) { IsC3DPoint = IsC3DPoint, Prefab = Prefab };
        }

        private static IEnumerable<Vector3Keyframe> Resample(List<Vector3Keyframe> keys, int frameRate, int count)
        {
            return Resample(keys, frameRate, count, k => k.Time, (a, b, t) => Vector3.Lerp(a.Value, b.Value, t), (t, v) => new Vector3Keyframe(t, v));
        }

        private static IEnumerable<QuaternionKeyframe> Resample(List<QuaternionKeyframe> keys, int frameRate, int count)
        {
            return Resample(keys, frameRate, count, k => k.Time, (a, b, t) => Quaternion.Slerp(a.Value, b.Value, t), (t, v) => new QuaternionKeyframe((float)t, v));
        }

        private static IEnumerable<TKey> Resample<TKey, TValue>(List<TKey> keys, int frameRate, int count,
            Func<TKey, double> time, Func<TKey, TKey, float, TValue> interpolate, Func<double, TValue, TKey> create)
        {
            if (keys.Count == 0)
            {
                yield break;
            }
            var k = 0;
            for (int i = 0; i < count; i++)
            {
                var t = (double)i / frameRate;
                while (k + 1 < keys.Count && time(keys[k + 1]) <= t)
                {
                    k++;
                }
                var a = keys[k];
                if (t <= time(a) || k + 1 == keys.Count)
                {
                    yield return create(t, interpolate(a, a, 0f));
                    continue;
                }
                var b = keys[k + 1];
                yield return create(t, interpolate(a, b, (float)((t - time(a)) / (time(b) - time(a)))));
            }
        }

        private static List<TKey> Reduce<TKey, TValue>(List<TKey> keys, Func<TKey, double> time,
            Func<TKey, TKey, float, TValue> interpolate, Func<TKey, TValue, bool> isNear)
        {
            if (keys.Count <= 2)
            {
                return keys.ToList();
            }
            var result = new List<TKey> { keys[0] };
            var anchor = 0;
            for (int next = 2; next < keys.Count; next++)
            {
                // Every key between the last kept one and the next must lie on their segment.
                var a = keys[anchor];
                var b = keys[next];
                var span = time(b) - time(a);
                var isOnSegment = next - anchor <= MaxReducedSpan;
                for (int i = anchor + 1; i < next && isOnSegment; i++)
                {
                    var t = span > 0 ? (float)((time(keys[i]) - time(a)) / span) : 0f;
                    isOnSegment = isNear(keys[i], interpolate(a, b, t));
                }
                if (!isOnSegment)
                {
                    anchor = next - 1;
                    result.Add(keys[anchor]);
                }
            }
            result.Add(keys[keys.Count - 1]);
            return result;
        }
    }
}
