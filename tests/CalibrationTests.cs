/*
 * Drives the main scene's calibration menu, calibration progress display and colour-marker panel
 * against a camera vision server that the tests start through CvsTestBase and the statically
 * imported Cvs and World helpers. Each test starts the scene and the server, then steps frames
 * with StepUntil until ServiceManager finds the service it needs. It then presses UI buttons,
 * answers the message boxes they raise through Answer, and checks the outcome both in the UI and
 * by asking the service back over gRPC, with Mode reading the service's current calibration mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.MocapUI;
using OBDALIO.Unity.SDK;
using OMS.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Cvs;
using Vector3 = UnityEngine.Vector3;
using static World;

// The calibration menu and the calibration's progress display against the camera vision server's stand-in.
public class CalibrationTests : CvsTestBase
{
    // The scene with a server of two cameras whose calibration takes the given samples, 15 ms each.
    void StartCalibrationService(int samples)
    {
        Start();
        var settings = Server(Camera(_folder, "cam0", -6), Camera(_folder, "cam1", 6));
        settings["CaptureBounds"] = new { Center = new[] { 0f, 1, 0 }, Extents = new[] { 2f, 1, 2 } };
        // A calibration lasts samples times 15 ms: 100000 samples keep one running for 1500
        // seconds, past any test, while 60 end it after about 0.9 seconds, so the progress test
        // can wait for the end.
        settings["CalibrationSamples"] = samples;
        settings["CalibrationStepMs"] = 15;
        _cvs = Run(_folder, settings);
        // Client and Mode look the service up by name on every call, so nothing can run before
        // ServiceManager has found it.
        StepUntil(() => ServiceManager.Server.FindService("CalibrationService") != null);
    }

    static Calibration.CalibrationClient Client() =>
        ServiceManager.Server.FindService("CalibrationService").CreateClient<Calibration.CalibrationClient>();

    static CalibrationModes Mode()
    {
        using var call = Client().GetVisualization(new Empty());
        // Only the first message of the visualization stream is read, and a stream that ends
        // without one reads as Idle; disposing the call ends the stream.
        return call.ResponseStream.MoveNext().Result ? call.ResponseStream.Current.Mode : CalibrationModes.Idle;
    }

    // Waits for the message box with the caption and answers it.
    static void Answer(string caption, bool ok = true)
    {
        var box = MainScene.MessageBoxView;
        // Waiting on the caption as well as on visibility keeps Answer from clicking a box raised
        // for some other step.
        StepUntil(() => box.gameObject.activeSelf && box.CaptionText.text == caption);
        (ok ? box.OkButton : box.CancelButton).onClick.Invoke();
        World.Step();
    }

    /// <summary>
    /// Passing true searches inactive children as well.
    /// </summary>
    static string ToggleText => MainScene.CalibrationMenu.ToggleCameraCalibrationButton.GetComponentInChildren<Text>(true).text;

    // ---- calibration menu ----

    [Fact]
    public void TheMenuGetsAndSetsTheCaptureVolumeAndStartsAndStopsCameraAndDeviceCalibration()
    {
        StartCalibrationService(100000);
        var menu = MainScene.CalibrationMenu;
        var skeletons = SkeletonConsumer.Instance;

        // The menu reads the volume when the service comes.
        StepUntil(() => skeletons.ActiveBounds.extents == new Vector3(2, 1, 2));
        Assert.Equal(new Vector3(0, 1, 0), skeletons.ActiveBounds.center);

        // Bounds takes a size, so size (3,2,3) gives extents (1.5,1,1.5), which is what the
        // service is expected to receive.
        skeletons.ActiveBounds = new Bounds(new Vector3(0.5f, 1, 0), new Vector3(3, 2, 3));
        menu.SetCaptureBoundsButton.onClick.Invoke();
        Answer("Capture Bounds");
        StepUntil(() => Client().GetCaptureBounds(new Empty()).Extents.X == 1.5f);
        Assert.Equal(0.5f, Client().GetCaptureBounds(new Empty()).Center.X);

        // A volume not above the least one is refused and not sent.
        skeletons.ActiveBounds = new Bounds(Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f));
        menu.SetCaptureBoundsButton.onClick.Invoke();
        // The refusal's box is open straight after the click, so its message is checked before
        // Answer closes it.
        Assert.StartsWith("Bounds area is smaller", MainScene.MessageBoxView.MessageText.text);
        Answer("Capture Bounds");
        World.Errors.Clear();
        menu.GetCaptureBoundsButton.onClick.Invoke();
        Answer("Get Capture Bounds");
        // Reading back from the service still gives extents (1.5,1,1.5), showing that the volume
        // of half-size 0.25 was never sent.
        Assert.Equal(new Vector3(1.5f, 1, 1.5f), skeletons.ActiveBounds.extents);

        menu.ToggleCameraCalibrationButton.onClick.Invoke();
        Answer("Start Camera Calibration");
        StepUntil(() => Mode() == CalibrationModes.Tracking);
        // The menu item is pressed again before the toggle's caption is awaited; the device list
        // and the stop-device button below are awaited the same way.
        menu.CalibrationMenuItemButton.onClick.Invoke();
        StepUntil(() => ToggleText == "Stop Camera Calibration");
        menu.ToggleCameraCalibrationButton.onClick.Invoke();
        Answer("Stop Camera Calibration");
        StepUntil(() => Mode() == CalibrationModes.Idle);

        // A registered device is offered; its calibration starts from the list and stops by the stop button.
        var registrar = new RegistrationClient(ServiceManager.Server.RegistrationServiceEndpoint);
        // The registrar is shut down in finally, so its client is closed even when an assertion
        // inside fails.
        try
        {
            // Registering a Device component is what puts it in the menu; the test waits until the
            // server lists it as connected before reopening the menu.
            _ = registrar.Register(new ComponentDescriptor { Id = "headset", Name = "Headset", Type = ComponentType.Device, Ip = "127.0.0.1", Port = 5000 });
            StepUntil(() => ServiceManager.Server.ConnectedComponents.Any(c => c.Id == "headset"));
            menu.CalibrationMenuItemButton.onClick.Invoke();
            StepUntil(() => menu.StartDeviceCalibrationContainer.childCount == 1);
            var device = menu.StartDeviceCalibrationContainer.GetComponentInChildren<Button>();
            Assert.StartsWith("Headset [", device.GetComponentInChildren<Text>().text);
            device.onClick.Invoke();
            Answer("Start Device Calibration");
            StepUntil(() => Mode() == CalibrationModes.DeviceCalibration);
            menu.CalibrationMenuItemButton.onClick.Invoke();
            // While a device calibrates, the menu is expected to show the stop-device button and
            // lock the camera toggle.
            StepUntil(() => menu.StopDeviceCalibrationButton.gameObject.activeSelf && !menu.ToggleCameraCalibrationButton.interactable);
            menu.StopDeviceCalibrationButton.onClick.Invoke();
            Answer("Stop Device Calibration");
            StepUntil(() => Mode() == CalibrationModes.Idle);
        }
        finally
        {
            registrar.Shutdown();
        }
    }

    [Fact]
    public void StartingOrStoppingWhatTheServiceIsNotInIsRefusedWithABox()
    {
        StartCalibrationService(100000);
        var menu = MainScene.CalibrationMenu;
        // Camera calibration is started straight on the service, so the menu's device start meets
        // a service that is already Tracking.
        Client().RunCameraCalibration(new DeviceInfo());
        // The returned tasks are discarded; the outcome is read through the boxes and Mode.
        _ = menu.StartDeviceCalibration(new ComponentDescriptor { Name = "Headset", Ip = "127.0.0.1", Port = 5000 });
        Answer("Start Device Calibration");
        Assert.Equal(CalibrationModes.Tracking, Mode());

        _ = menu.StopDeviceCalibration();
        // The stop refusal arrives later, so the test waits for its message text before answering.
        StepUntil(() => MainScene.MessageBoxView.MessageText.text.StartsWith("Device calibration is not in progress"));
        Answer("Stop Device Calibration");
        Assert.Equal(CalibrationModes.Tracking, Mode());
        World.Errors.Clear();
    }

    // ---- calibration progress display ----

    [Fact]
    public void ACalibrationShowsItsProgressQualityErrorAndEachCamerasPointsUntilItEnds()
    {
        StartCalibrationService(60);
        var progress = MainScene.CalibrationProgress;
        var dialog = MainScene.ProgressDialog;
        Client().RunCameraCalibration(new DeviceInfo());

        StepUntil(() => progress.Indicator.activeSelf && progress.ProgressBar.Progress > 0.2f);
        Assert.True(dialog.IsVisible);
        Assert.Equal("Camera Calibration", dialog.Title);
        Assert.StartsWith("Sample ", dialog.Message);
        Assert.Equal("Camera Calibration...", progress.CalibrationText.text);
        Assert.True(progress.QualityBar.Progress > 0);
        // The reprojection error is shown with two decimals and is expected to be below 1.
        Assert.Matches(@"^Reprojection error: 0\.\d\d$", progress.ReprojectionErrorText.text);
        var clouds = progress.GetComponentsInChildren<PointCloud>();
        // One point cloud per camera, named by camera id, sits under the progress display; sorting
        // makes the check independent of child order.
        Assert.Equal(new[] { "cam0", "cam1" }, clouds.Select(c => c.name).OrderBy(n => n));
        Assert.All(clouds, c => Assert.NotEmpty(c.Points));
        // The clouds' point size follows the display's scale slider through their material's
        // _PointSize.
        Assert.Equal(progress.ScaleSlider.value, clouds[0].GetComponent<Renderer>().sharedMaterial.GetFloat("_PointSize"));

        StepUntil(() => !progress.Indicator.activeSelf);
        World.Step(2);
        Assert.False(dialog.IsVisible);
        Assert.Empty(progress.GetComponentsInChildren<PointCloud>());
        Assert.Equal("Calibration...", progress.CalibrationText.text);
        Assert.Empty(World.Errors);
    }

    [Fact]
    public void TheDebugCloudShowsASphereWhileTheServiceIsThere()
    {
        StartCalibrationService(60);
        var progress = MainScene.CalibrationProgress;
        progress.IsShowDebugCloud = true;
        StepUntil(() => progress.GetComponentsInChildren<PointCloud>().Length == 1);
        var cloud = progress.GetComponentInChildren<PointCloud>();
        Assert.Equal("Debug", cloud.name);
        // The debug cloud is 500 points, each 1 from the origin to 3 decimals: a unit sphere.
        Assert.Equal(500, cloud.Points.Length);
        Assert.All(cloud.Points, p => Assert.Equal(1f, p.magnitude, 3));

        // A message that names other clouds removes it.
        progress.IsShowDebugCloud = false;
        Client().RunCameraCalibration(new DeviceInfo());
        StepUntil(() => progress.GetComponentsInChildren<PointCloud>().Any(c => c.name == "cam0"));
        Assert.DoesNotContain(progress.GetComponentsInChildren<PointCloud>(), c => c.name == "Debug");
    }
    // ---- colour-marker (HSV) calibration ----

    static Dictionary<string, MarkerSettingsMessage> ServiceMarkers() =>
        ServiceManager.FindComponentByService("6DofService").CreateClient<ObjectDetectionService.ObjectDetectionServiceClient>()
            .GetMarkers(new Empty()).Markers.ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);

    [Fact]
    public void TheColourMarkersThresholdsAreEditedOnTheServiceWithUndoAndPreviewedOnTheFeeds()
    {
        Start();
        // One camera is enough here; its feed view is needed later for the mask preview.
        _cvs = Run(_folder, Server(Camera(_folder, "cam0", -6)));
        StepUntil(() => MainScene.Cameras.CameraViewByCameraId.Count == 1);
        var markers = MainScene.MarkerCalibration;
        Assert.False(markers.gameObject.activeSelf);
        MainScene.MarkerCalibrationToggle.ToggleButton.onClick.Invoke();
        World.Step();
        // The panel starts hidden, and when first opened it shows the warning until the marker
        // service is there.
        Assert.True(markers.WarningPanel.activeSelf);

        // The in-process emulator, run from the services bar, serves the markers.
        ExecuteEvents.Execute(MainScene.ServicesBar.CvsIndicator.gameObject, new PointerEventData(EventSystem.current) { clickCount = 2 }, ExecuteEvents.pointerClickHandler);
        Answer("Run Local CVS");
        StepUntil(() => !markers.WarningPanel.activeSelf);
        Assert.True(markers.Red.IsOn && markers.Soft.IsOn);
        Assert.Equal(1.42f, markers.HueRangeSlider.GetValue().Max);
        Assert.True(markers.IsEnabledToggle.isOn);

        markers.Green.GetComponent<Button>().onClick.Invoke();
        // With Green selected, the edits below apply to the green marker, which ServiceMarkers
        // finds as "green" whatever its case.
        Assert.Same(markers.Green, markers.MarkerColorToggleGroup.SelectedToggle);
        // Each edit's answer is logged. A rejected radius sends the settings again as they were, so its answer is
        // awaited, or it could overtake the hue edit below and undo it on the service.
        var answers = 0;
        // logMessageReceivedThreaded can fire on threads other than the one stepping the world,
        // hence the Interlocked increment.
        Application.LogCallback count = (message, stack, type) => { if (message.Contains("Update marker settings")) Interlocked.Increment(ref answers); };
        Application.logMessageReceivedThreaded += count;
        markers.RadiusInputField.onEndEdit.Invoke("0.05");
        StepUntil(() => ServiceMarkers()["green"].Radius == 0.05f);
        // 12 is rejected, and the field falls back to the accepted 0.05, shown with three
        // decimals.
        markers.RadiusInputField.onEndEdit.Invoke("12");
        Assert.Equal("0.050", markers.RadiusInputField.text);
        StepUntil(() => answers == 2);
        Application.logMessageReceivedThreaded -= count;

        // Half the hue circle (90 of 180) as the soft threshold's top, then undone.
        markers.HueRangeSlider.MaxInputField.onEndEdit.Invoke("0.5");
        StepUntil(() => ServiceMarkers()["green"].Soft.Max.H == 90);
        // Only the soft range's hue top changes; the hard range keeps 255.
        Assert.Equal(255, ServiceMarkers()["green"].Hard.Max.H);
        UndoManager.Undo();
        StepUntil(() => ServiceMarkers()["green"].Soft.Max.H == 255);
        // Undo puts back the service value and the slider together.
        Assert.Equal(1.42f, markers.HueRangeSlider.GetValue().Max);

        // The mask preview paints the open feeds with the range and the preset's colours.
        var cam0 = MainScene.Cameras.CameraViewByCameraId["cam0"];
        cam0.Indicator.ToggleButton.onClick.Invoke();
        markers.PresetMaskToggleRed.GetComponent<Button>().onClick.Invoke();
        World.Step(2);
        var material = cam0.FeedView.RawImage.material;
        // The material is read once; the last check expects No mask to set the flag back to 0 on
        // that same material.
        Assert.Equal(1f, material.GetFloat("_IsPreviewMask"));
        Assert.Equal(Color.red, material.GetColor("_MaskColor"));
        markers.NoMaskToggle.GetComponent<Button>().onClick.Invoke();
        World.Step();
        Assert.Equal(0f, material.GetFloat("_IsPreviewMask"));
    }
}
