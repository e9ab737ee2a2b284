using OBDALIO.Mocap;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Tracker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The services: the registry manager (it finds the registration server and follows who registered there),
// the platform's camera adapters, the device counters with the headset-tracking switch, and the services bar
// (the lamps of the registration server and of the camera vision server, which a double-click runs locally).
public static partial class MainScene
{
    public static ServiceManager ServiceManager { get; private set; }
    public static RegistrationController Registration { get; private set; }
    public static XRHeadsetTracker HeadsetTracker { get; private set; }
    public static ServicesController ServicesBar { get; private set; }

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

        var bar = Panel("Services Bar");
        bar.gameObject.SetActive(false);
        ServicesBar = bar.gameObject.AddComponent<ServicesController>();
        ServicesBar.OmsIndicator = Lamp("OMS", bar);
        ServicesBar.CvsIndicator = Lamp("CVS", bar);
        ServicesBar.RegistrationServiceAddressButton = Ui<Button>("OMS Address", bar);
        Ui<TextMeshProUGUI>("Text", ServicesBar.RegistrationServiceAddressButton.transform);
        ServicesBar.MainServerAddressLabel = Ui<Text>("Main Server", bar);
        ServicesBar.PropertyGrid = PropertyGrid;
        bar.gameObject.SetActive(true);
    }

    // A status lamp: its On child shows while the service is connected, its Off child otherwise.
    static ServiceIndicator Lamp(string name, Transform parent)
    {
        var lamp = Ui<ServiceIndicator>(name + " Indicator", parent);
        var on = Panel("On", lamp.transform).gameObject;
        var off = Panel("Off", lamp.transform).gameObject;
        on.SetActive(false);
        lamp.ActivateWhenOn = new[] { on };
        lamp.ActivateWhenOff = new[] { off };
        return lamp;
    }

    static Text Counter(string name, Transform parent)
    {
        var counter = Ui<Text>(name + " Counter", parent);
        counter.text = "0";
        return counter;
    }
}
