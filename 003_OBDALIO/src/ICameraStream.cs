/*
 * A camera stream that exposes its frame texture, its requested settings, its measured frame rate
 * and a Stop call.
 */
using UnityEngine;

public interface ICameraStream
{
    bool IsStreaming { get; }
    int Width { get; }
    int Height { get; }
    int FrameRate { get; }
    int Quality { get; }
    Texture Texture { get; }
    float ActualFrameRate { get; }
    Bounds UploadedBounds2D { get; }
    void Stop();
}
