using UnityEngine;

namespace OBDALIO.Unity.SDK.Playback
{
    /// <summary>
    /// Where the frames of one recording file are placed when several are played together: its
    /// ids get a prefix, its times an offset and its positions a transform.
    /// </summary>
    public interface IKeyframeSource
    {
        string Prefix { get; set; }

        double Offset(double time);

        Vector3[] Transform(Vector3[] positions);

        Vector3 Transform(Vector3 position);
    }
}
