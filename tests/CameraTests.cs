using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.MocapUI;
using OBDALIO.Unity.SDK;
using OMS.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Cvs;
using Vector3 = UnityEngine.Vector3;

// Test helper: the main scene with its registration server, and the camera vision server's stand-in as the
// program meets it (a process on 127.0.0.1 that registers there), serving cameras of a settings file and
// frames drawn here.
public static class Cvs
{
    public static void Start()
    {
        World.Reset();
        UndoManager.Clear();
        MainScene.Build(new string[0]);
        World.Step(2);
        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);
    }

    // The manager lets go of the servers and stops the registration server, and the world is cleared.
    public static void Leave()
    {
        if (MainScene.ServiceManager)
        {
            MainScene.ServiceManager.Disconnect();
            MainScene.ServiceManager.RunOMS = false;
            StepUntil(() => !ServiceManager.IsConnected);
            World.Step(2);
        }
        foreach (var key in new[] { KeyCode.LeftShift, KeyCode.LeftControl, KeyCode.LeftAlt })
        {
            MediaHost.SetKey(key, false);
        }
        World.Reset();
    }

    public static void StepUntil(Func<bool> done, double seconds = 15)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < until)
        {
            World.Step();
            Thread.Sleep(2);
        }
        Assert.True(done(), "timed out: " + string.Join(" | ", World.Errors));
    }

    // A key pressed for one frame while the modifiers are held.
    public static void Press(KeyCode key, params KeyCode[] modifiers)
    {
        foreach (var m in modifiers) MediaHost.SetKey(m, true);
        MediaHost.SetKey(key, true);
        World.Step();
        MediaHost.SetKey(key, false);
        foreach (var m in modifiers) MediaHost.SetKey(m, false);
        World.Step();
    }

    // A frame of the given size: red across, green down, and the given blue.
    public static string Frame(string folder, string name, int width, int height, float blue)
    {
        var texture = new Texture2D(width, height);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                texture.SetPixel(x, y, new Color((float)x / width, (float)y / height, blue));
            }
        }
        File.WriteAllBytes(Path.Combine(folder, name), texture.EncodeToJPG(95));
        return name;
    }

    // A camera of the settings file, looking at (0, 1, 0) from the position, with two frames of 64x48.
    public static Dictionary<string, object> Camera(string folder, string id, float x, string type = "Basler", double gain = 1, params float[] distortion)
    {
        return new Dictionary<string, object>
        {
            ["Id"] = id,
            ["Type"] = type,
            ["FrameRate"] = 30,
            ["Position"] = new[] { x, 2f, -4f },
            ["LookAt"] = new[] { 0f, 1f, 0f },
            ["VerticalFov"] = 60,
            ["Distortion"] = distortion.Length > 0 ? distortion : new float[5],
            ["Frames"] = new[] { Frame(folder, id + "-0.jpg", 64, 48, 0.2f), Frame(folder, id + "-1.jpg", 64, 48, 0.8f) },
            ["Fields"] = new Dictionary<string, double> { ["Gain"] = gain },
        };
    }

    public static StandInServer Run(string folder, object settings)
    {
        var path = Path.Combine(folder, "cvs.json");
        File.WriteAllText(path, JsonSerializer.Serialize(settings));
        return new StandInServer("CvsServer", "--settings", path);
    }

    // The settings of a server named "CVS 1" with the given cameras; more settings may be added.
    public static Dictionary<string, object> Server(params Dictionary<string, object>[] cameras)
    {
        return new Dictionary<string, object> { ["Id"] = "cvs-1", ["Name"] = "CVS 1", ["Cameras"] = cameras };
    }

    public static CameraFeedService.CameraFeedServiceClient FeedClient() =>
        ServiceManager.FindComponentByService("CameraFeedService").CreateClient<CameraFeedService.CameraFeedServiceClient>();

    public static double Field(string camera, string field) =>
        FeedClient().GetFieldValue(new GetCvsCameraField { Id = camera, FieldName = field }).Value;

    public static void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left) =>
        ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = button }, ExecuteEvents.pointerClickHandler);

    public static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");
}

