namespace OBDALIO.Unity.SDK.CameraAdapters
{
    /// <summary>
    /// The camera of a desktop computer, also used when a phone build runs on the desktop.
    /// </summary>
    public class DesktopCameraAdapter : ICameraAdapter
    {
    }
}
