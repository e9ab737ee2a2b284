namespace OBDALIO.Unity.SDK.CameraAdapters
{
    /// <summary>
    /// The camera of a phone or AR device.
    /// </summary>
    public class AndroidCameraAdapter : ICameraAdapter
    {
    }
}
