/*
 * Turns a recorded animation into a C3D motion file. Export resamples the animation at the frame
 * rate rounded to a whole number and keeps only curves flagged as C3D points. It smooths each
 * point's position track with a Gaussian filter, converts every sample to millimetres in C3D axes
 * through ToC3D, and writes one frame per sample. Point labels and header fields are set last,
 * before saving.
 */
using System.Collections.Generic;
using C3D;
using OBDALIO.Unity.SDK.Recorder;
using System;
using System.Linq;
using OBDALIO.Filters;
using UnityEngine;
using OBDALIO.Unity.SDK.Exporters;
using Animation = OBDALIO.Unity.SDK.Recorder.Animation;
using AnimationCurve = OBDALIO.Unity.SDK.Recorder.AnimationCurve;

public class C3DExporter
{
    public float FrameRate { get; set; }

    public C3DExporter(float frameRate)
    {
        FrameRate = frameRate;
    }

    private void CreateC3DFile(List<Vector3[]> points, List<string> pointNames, float frameRate)
    {   
        // File initialization
        var c3dFile = C3DFile.Create();
    }


    /// <summary>
    /// Maps engine axes to C3D axes and scales metres to millimetres: X is the engine's z, Y its
    /// negated x and Z its y, so (1, 2, 3) m becomes (3000, -1000, 2000).
    /// </summary>
    private static C3DPoint3DData ToC3D(Vector3 p, float metersToMillimeters = 1000f)
    {
        return new C3DPoint3DData()
        {
            X = metersToMillimeters * p.z,
            Y = -metersToMillimeters * p.x,
            Z = metersToMillimeters * p.y,
            Residual = 1,
        };
    }

    public void Export(AssimpExporter assimpExporter, string path, bool isBinary = false)
    {
        Animation interpolatedAnimation = assimpExporter.Animation.Interpolate(
            Mathf.RoundToInt(FrameRate));
        int numPoints = interpolatedAnimation.AnimationCurves.Count;

        var pointNames = new List<string>(numPoints);
        var pointsPositions = new List<Vector3[]>(numPoints);
        var pointsRotations = new List<Vector3[]>(numPoints);
        foreach (AnimationCurve animationCurve in
            interpolatedAnimation.AnimationCurves.Values)
        {
            if (animationCurve.IsC3DPoint)
            {

                pointNames.Add(animationCurve.Name);

                Vector3[] pos = animationCurve.Positions
                    .Select(p => p.Value).ToArray();
                pos = GaussianFilter.Apply(pos, 15, 8f);
                pointsPositions.Add(pos);

                Vector3[] rot = animationCurve.LocalRotations
                    .Select(r => r.Value.eulerAngles).ToArray();
                
                pointsRotations.Add(rot);

            }
        }

        // The frame count comes from the first track, which holds only because every curve of the
        // resampled animation spans the same frames.
        int frameCount = pointsPositions.Count > 0 ? pointsPositions[0].Length : 0;
        int pointCount = pointNames.Count;

        var c3dFile = C3DFile.Create();

        for (int i = 0; i < frameCount; i++)
        {
            var frame = new C3DPoint3DData[pointCount];
            for (int p = 0; p < pointCount; p++)
            {
                frame[p] = ToC3D(pointsPositions[p][i]);
            }
            // Points in each frame follow pointNames order, matching the POINT LABELS parameter
            // set below.
            c3dFile.AllFrames.Add(new C3DFrame(frame));
        }
        c3dFile.Parameters.SetParameter("POINT", "LABELS", pointNames.ToArray());
        c3dFile.Header.FrameRate = FrameRate;
        c3dFile.Header.PointCount = (ushort)(pointNames.Count);
        c3dFile.Header.LastFrameIndex = (ushort)frameCount;

        // Save the created file.
        c3dFile.SaveTo(path);
    }
}
