using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using OBDALIO.GRPC.CVS;
using OBDALIO.Unity.SDK;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// The point clouds of the calibration visualization: one per id the messages name, and a debug cloud
/// to check the display without a calibration service.
/// </summary>
public partial class CalibrationVisualizationController
{
    /// <summary>
    /// A sphere of 1 m, 500 points spread evenly over it. It is built once and kept serialized in
    /// DebugPoints, so each call hands out a message of its own.
    /// </summary>
    private CalibrationVisualizationMessage GetDebugMessage()
    {
        if (DebugPoints == null)
        {
            const int count = 500;
            var cloud = new PointCloudMessage { Id = "Debug" };
            for (int i = 0; i < count; i++)
            {
                var y = 1 - 2 * (i + 0.5f) / count;
                var r = Mathf.Sqrt(1 - y * y);
                var a = i * Mathf.PI * (3 - Mathf.Sqrt(5));
                cloud.Points.Add(new Vector3(r * Mathf.Cos(a), y, r * Mathf.Sin(a)).ToCore());
            }
            var message = new CalibrationVisualizationMessage { Mode = CalibrationModes.Tracking, Message = "Debug point cloud" };
            message.PointClouds.Add(cloud);
            DebugPoints = message.ToByteString();
        }
        return CalibrationVisualizationMessage.Parser.ParseFrom(DebugPoints);
    }

    /// <summary>
    /// Shows each cloud of the message, its points drawn at the size of Scale, and removes the clouds
    /// it no longer names.
    /// </summary>
    private void RefreshPointClouds(CalibrationVisualizationMessage msg)
    {
        var ids = new HashSet<string>(msg.PointClouds.Select(c => c.Id));
        foreach (var id in _pcById.Keys.Where(id => !ids.Contains(id)).ToArray())
        {
            Destroy(_pcById[id].gameObject);
            _pcById.Remove(id);
        }

        foreach (var cloud in msg.PointClouds)
        {
            GetPointCloud(cloud.Id).SetPoints(cloud.Points.Select(p => p.ToUnity()).ToArray(), Scale);
        }
    }
}