// Jobs J1-J5, J7-J10, J13-J15, J23: the camera screen against the camera vision server's stand-in.
public class CameraTests : IDisposable
{
    readonly string _folder = Directory.CreateTempSubdirectory("cvs").FullName;
    StandInServer _cvs;

    public CameraTests()
    {
        OmsSettings.DiscoveryPort = StandInServer.FreeUdpPort();
    }

    public void Dispose()
    {
        Leave();
        _cvs?.Dispose();
        Directory.Delete(_folder, true);
    }

    static CameraVisulizationContorller Screen => MainScene.Cameras;
    static Dictionary<string, CameraView> Views => Screen.CameraViewByCameraId;

    // The scene with a server of two cameras, cam0 (gain 2) on the left and cam1 on the right.
    void StartWithTwoCameras()
    {
        Start();
        _cvs = Run(_folder, Server(Camera(_folder, "cam0", -6, gain: 2), Camera(_folder, "cam1", 6)));
        StepUntil(() => Views.Count == 2);
    }

    // ---- J1 ----

    [Fact]
    public void TheCamerasOfARegisteredVisionServerAreListedWithTheirPoseAndLensAndLeaveWithIt()
    {
        Start();
        _cvs = Run(_folder, Server(
            Camera(_folder, "cam0", -6, "Basler", 1, 0.1f, -0.05f, 0, 0, 0.01f),
            Camera(_folder, "cam1", 6, "NoSuchKind", 1, 0.1f, 0.2f, 0.3f, 0.4f),
            Camera(_folder, "cam1_undistorted", 6)));
        StepUntil(() => Views.Count == 2);

        // Views derived from a camera ("_" in the id) are left out.
        Assert.Equal(new[] { "cam0", "cam1" }, Views.Keys.OrderBy(k => k));
        var cam0 = Views["cam0"];
        AssertNear(new Vector3(-6, 2, -4), cam0.Gizmo.transform.position);
        AssertNear((new Vector3(0, 1, 0) - new Vector3(-6, 2, -4)).normalized, cam0.Gizmo.transform.forward);
        Assert.Equal(60f, cam0.Camera.VerticalFOV, 3);
        Assert.Equal(4f / 3f, cam0.Camera.AspectRatio, 4);
        Assert.Equal(CameraTypes.Basler, cam0.Camera.Type);
        Assert.Equal(new[] { 0.1f, -0.05f, 0, 0, 0.01f }, cam0.Camera.DistortionCoefficient);
        Assert.Equal("cam0", cam0.Indicator.GetComponent<CameraIndicatorView>().IdText.text);
        Assert.Equal("127.0.0.1", cam0.Indicator.GetComponent<CameraIndicatorView>().IpText.text);

        // An unknown kind stays Unknown, and a lens of four coefficients is taken as no distortion.
        Assert.Equal(CameraTypes.Unknown, Views["cam1"].Camera.Type);
        Assert.Equal(new float[5], Views["cam1"].Camera.DistortionCoefficient);

        _cvs.Dispose();
        _cvs = null;
        StepUntil(() => Views.Count == 0);
        StepUntil(() => Screen.CameraIndicatorsPanel.childCount == 0);
    }

    // ---- J2 ----

