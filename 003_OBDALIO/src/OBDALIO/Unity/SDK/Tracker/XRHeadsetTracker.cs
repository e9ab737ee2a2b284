namespace OBDALIO.Unity.SDK.Tracker
{
    /// <summary>
    /// The headset-tracking switch: tracking is on while this component is enabled.
    /// </summary>
    public class XRHeadsetTracker : Singleton<XRHeadsetTracker>
    {
        private void OnEnable()
        {
            Log("XR headset tracking on.");
        }

        private void OnDisable()
        {
            Log("XR headset tracking off.");
        }
    }
}
