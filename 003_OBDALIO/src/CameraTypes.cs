/// <summary>
/// Camera source kinds, where Unknown is -1 so that zero means OpenCVCamera.
/// </summary>
public enum CameraTypes
{
    Unknown = -1,
    OpenCVCamera = 0,
    Basler = 1,
    VideoFile = 2,
    AR51Vision = 3,
    GeniCam = 4,
    PS4Eye = 5,
    NVVideoDecoder = 6,
    PhoneCamera = 7,
}