    [Fact]
    public void TheScreenOpensClosesAndInvertsTilesFiltersIdsAndShowsOneTileFullScreen()
    {
        StartWithTwoCameras();
        Screen.ShowAllButton.onClick.Invoke();
        Assert.All(Views.Values, v => Assert.True(v.FeedView && v.Indicator.IsOn));
        Screen.HideAllButton.onClick.Invoke();
        Assert.All(Views.Values, v => Assert.False(v.FeedView || v.Indicator.IsOn));

        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        Screen.InverseButton.onClick.Invoke();
        Assert.False(Views["cam0"].FeedView);
        Assert.True(Views["cam1"].FeedView);

        // Wildcards match the whole id; plain text any part of it, in any case.
        Screen.SearchBarInput.text = "*1";
        World.Step();
        Assert.Equal(new[] { false, true }, new[] { "cam0", "cam1" }.Select(id => Views[id].Indicator.gameObject.activeSelf));
        Screen.SearchBarInput.text = "CAM0";
        World.Step();
        Assert.Equal(new[] { true, false }, new[] { "cam0", "cam1" }.Select(id => Views[id].Indicator.gameObject.activeSelf));

        // A click flies the tile to the full-screen frame over the blur; Escape sends it back.
        var tile = Views["cam1"].FeedView;
        Click(tile.gameObject);
        Assert.Same(Screen.FullScreenImage, tile.GetComponent<AnimatedRect>().OverrideTarget);
        Assert.True(tile.GetComponent<ZoomTest>().enabled);
        Assert.True(Screen.BlurFullScreenImage.enabled);
        Press(KeyCode.Escape);
        Assert.Null(tile.GetComponent<AnimatedRect>().OverrideTarget);

        // The gizmos take the recording colours while video recording is on.
        Views["cam0"].IsVideoRecordingEnabled = false;
        MainScene.VideoRecordingIndicator.IsOn = true;
        World.Step();
        Assert.Equal(Screen.GizmoVideoRecordingExcludedColor, Views["cam0"].GizmoColor);
        Assert.Equal(Screen.GizmoVideoRecordingIncludedColor, Views["cam1"].GizmoColor);
    }

    // ---- J4 ----

    [Fact]
    public void ATileStreamsTheCamerasFramesWithItsLensOnTheUndistortMaterial()
    {
        Start();
        _cvs = Run(_folder, Server(Camera(_folder, "cam0", -6, "Basler", 1, 0.1f, -0.05f, 0, 0, 0.01f)));
        StepUntil(() => Views.Count == 1);

        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        var tile = Views["cam0"].FeedView;
        StepUntil(() => tile.RawImage.texture is Texture2D t && t.width == 64 && t.height == 48);
        StepUntil(() => tile.ResolutionText.text.StartsWith("64x48@") && tile.ResolutionText.text != "64x48@0");
        Assert.Equal("cam0", tile.CameraIdText.text);
        // Each tile has its own copy of the undistort material, with its camera's lens.
        var material = tile.RawImage.material;
        Assert.NotSame(Screen.CameraFeedImagePrefab.GetComponent<RawImage>().material, material);
        Assert.Equal(64f, material.GetFloat("_Width"));
        Assert.Equal(0.01f, material.GetFloat("_DistCoeffs5"));

        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        World.Step(2);
        Assert.False(tile);
        Assert.Empty(World.Errors);
    }
    // ---- J3 ----

    [Fact]
    public void ShiftOneFliesTheViewportOntoTheFirstCameraAndStreamsItUntilEscape()
    {
        StartWithTwoCameras();
        var cam0 = Views["cam0"];

        Press(KeyCode.Alpha1, KeyCode.LeftShift);
        StepUntil(() => Screen.ViewportCameraView == cam0 && Screen.CameraFeedImage.gameObject.activeSelf);
        AssertNear(cam0.Gizmo.transform.position, MainScene.ViewportCamera.transform.position);
        Assert.Equal(cam0.Camera.VerticalFOV, MainScene.MainCamera.fieldOfView, 2);
        var feed = Screen.CameraFeedImage;
        StepUntil(() => feed.texture is Texture2D t && t.width == 64);
        World.Step();
        Assert.False(cam0.Gizmo.activeSelf);
        Assert.True(Views["cam1"].Gizmo.activeSelf);
        Assert.False(Screen.Grid.activeSelf);

        Press(KeyCode.Escape);
        StepUntil(() => !feed.gameObject.activeSelf);
        World.Step();
        Assert.True(cam0.Gizmo.activeSelf);
        Assert.True(Screen.Grid.activeSelf);
        Assert.False(feed.GetComponent<CameraFeedImageView>().IsStreaming);
    }

