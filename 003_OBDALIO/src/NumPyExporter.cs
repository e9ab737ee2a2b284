using C3D;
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
    /// Takes the recorded animation as is, with no resampling to FrameRate, and writes nothing to
    /// path.
    /// </summary>
    public void Export(AssimpExporter assimpExporter, string path)
    {
        Animation interpolatedAnimation = assimpExporter.Animation;
    }
}
