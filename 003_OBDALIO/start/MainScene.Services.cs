using OBDALIO.Mocap;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Tracker;
using UnityEngine;
using UnityEngine.UI;

// The services: the registry manager (it finds the registration server and follows who registered there),
// the platform's camera adapters, and the device counters with the headset-tracking switch.
public static partial class MainScene
{
    public static ServiceManager ServiceManager { get; private set; }
    public static RegistrationController Registration { get; private set; }
    public static XRHeadsetTracker HeadsetTracker { get; private set; }

    static partial void BuildServices()
    {
        // Built inactive and woken at once, as a loaded scene is, so that each Awake finds its fields set.
        var services = new GameObject("Services");
        services.SetActive(false);
        ServiceManager = services.AddComponent<ServiceManager>();
        services.AddComponent<PlatformInitializer>();
        HeadsetTracker = services.AddComponent<XRHeadsetTracker>();
        HeadsetTracker.enabled = false;
        services.SetActive(true);

        var registration = Panel("Registration");
        registration.gameObject.SetActive(false);
        Registration = registration.gameObject.AddComponent<RegistrationController>();
        Registration.CvsCameraCounter = Counter("CVS Cameras", registration);
        Registration.MobileCounter = Counter("Phones", registration);
        Registration.XRCounter = Counter("XR Devices", registration);
        Registration.ToggleXRHeadsetTracking = Ui<Button>("Toggle XR Headset Tracking", registration);
        Ui<Text>("Label", Registration.ToggleXRHeadsetTracking.transform).text = "XR Tracking";
        registration.gameObject.SetActive(true);
    }

    static Text Counter(string name, Transform parent)
    {
        var counter = Ui<Text>(name + " Counter", parent);
        counter.text = "0";
        return counter;
    }
}