    // ---- J5 ----

    [Fact]
    public void TheSlidersReadAndWriteTheSelectedCameraWithUndoAndCopyPasteOntoAnother()
    {
        StartWithTwoCameras();
        var toggle = Screen.CameraSettingsPanelToggle.GetComponent<Button>();
        Assert.False(toggle.interactable);

        // Opening a tile selects its camera, and the sliders show its fields.
        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        Assert.True(toggle.interactable);
        StepUntil(() => Screen.GainSlider.GetValue() == 2 && Screen.ExposureSlider.GetValue() == 10000);

        Screen.GainSlider.InputField.onEndEdit.Invoke("3");
        StepUntil(() => Field("cam0", "Gain") == 3);
        Assert.Equal("Change Gain 2.00 >> 3.00", UndoManager.LastUndoName);
        UndoManager.Undo();
        StepUntil(() => Field("cam0", "Gain") == 2);
        Assert.Equal(2, Screen.GainSlider.GetValue());
        UndoManager.Redo();
        StepUntil(() => Field("cam0", "Gain") == 3);

        // Copy reads the selected camera; paste writes what was read onto the cameras selected then.
        Screen.GammaSlider.InputField.onEndEdit.Invoke("1.5");
        StepUntil(() => Field("cam0", "Gamma") == 1.5);
        Screen.CopySettingsButton.onClick.Invoke();
        var paste = typeof(CameraVisulizationContorller).GetField("_pasteAction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        StepUntil(() => paste.GetValue(Screen) != null);
        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        Views["cam1"].Indicator.ToggleButton.onClick.Invoke();
        Screen.PasteSettingsButton.onClick.Invoke();
        StepUntil(() => Field("cam1", "Gain") == 3 && Field("cam1", "Gamma") == 1.5);

        // The tile's buttons turn the camera and take it out of recording.
        var tile = Views["cam1"].FeedView;
        StepUntil(() => tile.IsStreaming && tile.Camera != null);
        World.Step(2);
        tile.Flip180Button.onClick.Invoke();
        StepUntil(() => Field("cam1", "Rotate180") == 1);
        tile.ExcludeButton.onClick.Invoke();
        StepUntil(() => !tile.ExcludeButton.GetComponent<ServiceIndicator>().IsOn);
        Assert.Equal(1, Field("cam1", "Exclude"));
        Assert.Equal(0, Field("cam0", "Exclude"));
    }

    // ---- J7 ----

    [Fact]
    public void AutoTuneRunsOnTheServersCamerasWhileTheButtonsFollowItsProgress()
    {
        Start();
        var settings = Server(Camera(_folder, "cam0", -6, gain: 2), Camera(_folder, "cam1", 6));
        settings["AutoTuneSteps"] = 8;
        settings["AutoTuneStepMs"] = 40;
        _cvs = Run(_folder, settings);
        StepUntil(() => Views.Count == 2);
        var autoTune = MainScene.AutoTune;
        StepUntil(() => autoTune.AutoTuneProgressViewContainer.childCount == 1 && autoTune.StartAutoTuneButton.interactable);
        var view = autoTune.AutoTuneProgressViewContainer.GetComponentInChildren<CameraAutoTuneProgressView>();
        Assert.Equal("CVS 1 (" + ServiceManager.FindComponentByService("CameraFeedService").GetEndpoint() + ")", view.NameText.text);

        autoTune.StartAutoTuneButton.onClick.Invoke();
        StepUntil(() => view.Mode == AutoTuneMode.Tuning);
        Assert.False(autoTune.StartAutoTuneButton.interactable);
        Assert.True(autoTune.CancelAutoTuneButton.interactable);
        StepUntil(() => view.Mode == AutoTuneMode.Idle);
        Assert.True(autoTune.StartAutoTuneButton.interactable);
        Assert.False(autoTune.CancelAutoTuneButton.interactable);
        Assert.Equal(1f, view.ProgressBar.Progress);
        Assert.StartsWith("Auto tune of cam0, cam1 ", view.MessageText.text);
        Assert.NotEqual(2, Field("cam0", "Gain"));
        Assert.NotEqual(1, Field("cam1", "GainB"));
    }

    [Fact]
    public void CancelStopsAnAutoTuneHalfWay()
    {
        Start();
        var settings = Server(Camera(_folder, "cam0", -6, gain: 2));
        settings["AutoTuneSteps"] = 1000;
        settings["AutoTuneStepMs"] = 20;
        _cvs = Run(_folder, settings);
        StepUntil(() => Views.Count == 1);
        var autoTune = MainScene.AutoTune;
        StepUntil(() => autoTune.StartAutoTuneButton.interactable);
        var view = autoTune.AutoTuneProgressViewContainer.GetComponentInChildren<CameraAutoTuneProgressView>();

        autoTune.StartAutoTuneButton.onClick.Invoke();
        StepUntil(() => view.Mode == AutoTuneMode.Tuning && view.ProgressBar.Progress > 0);
        autoTune.CancelAutoTuneButton.onClick.Invoke();
        StepUntil(() => view.Mode == AutoTuneMode.Idle);
        Assert.Equal("Auto tune cancelled.", view.MessageText.text);
        Assert.True(view.ProgressBar.Progress < 1);
        var gain = Field("cam0", "Gain");
        Thread.Sleep(100);
        Assert.Equal(gain, Field("cam0", "Gain"));
    }

    // ---- J8 ----

    [Fact]
    public void AFullScreenTileZoomsByWheelPansByMiddleDragAndResetsByMiddleClick()
    {
        StartWithTwoCameras();
        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        var tile = Views["cam0"].FeedView;
        StepUntil(() => tile.RawImage.texture is Texture2D t && t.width == 64);
        Click(tile.gameObject);
        World.Step(40);
        MediaHost.SetMousePosition(tile.transform.position);
        World.Step();

        // A notch up doubles the zoom about the pointer; two notches down quarter it (the full image at most).
        var data = new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, 1) };
        ExecuteEvents.Execute(tile.gameObject, data, ExecuteEvents.scrollHandler);
        World.Step(30);
        Assert.Equal(new Rect(0.25f, 0.25f, 0.5f, 0.5f), tile.RawImage.uvRect);

