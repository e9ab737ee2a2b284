using C3D;
using System.Collections.Generic;
using System.Linq;
using NumSharp;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Recorder;
using OBDALIO.Filters;
using UnityEngine;
using OBDALIO.Unity.SDK.Exporters;
using OBDALIO.Unity.SDK.Exporters.Biomechanics;
using Animation = OBDALIO.Unity.SDK.Recorder.Animation;

public class NumPyExporter
{
    public float FrameRate { get; set; }

    public NumPyExporter(float frameRate)
    {
        FrameRate = frameRate;
    }

    /// <summary>
    /// Writes the curves the C3D export writes, resampled and smoothed as it does, to a NumPy
    /// archive: "labels" (points), "positions" (frames x points x 3, metres, in the C3D axes: x is
    /// the engine's z, y its -x, z its y), "time" (frames, seconds) and "frame_rate".
    /// </summary>
    public void Export(AssimpExporter assimpExporter, string path)
    {
        Animation interpolatedAnimation = assimpExporter.Animation.Interpolate(Mathf.RoundToInt(FrameRate));
        var points = interpolatedAnimation.AnimationCurves.Values.Where(c => c.IsC3DPoint).ToArray();
        var tracks = points.Select(c => GaussianFilter.Apply(c.Positions.Select(p => p.Value).ToArray(), 15, 8f)).ToArray();

        // All curves of an interpolated animation span the same frames.
        int frameCount = tracks.Length > 0 ? tracks[0].Length : 0;
        var positions = new float[frameCount, tracks.Length, 3];
        var time = new float[frameCount];
        for (int i = 0; i < frameCount; i++)
        {
            time[i] = i / FrameRate;
            for (int p = 0; p < tracks.Length; p++)
            {
                var position = tracks[p][i];
                positions[i, p, 0] = position.z;
                positions[i, p, 1] = -position.x;
                positions[i, p, 2] = position.y;
            }
        }

        np.savez(path, new Dictionary<string, NDArray>
        {
            ["labels"] = np.array(points.Select(c => c.Name).ToArray()),
            ["positions"] = np.array(positions),
            ["time"] = np.array(time),
            ["frame_rate"] = np.array(new[] { FrameRate }),
        });
        this.Log($"Exported {tracks.Length} points, {frameCount} frames to {path}.");
    }
}
