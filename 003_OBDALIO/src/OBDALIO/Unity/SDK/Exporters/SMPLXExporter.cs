using System.Collections.Generic;
using System.IO;
using System.Linq;
using NumSharp;
using OBDALIO.Unity.SDK.Recorder;
using UnityEngine;
using AnimationCurve = OBDALIO.Unity.SDK.Recorder.AnimationCurve;

namespace OBDALIO.Unity.SDK.Exporters
{
    /// <summary>
    /// Writes each person's motion as SMPL-X body parameters, one NumPy archive per person named
    /// after the path and the person ("take_3.npz" for person 3 of "take.SMPLX"), resampled at the
    /// frame rate: "trans" (frames x 3, the hips' position in metres), "root_orient" (frames x 3,
    /// the hips' rotation) and "pose_body" (frames x 63, the 21 body joints' rotations relative to
    /// their parents), rotations as axis-angle vectors in radians, all right-handed with y up (the
    /// engine's x negated), and "mocap_frame_rate".
    /// </summary>
    public class SMPLXExporter
    {
        /// <summary>
        /// The bones of SMPL-X's 21 body joints, in its order.
        /// </summary>
        private static readonly HumanBodyBones[] BodyJoints =
        {
            HumanBodyBones.LeftUpperLeg, HumanBodyBones.RightUpperLeg, HumanBodyBones.Spine,
            HumanBodyBones.LeftLowerLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.Chest,
            HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot, HumanBodyBones.UpperChest,
            HumanBodyBones.LeftToes, HumanBodyBones.RightToes, HumanBodyBones.Neck,
            HumanBodyBones.LeftShoulder, HumanBodyBones.RightShoulder, HumanBodyBones.Head,
            HumanBodyBones.LeftUpperArm, HumanBodyBones.RightUpperArm, HumanBodyBones.LeftLowerArm,
            HumanBodyBones.RightLowerArm, HumanBodyBones.LeftHand, HumanBodyBones.RightHand,
        };

        public int FrameRate { get; set; }

        public SMPLXExporter(int frameRate)
        {
            FrameRate = frameRate;
        }

        public void Export(AssimpExporter assimpExporter, string path)
        {
            var animation = assimpExporter.Animation.Interpolate(FrameRate);
            var baseFileName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileNameWithoutExtension(path));
            if (animation.AnimationCurvesByPersonId.Count == 0)
            {
                this.LogWarning($"No person in {animation.Name}, nothing exported to {path}.");
            }
            foreach (var pair in animation.AnimationCurvesByPersonId)
            {
                var file = $"{baseFileName}_{string.Concat(pair.Key.Split(Path.GetInvalidFileNameChars()))}.npz";
                np.savez(file, GetParameters(pair.Value));
                this.Log($"Exported person {pair.Key} to {file}.");
            }
        }

        private Dictionary<string, NDArray> GetParameters(AnimationCurve[] boneCurves)
        {
            var hips = boneCurves[(int)HumanBodyBones.Hips];
            var count = boneCurves.Max(c => c?.Positions.Count ?? 0);
            var trans = new float[count, 3];
            var rootOrient = new float[count, 3];
            var poseBody = new float[count, 3 * BodyJoints.Length];
            for (int i = 0; i < count; i++)
            {
                if (hips != null && i < hips.Positions.Count)
                {
                    var p = hips.Positions[i].Value;
                    Set(trans, i, 0, new Vector3(-p.x, p.y, p.z));
                    Set(rootOrient, i, 0, ToAxisAngle(hips.Rotations[i].Value));
                }
                for (int j = 0; j < BodyJoints.Length; j++)
                {
                    var curve = boneCurves[(int)BodyJoints[j]];
                    if (curve != null && i < curve.LocalRotations.Count)
                    {
                        Set(poseBody, i, 3 * j, ToAxisAngle(curve.LocalRotations[i].Value));
                    }
                }
            }
            return new Dictionary<string, NDArray>
            {
                ["trans"] = np.array(trans),
                ["root_orient"] = np.array(rootOrient),
                ["pose_body"] = np.array(poseBody),
                ["mocap_frame_rate"] = np.array(new float[] { FrameRate }),
            };
        }

        private static void Set(float[,] values, int row, int column, Vector3 v)
        {
            values[row, column] = v.x;
            values[row, column + 1] = v.y;
            values[row, column + 2] = v.z;
        }

        /// <summary>
        /// The rotation, mirrored to the right-handed frame, as its axis times its angle in
        /// radians (the shorter way round).
        /// </summary>
        private static Vector3 ToAxisAngle(Quaternion rotation)
        {
            var q = new Quaternion(rotation.x, -rotation.y, -rotation.z, rotation.w);
            if (q.w < 0)
            {
                q = new Quaternion(-q.x, -q.y, -q.z, -q.w);
            }
            var sinHalf = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z);
            if (sinHalf < 1e-7f)
            {
                return Vector3.zero;
            }
            var angle = 2f * Mathf.Atan2(sinHalf, q.w);
            return new Vector3(q.x, q.y, q.z) * (angle / sinHalf);
        }
    }
}