        var rect = tile.RawImage.rectTransform.rect;
        var drag = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Middle, delta = new Vector2(rect.width * 0.2f, 0) };
        ExecuteEvents.Execute(tile.gameObject, drag, ExecuteEvents.beginDragHandler);
        ExecuteEvents.Execute(tile.gameObject, drag, ExecuteEvents.dragHandler);
        ExecuteEvents.Execute(tile.gameObject, drag, ExecuteEvents.endDragHandler);
        Assert.Equal(0.15f, tile.RawImage.uvRect.x, 4);

        data.scrollDelta = new Vector2(0, -2);
        ExecuteEvents.Execute(tile.gameObject, data, ExecuteEvents.scrollHandler);
        World.Step(30);
        Assert.Equal(new Rect(0, 0, 1, 1), tile.RawImage.uvRect);

        ExecuteEvents.Execute(tile.gameObject, data, ExecuteEvents.scrollHandler);
        data.scrollDelta = new Vector2(0, 1);
        ExecuteEvents.Execute(tile.gameObject, data, ExecuteEvents.scrollHandler);
        World.Step(30);
        Assert.NotEqual(new Rect(0, 0, 1, 1), tile.RawImage.uvRect);
        Click(tile.gameObject, PointerEventData.InputButton.Middle);
        World.Step(30);
        Assert.Equal(new Rect(0, 0, 1, 1), tile.RawImage.uvRect);
    }
}
