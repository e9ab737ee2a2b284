/*
 * Holds the state of one VideoCamera stream: the settings written by StartStreamingAsync, the
 * texture the camera's coroutine replaces and the IsStreaming flag that Stop clears to end that
 * coroutine. ActualFrameRate simply reports the requested rate, and UploadedBounds2D spans the
 * unit square centered at 0.5.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoCameraStream : ICameraStream
{
    private VideoPlayer _player;
    public VideoCamera Camera { get; private set; }
    public bool IsStreaming { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int FrameRate { get; set; }
    public int Quality { get; set; }
    public Texture Texture { get; set; }
    public float ActualFrameRate => FrameRate;
    public Bounds UploadedBounds2D { get; private set; } = new Bounds(0.5f * Vector3.one, Vector3.one);

    public VideoCameraStream(VideoCamera camera, VideoPlayer videoPlayer)
    {
        Camera = camera;
        _player = videoPlayer;
    }

    public void Stop()
    {
        IsStreaming = false;
    }
}
