/*
 * Drives the program's main scene end to end against a separate camera server process, checking
 * camera discovery, the camera screen, live tiles, remote settings, auto-tune, zoom and pan, the
 * heatmap, the tracked rig, recorded and video-file cameras, pose overlays, the viewport and the
 * stream budget. The static Cvs helpers build the scene and wait for its registration connection
 * (Start), write frames and a settings JSON and launch the server on it (Frame, Camera, Server,
 * Run), and read camera fields straight from the server over gRPC (Field). CvsTestBase gives each
 * test instance its own temporary folder and discovery port, and its Dispose tears down the scene,
 * then the server, then the folder. Tests advance the engine only through World.Step, StepFor and
 * StepUntil, so every assertion is made between frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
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

// Test helper: the main scene with its registration server, and the camera vision server's stand-in as the
// program meets it (a process on 127.0.0.1 that registers there), serving cameras of a settings file and
// frames drawn here.
public static class Cvs
{
    /// <summary>
    /// Sets up one test's scene from nothing; the arguments go to MainScene.Build, and the
    /// recording test passes a take path this way.
    /// </summary>
    public static void Start(params string[] args)
    {
        // The program's awaits come back through the loop, as they do in the program, not through the test runner's context.
        PlayerLoopHost.InstallSynchronizationContext();
        // The pointer is put back at the screen origin so a position left by an earlier test in
        // the same process cannot leave something hovered.
        MediaHost.SetMousePosition(Vector3.zero);
        // World, undo history and pointer all outlive a test in this process, so they are cleared
        // before the new scene is built.
        World.Reset();
        UndoManager.Clear();
        MainScene.Build(args);
        // The scene runs two frames before RunOMS is turned on; StepUntil then returns only once
        // ServiceManager reports a connection, so every test begins connected.
        World.Step(2);
        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);
    }

    // The manager lets go of the servers and stops the registration server, and the world is cleared.
    public static void Leave()
    {
        // As in Start, continuations resumed while the services stop go through the loop's
        // context.
        PlayerLoopHost.InstallSynchronizationContext();
        // A test that stops between setting and clearing a modifier would otherwise leave it held
        // for the next test.
        foreach (var key in new[] { KeyCode.LeftShift, KeyCode.LeftControl, KeyCode.LeftAlt })
        {
            MediaHost.SetKey(key, false);
        }
        MediaHost.SetMousePosition(Vector3.zero);
        World.StopServices();
    }

    // Runs frames for the given seconds of wall-clock time.
    public static void StepFor(double seconds)
    {
        // Wall-clock rather than a frame count because the server process answers on its own time;
        // with the 5 ms sleep, one second runs at most about 200 frames, fewer when frames are
        // slow.
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < until)
        {
            World.Step();
            Thread.Sleep(5);
        }
    }

    // A key pressed for one frame while the modifiers are held.
    public static void Press(KeyCode key, params KeyCode[] modifiers)
    {
        // Modifiers go down before the key so they are already held in the frame the key goes
        // down; the second step shows the release, so the key is seen pressed in exactly one
        // frame.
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
        // Each pixel's red is x / width and green y / height, so pixel (32, 24) of a 64x48 frame
        // is (0.5, 0.5, blue); frames of one camera differ only in blue.
        var texture = new Texture2D(width, height);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                texture.SetPixel(x, y, new Color((float)x / width, (float)y / height, blue));
            }
        }
        // Saved as JPG at quality 95, which is lossy, so the tests tell frames apart by their
        // sizes, not their colours.
        File.WriteAllBytes(Path.Combine(folder, name), texture.EncodeToJPG(95));
        // Only the file name is returned; it is what Camera and the video test put into a Frames
        // list, while the file itself lies in folder.
        return name;
    }

    // A camera of the settings file, looking at (0, 1, 0) from the position, with two frames of 64x48.
    public static Dictionary<string, object> Camera(string folder, string id, float x, string type = "Basler", double gain = 1, params float[] distortion)
    {
        // Five zero coefficients are used when no distortion is passed; the 64x48 frames give the
        // 4/3 aspect ratio the discovery test expects, and gain lands under Fields.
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
        // The settings are serialized to cvs.json in the test's folder and the CvsServer process
        // is launched on it; the caller owns the returned server and disposes it to make the
        // server leave.
        var path = Path.Combine(folder, "cvs.json");
        File.WriteAllText(path, JsonSerializer.Serialize(settings));
        return new StandInServer("CvsServer", "--settings", path);
    }

    // The settings of a server named "CVS 1" with the given cameras; more settings may be added.
    public static Dictionary<string, object> Server(params Dictionary<string, object>[] cameras)
    {
        // The dictionary is returned mutable so tests can add keys such as AutoTuneSteps before
        // calling Run.
        return new Dictionary<string, object> { ["Id"] = "cvs-1", ["Name"] = "CVS 1", ["Cameras"] = cameras };
    }

    /// <summary>
    /// A new client is made on each call, so Field polled inside StepUntil creates one per poll.
    /// </summary>
    public static CameraFeedService.CameraFeedServiceClient FeedClient() =>
        ServiceManager.FindComponentByService("CameraFeedService").CreateClient<CameraFeedService.CameraFeedServiceClient>();

    /// <summary>
    /// Reads what the server holds, not what the sliders show, so assertions on it confirm that a
    /// write reached the server.
    /// </summary>
    public static double Field(string camera, string field) =>
        FeedClient().GetFieldValue(new GetCvsCameraField { Id = camera, FieldName = field }).Value;

    /// <summary>
    /// The click handler is run directly on the target with the given button; no raycast or pointer
    /// position is involved.
    /// </summary>
    public static void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left) =>
        ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = button }, ExecuteEvents.pointerClickHandler);

    /// <summary>
    /// Passes when the Euclidean distance is below the tolerance, 0.001 by default; the message
    /// prints both vectors.
    /// </summary>
    public static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");
}

// Test helper: a test class whose tests run the main scene against a camera vision server's stand-in of its own,
// with a folder for the stand-in's files and a discovery port of its own.
public abstract class CvsTestBase : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own uniquely named folder under
    /// the temp directory.
    /// </summary>
    protected readonly string _folder = Directory.CreateTempSubdirectory("cvs").FullName;
    /// <summary>
    /// Null until a test calls Run; tests that dispose the server themselves set it back to null so
    /// Dispose skips it.
    /// </summary>
    protected StandInServer _cvs;

    protected CvsTestBase()
    {
        // Set in the constructor, before Start builds the scene, so each test instance gets a UDP
        // port of its own.
        OmsSettings.DiscoveryPort = StandInServer.FreeUdpPort();
    }

    public void Dispose()
    {
        // The scene leaves first, then the server process stops, and last the folder is deleted
        // recursively with its frames and cvs.json.
        Leave();
        _cvs?.Dispose();
        Directory.Delete(_folder, true);
    }
}

// The camera screen against the camera vision server's stand-in.
public class CameraTests : CvsTestBase
{
    /// <summary>
    /// Both shortcuts are read again on each use, so Views always reflects the current set of
    /// listed cameras.
    /// </summary>
    static CameraVisulizationContorller Screen => MainScene.Cameras;
    static Dictionary<string, CameraView> Views => Screen.CameraViewByCameraId;

    // The scene with a server of two cameras, cam0 (gain 2) on the left and cam1 on the right.
    void StartWithTwoCameras()
    {
        Start();
        // cam1 takes the default gain of 1, so the two cameras start with different gains for the
        // settings tests to tell apart.
        _cvs = Run(_folder, Server(Camera(_folder, "cam0", -6, gain: 2), Camera(_folder, "cam1", 6)));
        StepUntil(() => Views.Count == 2);
    }

    // ---- camera discovery ----

    [Fact]
    public void TheCamerasOfARegisteredVisionServerAreListedWithTheirPoseAndLensAndLeaveWithIt()
    {
        Start();
        // cam0 gets five coefficients, cam1 an unknown type and four coefficients, and the third
        // id carries an underscore.
        _cvs = Run(_folder, Server(
            Camera(_folder, "cam0", -6, "Basler", 1, 0.1f, -0.05f, 0, 0, 0.01f),
            Camera(_folder, "cam1", 6, "NoSuchKind", 1, 0.1f, 0.2f, 0.3f, 0.4f),
            Camera(_folder, "cam1_undistorted", 6)));
        // Three cameras are served but only two views are expected.
        StepUntil(() => Views.Count == 2);

        // Views derived from a camera ("_" in the id) are left out.
        Assert.Equal(new[] { "cam0", "cam1" }, Views.Keys.OrderBy(k => k));
        var cam0 = Views["cam0"];
        // The pose comes straight from the settings: Position (-6, 2, -4), facing the LookAt
        // point.
        AssertNear(new Vector3(-6, 2, -4), cam0.Gizmo.transform.position);
        // The facing is (0, 1, 0) minus (-6, 2, -4), that is (6, -1, 4), normalized.
        AssertNear((new Vector3(0, 1, 0) - new Vector3(-6, 2, -4)).normalized, cam0.Gizmo.transform.forward);
        Assert.Equal(60f, cam0.Camera.VerticalFOV, 3);
        // 64 by 48 pixels gives 4/3.
        Assert.Equal(4f / 3f, cam0.Camera.AspectRatio, 4);
        Assert.Equal(CameraTypes.Basler, cam0.Camera.Type);
        Assert.Equal(new[] { 0.1f, -0.05f, 0, 0, 0.01f }, cam0.Camera.DistortionCoefficient);
        Assert.Equal("cam0", cam0.Indicator.GetComponent<CameraIndicatorView>().IdText.text);
        // The address shown is the one the server process registered from.
        Assert.Equal("127.0.0.1", cam0.Indicator.GetComponent<CameraIndicatorView>().IpText.text);

        // An unknown kind stays Unknown, and a lens of four coefficients is taken as no distortion.
        Assert.Equal(CameraTypes.Unknown, Views["cam1"].Camera.Type);
        Assert.Equal(new float[5], Views["cam1"].Camera.DistortionCoefficient);

        // Disposing the server makes it leave; nulling the field keeps Dispose from stopping it
        // twice, and both the views and the indicator panel must then empty.
        _cvs.Dispose();
        _cvs = null;
        StepUntil(() => Views.Count == 0);
        StepUntil(() => Screen.CameraIndicatorsPanel.childCount == 0);
    }

    [Fact]
    public void AServerThatDoesNotAnswerLeavesOutOnlyItsOwnCameras()
    {
        StartWithTwoCameras();
        var registrar = new RegistrationClient(ServiceManager.Server.RegistrationServiceEndpoint);
        try
        {
            // The port comes from FreeTcpPort, whose listener is already stopped, so the component
            // registers but nothing answers on its port.
            var dead = new ComponentDescriptor { Id = "dead", Name = "Dead", Type = ComponentType.Dvs, Ip = "127.0.0.1", Port = FreeTcpPort(), Services = { "CameraFeedService" } };
            _ = registrar.Register(dead);
            // Two components now offer CameraFeedService, the live server and the dead one.
            StepUntil(() => ServiceManager.FindComponentsByService("CameraFeedService").Length == 2);
            // A second of frames gives the program time to try the dead component before the views
            // are checked.
            StepFor(1);
            Assert.Equal(new[] { "cam0", "cam1" }, Views.Keys.OrderBy(k => k));
            Assert.Empty(World.Errors);
        }
        finally
        {
            // Shutdown runs in finally so the registration client is closed even when an assertion
            // fails.
            registrar.Shutdown();
        }
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free port; the listener is stopped at once, so the
    /// port is free but closed when returned.
    /// </summary>
    static int FreeTcpPort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // ---- camera screen ----

    [Fact]
    public void TheScreenOpensClosesAndInvertsTilesFiltersIdsAndShowsOneTileFullScreen()
    {
        StartWithTwoCameras();
        // ShowAll turns on every tile and indicator, and HideAll turns them all off again.
        Screen.ShowAllButton.onClick.Invoke();
        Assert.All(Views.Values, v => Assert.True(v.FeedView && v.Indicator.IsOn));
        Screen.HideAllButton.onClick.Invoke();
        Assert.All(Views.Values, v => Assert.False(v.FeedView || v.Indicator.IsOn));

        // With only cam0 open, Inverse closes it and opens cam1.
        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        Screen.InverseButton.onClick.Invoke();
        Assert.False(Views["cam0"].FeedView);
        Assert.True(Views["cam1"].FeedView);

        // Wildcards match the whole id; plain text any part of it, in any case.
        Screen.SearchBarInput.text = "*1";
        // The filter is checked after a frame, once the input's new text has been taken up.
        World.Step();
        Assert.Equal(new[] { false, true }, new[] { "cam0", "cam1" }.Select(id => Views[id].Indicator.gameObject.activeSelf));
        Screen.SearchBarInput.text = "CAM0";
        World.Step();
        Assert.Equal(new[] { true, false }, new[] { "cam0", "cam1" }.Select(id => Views[id].Indicator.gameObject.activeSelf));

        // A click flies the tile to the full-screen frame over the blur; Escape sends it back.
        var tile = Views["cam1"].FeedView;
        // Clicking the tile makes the full-screen frame its AnimatedRect's target and turns on its
        // ZoomTest and the blur image.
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

    // ---- live camera feed tile ----

    [Fact]
    public void ATileStreamsTheCamerasFramesWithItsLensOnTheUndistortMaterial()
    {
        Start();
        _cvs = Run(_folder, Server(Camera(_folder, "cam0", -6, "Basler", 1, 0.1f, -0.05f, 0, 0, 0.01f)));
        StepUntil(() => Views.Count == 1);

        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        var tile = Views["cam0"].FeedView;
        // The tile's texture has taken the frame size of 64x48 once the stream has delivered a
        // frame.
        StepUntil(() => tile.RawImage.texture is Texture2D t && t.width == 64 && t.height == 48);
        // "64x48@0" is excluded so the wait ends only when a non-zero rate is shown after the
        // resolution.
        StepUntil(() => tile.ResolutionText.text.StartsWith("64x48@") && tile.ResolutionText.text != "64x48@0");
        Assert.Equal("cam0", tile.CameraIdText.text);
        // Each tile has its own copy of the undistort material, with its camera's lens.
        var material = tile.RawImage.material;
        // The tile's material must be a different instance from the prefab's, so one camera's lens
        // does not reach another tile.
        Assert.NotSame(Screen.CameraFeedImagePrefab.GetComponent<RawImage>().material, material);
        Assert.Equal(64f, material.GetFloat("_Width"));
        // _DistCoeffs5 carries the fifth coefficient passed for cam0, 0.01.
        Assert.Equal(0.01f, material.GetFloat("_DistCoeffs5"));

        // A second toggle closes the tile; after two frames the truth test of the Unity object is
        // false because the tile has been destroyed.
        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        World.Step(2);
        Assert.False(tile);
        Assert.Empty(World.Errors);
    }
    // ---- look through a camera ----

    [Fact]
    public void ShiftOneFliesTheViewportOntoTheFirstCameraAndStreamsItUntilEscape()
    {
        StartWithTwoCameras();
        var cam0 = Views["cam0"];

        // Shift+1 picks the first camera, cam0 here.
        Press(KeyCode.Alpha1, KeyCode.LeftShift);
        StepUntil(() => Screen.ViewportCameraView == cam0 && Screen.CameraFeedImage.gameObject.activeSelf);
        AssertNear(cam0.Gizmo.transform.position, MainScene.ViewportCamera.transform.position);
        var feed = Screen.CameraFeedImage;
        StepUntil(() => feed.texture is Texture2D t && t.width == 64);
        // One more frame lets the gizmo and grid visibility follow the switch before they are
        // checked.
        World.Step();
        // While looking through cam0 its own gizmo and the grid are hidden, but cam1's gizmo stays
        // visible.
        Assert.False(cam0.Gizmo.activeSelf);
        Assert.True(Views["cam1"].Gizmo.activeSelf);
        Assert.False(Screen.Grid.activeSelf);

        Press(KeyCode.Escape);
        // Escape hides the feed; after one more frame cam0's gizmo and the grid are back and the
        // feed has stopped streaming.
        StepUntil(() => !feed.gameObject.activeSelf);
        World.Step();
        Assert.True(cam0.Gizmo.activeSelf);
        Assert.True(Screen.Grid.activeSelf);
        Assert.False(feed.GetComponent<CameraFeedImageView>().IsStreaming);
    }

    // ---- remote camera settings ----

    [Fact]
    public void TheSlidersReadAndWriteTheSelectedCameraWithUndoAndCopyPasteOntoAnother()
    {
        StartWithTwoCameras();
        var toggle = Screen.CameraSettingsPanelToggle.GetComponent<Button>();
        // The settings toggle cannot be used until a camera is selected.
        Assert.False(toggle.interactable);

        // Opening a tile selects its camera, and the sliders show its fields.
        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        Assert.True(toggle.interactable);
        // The sliders take cam0's values read from the server, including its gain of 2.
        StepUntil(() => Screen.GainSlider.GetValue() == 2 && Screen.ExposureSlider.GetValue() == 10000);
        // Pasting before anything was copied must log no error.
        Screen.PasteSettingsButton.onClick.Invoke();
        World.Step();
        Assert.Empty(World.Errors);

        // Ending an edit with "3" writes the gain and records one undo step named after the old
        // and new values.
        Screen.GainSlider.InputField.onEndEdit.Invoke("3");
        StepUntil(() => Field("cam0", "Gain") == 3);
        Assert.Equal("Change Gain 2.00 >> 3.00", UndoManager.LastUndoName);
        // Undo and Redo each write to the server again, and the slider follows the undone value.
        UndoManager.Undo();
        StepUntil(() => Field("cam0", "Gain") == 2);
        Assert.Equal(2, Screen.GainSlider.GetValue());
        UndoManager.Redo();
        StepUntil(() => Field("cam0", "Gain") == 3);

        // Copy reads the selected camera; paste writes what was read onto the cameras selected then.
        Screen.GammaSlider.InputField.onEndEdit.Invoke("1.5");
        StepUntil(() => Field("cam0", "Gamma") == 1.5);
        Screen.CopySettingsButton.onClick.Invoke();
        // Copy completes asynchronously; the private _pasteAction field is read by reflection and
        // becomes non-null once the copy has been read.
        var paste = typeof(CameraVisulizationContorller).GetField("_pasteAction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        StepUntil(() => paste.GetValue(Screen) != null);
        // Closing cam0's tile and opening cam1's changes the selection, and the sliders then show
        // cam1's defaults of 1.
        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        Views["cam1"].Indicator.ToggleButton.onClick.Invoke();
        StepUntil(() => Screen.GainSlider.GetValue() == 1 && Screen.GammaSlider.GetValue() == 1);
        Screen.PasteSettingsButton.onClick.Invoke();
        // The paste writes what was copied from cam0, gain 3 and gamma 1.5, onto cam1.
        StepUntil(() => Field("cam1", "Gain") == 3 && Field("cam1", "Gamma") == 1.5);

        // The tile's buttons turn the camera and take it out of recording.
        var tile = Views["cam1"].FeedView;
        StepUntil(() => tile.IsStreaming && tile.Camera != null);
        World.Step(2);
        tile.Flip180Button.onClick.Invoke();
        // The server process prints each field write to its output, which is how the flip is seen
        // arriving.
        StepUntil(() => _cvs.Output.Contains("cam1.Rotate180 = 1"));
        // The extra 200 ms and frame give any repeated write time to show, and the regex count
        // then demands exactly one.
        Thread.Sleep(200);
        World.Step();
        Assert.Equal(1, Field("cam1", "Rotate180"));
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(_cvs.Output, @"cam1\.Rotate180 = "));
        // Excluding cam1 turns its indicator off and sets its Exclude field, while cam0's Exclude
        // stays at 0.
        tile.ExcludeButton.onClick.Invoke();
        StepUntil(() => !tile.ExcludeButton.GetComponent<ServiceIndicator>().IsOn);
        Assert.Equal(1, Field("cam1", "Exclude"));
        Assert.Equal(0, Field("cam0", "Exclude"));
    }

    [Fact]
    public void FillingTheSlidersFromTheFirstCameraWritesNothingToTheOthers()
    {
        Start();
        // Turned off before the server starts, so the sliders fill from the first camera with no
        // selection involved.
        Screen.ApplySettingsOnSelected = false;
        _cvs = Run(_folder, Server(Camera(_folder, "cam0", -6, gain: 2), Camera(_folder, "cam1", 6)));
        StepUntil(() => Views.Count == 2);
        // The sliders show cam0's gain of 2; after ten more frames cam1's gain must still be 1, so
        // filling the sliders wrote nothing.
        StepUntil(() => Screen.GainSlider.GetValue() == 2 && Screen.BGainSlider.GetValue() == 1);
        World.Step(10);
        Assert.Equal(1, Field("cam1", "Gain"));
    }

    // ---- camera auto-tune ----

    [Fact]
    public void AutoTuneRunsOnTheServersCamerasWhileTheButtonsFollowItsProgress()
    {
        Start();
        var settings = Server(Camera(_folder, "cam0", -6, gain: 2), Camera(_folder, "cam1", 6));
        // Eight steps of 40 ms make a tune of about a third of a second.
        settings["AutoTuneSteps"] = 8;
        settings["AutoTuneStepMs"] = 40;
        _cvs = Run(_folder, settings);
        StepUntil(() => Views.Count == 2);
        var autoTune = MainScene.AutoTune;
        // One progress row per server, and the Start button becomes usable once the row is there.
        StepUntil(() => autoTune.AutoTuneProgressViewContainer.childCount == 1 && autoTune.StartAutoTuneButton.interactable);
        var view = autoTune.AutoTuneProgressViewContainer.GetComponentInChildren<CameraAutoTuneProgressView>();
        // The row's name is the server's name followed by its endpoint in parentheses.
        Assert.Equal("CVS 1 (" + ServiceManager.FindComponentByService("CameraFeedService").GetEndpoint() + ")", view.NameText.text);

        autoTune.StartAutoTuneButton.onClick.Invoke();
        // While tuning, Start is disabled and Cancel enabled; when the tune ends they swap back
        // and the progress bar is full.
        StepUntil(() => view.Mode == AutoTuneMode.Tuning);
        Assert.False(autoTune.StartAutoTuneButton.interactable);
        Assert.True(autoTune.CancelAutoTuneButton.interactable);
        StepUntil(() => view.Mode == AutoTuneMode.Idle);
        Assert.True(autoTune.StartAutoTuneButton.interactable);
        Assert.False(autoTune.CancelAutoTuneButton.interactable);
        Assert.Equal(1f, view.ProgressBar.Progress);
        Assert.StartsWith("Auto tune of cam0, cam1 ", view.MessageText.text);
        // Both cameras' fields must have moved from their starting values, which shows the tune
        // ran on each camera.
        Assert.NotEqual(2, Field("cam0", "Gain"));
        Assert.NotEqual(1, Field("cam1", "GainB"));

        // Closed and opened again, the panel makes its row anew.
        autoTune.gameObject.SetActive(false);
        autoTune.gameObject.SetActive(true);
        World.Step(2);
        StepUntil(() => autoTune.AutoTuneProgressViewContainer.GetComponentInChildren<CameraAutoTuneProgressView>() is { } row && row != view && autoTune.StartAutoTuneButton.interactable);
    }

    [Fact]
    public void CancelStopsAnAutoTuneHalfWay()
    {
        Start();
        var settings = Server(Camera(_folder, "cam0", -6, gain: 2));
        // A thousand steps of 20 ms take about 20 seconds, so the cancel lands long before the
        // end.
        settings["AutoTuneSteps"] = 1000;
        settings["AutoTuneStepMs"] = 20;
        _cvs = Run(_folder, settings);
        StepUntil(() => Views.Count == 1);
        var autoTune = MainScene.AutoTune;
        StepUntil(() => autoTune.StartAutoTuneButton.interactable);
        var view = autoTune.AutoTuneProgressViewContainer.GetComponentInChildren<CameraAutoTuneProgressView>();

        autoTune.StartAutoTuneButton.onClick.Invoke();
        // Waiting for progress above zero makes sure the cancel comes mid-run, not before the
        // start.
        StepUntil(() => view.Mode == AutoTuneMode.Tuning && view.ProgressBar.Progress > 0);
        autoTune.CancelAutoTuneButton.onClick.Invoke();
        StepUntil(() => view.Mode == AutoTuneMode.Idle);
        Assert.Equal("Auto tune cancelled.", view.MessageText.text);
        Assert.True(view.ProgressBar.Progress < 1);
        // The gain read after the cancel must still hold 100 ms later, so no step runs after
        // cancelling.
        var gain = Field("cam0", "Gain");
        Thread.Sleep(100);
        Assert.Equal(gain, Field("cam0", "Gain"));
    }

    // ---- feed zoom and pan ----

    [Fact]
    public void AFullScreenTileZoomsByWheelPansByMiddleDragAndResetsByMiddleClick()
    {
        StartWithTwoCameras();
        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        var tile = Views["cam0"].FeedView;
        StepUntil(() => tile.RawImage.texture is Texture2D t && t.width == 64);
        Click(tile.gameObject);
        // Forty frames let the tile finish its flight to full screen before the pointer is put on
        // its centre.
        World.Step(40);
        MediaHost.SetMousePosition(tile.transform.position);
        World.Step();

        // A notch up doubles the zoom about the pointer; two notches down quarter it (the full image at most).
        var data = new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, 1) };
        ExecuteEvents.Execute(tile.gameObject, data, ExecuteEvents.scrollHandler);
        World.Step(30);
        Assert.Equal(new Rect(0.25f, 0.25f, 0.5f, 0.5f), tile.RawImage.uvRect);

        var rect = tile.RawImage.rectTransform.rect;
        // Dragging 20% of the tile's width moves the view by 0.2 × 0.5 of the texture, so x goes
        // from 0.25 to 0.15.
        var drag = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Middle, delta = new Vector2(rect.width * 0.2f, 0) };
        ExecuteEvents.Execute(tile.gameObject, drag, ExecuteEvents.beginDragHandler);
        ExecuteEvents.Execute(tile.gameObject, drag, ExecuteEvents.dragHandler);
        ExecuteEvents.Execute(tile.gameObject, drag, ExecuteEvents.endDragHandler);
        Assert.Equal(0.15f, tile.RawImage.uvRect.x, 4);

        // A pan past the edge stops at it, and the next zoom starts from where the view stopped.
        drag.delta = new Vector2(rect.width * 0.4f, 0);
        ExecuteEvents.Execute(tile.gameObject, drag, ExecuteEvents.beginDragHandler);
        ExecuteEvents.Execute(tile.gameObject, drag, ExecuteEvents.dragHandler);
        ExecuteEvents.Execute(tile.gameObject, drag, ExecuteEvents.endDragHandler);
        Assert.Equal(0f, tile.RawImage.uvRect.x, 4);
        // The view centre is now (0.25, 0.5); halving the width to 0.25 gives x = 0.25 - 0.125 =
        // 0.125 and y = 0.5 - 0.125 = 0.375.
        data.scrollDelta = new Vector2(0, 1);
        ExecuteEvents.Execute(tile.gameObject, data, ExecuteEvents.scrollHandler);
        World.Step(30);
        Assert.Equal(new Rect(0.125f, 0.375f, 0.25f, 0.25f), tile.RawImage.uvRect);

        // Two notches down multiply the width of 0.25 by 4, which is the full image and the limit.
        data.scrollDelta = new Vector2(0, -2);
        ExecuteEvents.Execute(tile.gameObject, data, ExecuteEvents.scrollHandler);
        World.Step(30);
        Assert.Equal(new Rect(0, 0, 1, 1), tile.RawImage.uvRect);

        // A further zoom out stays at the full image, a notch in leaves it, and a middle click
        // resets to the full image.
        ExecuteEvents.Execute(tile.gameObject, data, ExecuteEvents.scrollHandler);
        data.scrollDelta = new Vector2(0, 1);
        ExecuteEvents.Execute(tile.gameObject, data, ExecuteEvents.scrollHandler);
        World.Step(30);
        Assert.NotEqual(new Rect(0, 0, 1, 1), tile.RawImage.uvRect);
        Click(tile.gameObject, PointerEventData.InputButton.Middle);
        World.Step(30);
        Assert.Equal(new Rect(0, 0, 1, 1), tile.RawImage.uvRect);
    }
    // ---- camera coverage heatmap ----

    [Fact]
    public void TheHeatmapGetsEveryCamerasFrustumAndFitsItsPlateToTheCameras()
    {
        StartWithTwoCameras();
        World.Step();
        var material = MainScene.Heatmap.GetComponent<Renderer>().material;
        // The material's _NumCams is 2 with both cameras listed; once the server leaves, the same
        // material shows 0.
        Assert.Equal(2f, material.GetFloat("_NumCams"));
        Assert.True(material.HasProperty("_FrustumPlanes") && material.HasProperty("_FovV"));
        // Cameras at x = -6 and 6 and z = -4 widen the 8 m plate to 12 m, plus the 2 m margin.
        AssertNear(new Vector3(1.4f, 0.8f, 1f), MainScene.Heatmap.transform.localScale);

        _cvs.Dispose();
        _cvs = null;
        StepUntil(() => Views.Count == 0);
        World.Step();
        Assert.Equal(0f, material.GetFloat("_NumCams"));
    }

    // ---- tracked camera rig ----

    // The pointer over a world point in the viewport.
    static void PointAt(Vector3 world)
    {
        // GetWorldCorners puts the lower-left corner first; the camera's screen point is offset by
        // it to give the pointer position over the viewport.
        var corners = new Vector3[4];
        MainScene.Viewport.rectTransform.GetWorldCorners(corners);
        var screen = MainScene.MainCamera.WorldToScreenPoint(world);
        MediaHost.SetMousePosition(new Vector3(corners[0].x + screen.x, corners[0].y + screen.y, 0));
    }

    /// <summary>
    /// Mouse button 1 is the right button; modifiers are held only across the press frame.
    /// </summary>
    static void RightClick(params KeyCode[] modifiers)
    {
        foreach (var m in modifiers) MediaHost.SetKey(m, true);
        MediaHost.SetMouseButton(1, true);
        World.Step();
        MediaHost.SetMouseButton(1, false);
        foreach (var m in modifiers) MediaHost.SetKey(m, false);
        World.Step();
    }

    static ObjectDetectionReply Detection(params TrackedObject[] items)
    {
        // Both cameras are named as seeing every detection.
        var reply = new ObjectDetectionReply { Cameras = { "cam0", "cam1" } };
        reply.Items.Add(items);
        return reply;
    }

    /// <summary>
    /// The rig is placed at (x, 1.5, -2) with an identity rotation, so moving x by one moves it one
    /// unit right.
    /// </summary>
    static TrackedObject Rig(float x) => new TrackedObject { Id = "rig", Name = "CameraRig", Position = new OBDALIO.Core.Vector3 { X = x, Y = 1.5f, Z = -2 }, Rotation = new OBDALIO.Core.Quaternion { W = 1 } };

    [Fact]
    public void AltRightClickOnACameraCalibratesTheRigAndCtrlRightClickLetsTheViewportFollowIt()
    {
        StartWithTwoCameras();
        MainScene.ObjectDetections.OnObjectDetected(Detection(Rig(1)));
        var home = MainScene.MainCamera.transform.position;
        var cam0 = Views["cam0"];
        // A point 0.15 along the gizmo's local z puts the pointer over cam0's gizmo, which must
        // register as hovered.
        PointAt(cam0.Gizmo.transform.TransformPoint(new Vector3(0, 0, 0.15f)));
        World.Step(2);
        Assert.True(cam0.IsMouseHover);

        // Calibration takes the camera's pose as the rig camera's offset.
        RightClick(KeyCode.LeftAlt);
        MainScene.MessageBoxView.OkButton.onClick.Invoke();
        World.Step();

        // Ctrl+right-click makes the viewport follow the rig from the calibrated pose, hiding the
        // grid and cam0's gizmo.
        RightClick(KeyCode.LeftControl);
        StepUntil(() => MainScene.CameraRig.FeedView.IsStreaming);
        World.Step();
        AssertNear(cam0.Gizmo.transform.position, MainScene.MainCamera.transform.position);
        Assert.False(Screen.Grid.activeSelf);
        Assert.False(cam0.Gizmo.activeSelf);

        // The rig moves from x = 1 to x = 2, so the viewport camera must move one unit right.
        MainScene.ObjectDetections.OnObjectDetected(Detection(Rig(2)));
        World.Step();
        AssertNear(cam0.Gizmo.transform.position + Vector3.right, MainScene.MainCamera.transform.position);

        // Escape takes the camera back at once, while the grid and gizmo come back one frame
        // later.
        Press(KeyCode.Escape);
        AssertNear(home, MainScene.MainCamera.transform.position);
        Assert.False(MainScene.CameraRig.FeedView.gameObject.activeSelf);
        World.Step();
        Assert.True(Screen.Grid.activeSelf && cam0.Gizmo.activeSelf);
    }

    // ---- recorded-video cameras ----

    // A recording folder: a calibrated camera "cam7" at (1, 2, -4) with two frames, and a take under it.
    string Recording()
    {
        var rec = Path.Combine(_folder, "rec");
        Directory.CreateDirectory(Path.Combine(rec, "calibration"));
        // The two frames have different sizes, 64x48 then 32x24, so the test can tell them apart
        // by texture width.
        var frames = Directory.CreateDirectory(Path.Combine(rec, "h264", "cam7")).FullName;
        Frame(frames, "frame_000001.jpg", 64, 48, 0.2f);
        Frame(frames, "frame_000002.jpg", 32, 24, 0.8f);
        // A focal length of 48 / (2 tan 30°) with a 48-pixel height gives a vertical field of view
        // of 60 degrees, which the test expects.
        var f = 48 / (2 * Mathf.Tan(30 * Mathf.Deg2Rad));
        File.WriteAllText(Path.Combine(rec, "calibration", "cam7.json"), JsonSerializer.Serialize(new
        {
            K = new[] { new[] { f, 0, 32 }, new[] { 0, f, 24 }, new[] { 0f, 0, 1 } },
            dist_coeff = new float[5],
            model = "pinhole",
            width = 64,
            height = 48,
            manufacture = "none",
            R = new[] { new[] { 1f, 0, 0 }, new[] { 0f, 1, 0 }, new[] { 0f, 0, 1 } },
            t = new[] { new[] { 1f }, new[] { -2f }, new[] { 4f } },
            t_world = new[] { new[] { 1f }, new[] { -2f }, new[] { 4f } },
            serial_number = "7",
            camera_name = "cam7",
            calibration_date = "2024-01-01",
        }));
        // The take written by Takes.Write is moved under takes in the recording folder, and its
        // path is returned for Start.
        var take = Path.Combine(Directory.CreateDirectory(Path.Combine(rec, "takes")).FullName, "take.obdalio");
        File.Move(Takes.Write(Takes.Walk(60)), take);
        return take;
    }

    [Fact]
    public void ATakeFromARecordingFolderShowsItsRecordedCamerasAtThePlaybackTimesFrame()
    {
        Start(Recording());
        // A live server runs too, but with the take loaded only the recorded camera cam7 is
        // listed.
        _cvs = Run(_folder, Server(Camera(_folder, "live", -6)));
        StepUntil(() => Views.ContainsKey("cam7"));
        StepUntil(() => ServiceManager.FindComponentsByService("CameraFeedService").Length == 1);
        // After the live server has registered, 30 more frames give a late listing of its camera
        // time to show before the keys are checked.
        World.Step(30);
        Assert.Equal(new[] { "cam7" }, Views.Keys);
        var cam7 = Views["cam7"];
        Assert.IsType<VideoCamera>(cam7.Camera);
        AssertNear(new Vector3(1, 2, -4), cam7.Gizmo.transform.position);
        Assert.Equal(60f, cam7.Camera.VerticalFOV, 2);

        // The frame shown is the one of the playback time at the recording's 120 frames a second.
        MainScene.Player.Pause();
        MainScene.Player.Seek(0);
        cam7.Indicator.ToggleButton.onClick.Invoke();
        var tile = cam7.FeedView;
        StepUntil(() => tile.RawImage.texture is Texture2D t && t.width == 64);
        // One frame later at 120 frames a second is 1/120 s, which shows the second, 32-pixel
        // frame.
        MainScene.Player.Seek(1 / 120.0);
        StepUntil(() => tile.RawImage.texture is Texture2D t && t.width == 32);
    }

    // ---- CVS video-file playback control ----

    static CvsCameraIdRequest Vid0 => new CvsCameraIdRequest { CameraId = "vid0" };

    [Fact]
    public void WhileAServerCameraPlaysAVideoFileTheTransportAndTimelineDriveIt()
    {
        Start();
        var video = Camera(_folder, "vid0", -6, "VideoFile");
        // Ten frames at 10 frames a second make one second of video.
        video["FrameRate"] = 10;
        video["Frames"] = Enumerable.Range(0, 10).Select(i => Frame(_folder, $"vid-{i:00}.jpg", 64, 48, i / 10f)).ToArray();
        // A live camera listed first takes no video control.
        _cvs = Run(_folder, Server(Camera(_folder, "live", 6), video));
        StepUntil(() => Views.Count == 2);
        var playback = MainScene.Playback;
        var range = playback.TimeLineView.TimeRange;
        // The timeline's range becomes 120, the one second of video at the timeline's 120 frames a
        // second.
        StepUntil(() => MainScene.VideoPlayback.VideoPlaybackIndicator.activeSelf && range.MaxTime == 120);
        Assert.Same(MainScene.VideoPlayback, playback.PlaybackManager);

        playback.Pause();
        StepUntil(() => FeedClient().VideoControlGetIsPaused(Vid0).Value);
        // Seeking to timeline frame 60 is 60 / 120 = 0.5 s of video.
        playback.Seek(60);
        StepUntil(() => FeedClient().VideoControlGetCurrentTime(Vid0).Value == 0.5);
        // Next frame adds one video frame, 0.1 s, giving 0.6 s, which the timeline shows as frame
        // 0.6 × 120 = 72.
        playback.NextFrameButton.onClick.Invoke();
        StepUntil(() => Math.Abs(FeedClient().VideoControlGetCurrentTime(Vid0).Value - 0.6) < 1e-9);
        // The timeline follows the video's time.
        StepUntil(() => Math.Abs(playback.TimeLineView.CurrentFrame - 72) < 1e-6);
        playback.PlayForwardButton.onClick.Invoke();
        StepUntil(() => !FeedClient().VideoControlGetIsPaused(Vid0).Value);

        // When the server leaves, the video indicator hides and the playback manager goes back to
        // the Mocap provider.
        _cvs.Dispose();
        _cvs = null;
        StepUntil(() => !MainScene.VideoPlayback.VideoPlaybackIndicator.activeSelf);
        Assert.IsType<OBDALIO.Mocap.PlaybackManagerProvider>(playback.PlaybackManager);
    }

    [Fact]
    public void APointerOverAColliderWithNoParentFindsNoCamera()
    {
        StartWithTwoCameras();
        // A primitive cube has a collider but no parent, so the pointer ray hits it without
        // reaching any camera.
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.transform.position = new Vector3(0, 1, 0);
        PointAt(cube.transform.position);
        RightClick();
        Assert.All(Views.Values, v => Assert.False(v.IsMouseHover));
        Assert.False(MainScene.CameraMenu.ContextMenu.gameObject.activeSelf);
        Assert.Empty(World.Errors);
    }

    // ---- 2D pose overlay on feeds ----

    static ObjectDetectionReply Skeleton(Vector3 a, Vector3 b)
    {
        // Two markers form the first joint line, each with a ray from every camera's gizmo towards
        // its position.
        var line = Joints.JointLines.First();
        var reply = new ObjectDetectionReply { Cameras = { "cam0", "cam1" } };
        foreach (var (id, joint, p) in new[] { ("a", line.From, a), ("b", line.To, b) })
        {
            var marker = new TrackedMarker { Id = id, Type = "red", Radius = 0.02f, Position = p.ToCore(), SkeletonId = "person", JointLabel = Joints.GetJointName(joint) };
            foreach (var camera in new[] { "cam0", "cam1" })
            {
                marker.Rays.Add((p - Views[camera].Gizmo.transform.position).normalized.ToCore());
            }
            reply.Markers.Add(marker);
        }
        return reply;
    }

    [Fact]
    public void CtrlTwoDrawsEachCamerasSkeletonLinesOverItsTile()
    {
        StartWithTwoCameras();
        Views["cam0"].Indicator.ToggleButton.onClick.Invoke();
        var tile = Views["cam0"].FeedView;
        MainScene.ObjectDetections.OnObjectDetected(Skeleton(new Vector3(0, 1.5f, 0), new Vector3(0, 1, 0)));
        // Ctrl+2 turns the overlay on, and a second Ctrl+2 later turns it off.
        Press(KeyCode.Alpha2, KeyCode.LeftControl);
        World.Step(2);

        // One pose view is expected per tile, found by the tile it is bound to.
        var view = MainScene.Pose2D.GetComponentsInChildren<Pose2DView>().Single(v => v.CameraFeedImageView == tile);
        Assert.Equal("Pose2DView: cam0", view.name);
        Assert.True(tile.Pose2DRawImage.enabled);
        Assert.Same(view.Camera.targetTexture, tile.Pose2DRawImage.texture);
        var vertices = view.GetComponent<MeshFilter>().sharedMesh.vertices;
        Assert.Equal(2, vertices.Length);
        var gizmo = Views["cam0"].Gizmo.transform.position;
        var near = view.Camera.nearClipPlane + 0.1f;
        // One line gives two vertices, each drawn just past the near plane along the ray from the
        // gizmo to the joint.
        AssertNear(gizmo + (new Vector3(0, 1.5f, 0) - gizmo).normalized * near, vertices[0]);

        Press(KeyCode.Alpha2, KeyCode.LeftControl);
        Assert.False(tile.Pose2DRawImage.enabled);
    }

    // ---- viewport orbit camera ----

    [Fact]
    public void AltDragTumblesTheViewportAboutItsPivotAndHomeBringsItBack()
    {
        Start();
        var camera = MainScene.ViewportCamera.transform;
        var home = camera.position;

        // Alt with the left button and Mouse X at 5 tumbles for one frame.
        MediaHost.SetKey(KeyCode.LeftAlt, true);
        MediaHost.SetMouseButton(0, true);
        MediaHost.SetAxis("Mouse X", 5);
        World.Step();
        MediaHost.SetMouseButton(0, false);
        MediaHost.SetKey(KeyCode.LeftAlt, false);
        Assert.Equal(FreeCameraView.CameraModes.Tumble, MainScene.ViewportCamera.Mode);
        World.Step();

        // 5 of mouse at 4 degrees each turn the camera 20 degrees about the up axis through the pivot.
        Assert.Equal(home.magnitude, camera.position.magnitude, 3);
        Assert.Equal(20f, Vector3.Angle(Vector3.ProjectOnPlane(home, Vector3.up), Vector3.ProjectOnPlane(camera.position, Vector3.up)), 1);

        // Home brings the camera back, and the wait ends once the mode is Idle.
        Press(KeyCode.Home);
        StepUntil(() => MainScene.ViewportCamera.Mode == FreeCameraView.CameraModes.Idle);
        AssertNear(home, camera.position);
    }

    // ---- viewport render texture ----

    [Fact]
    public void TheViewportTextureFollowsTheViewportsSizeAndZoomAndTheOverlayCameraShares()
    {
        Start();
        try
        {
            // Screen size is process-wide state, so the finally block restores it for later tests.
            MediaHost.SetScreenSize(1280, 720);
            World.Step(3);
            var viewport = MainScene.Viewport;
            var texture = MainScene.MainCamera.targetTexture;
            // The main camera's texture matches the viewport's rect rounded to whole pixels, and
            // the overlay camera renders into the same texture.
            Assert.Equal(Mathf.RoundToInt(viewport.rectTransform.rect.width), texture.width);
            Assert.Equal(Mathf.RoundToInt(viewport.rectTransform.rect.height), texture.height);
            Assert.Same(texture, MainScene.MainCamera.transform.Find("Overlay Camera").GetComponent<Camera>().targetTexture);

            // Half the image shown at the same size needs twice the pixels.
            viewport.uvRect = new Rect(0.25f, 0.25f, 0.5f, 0.5f);
            World.Step(3);
            // A uvRect of half size needs twice the pixels, and the viewport shows the new
            // texture.
            Assert.Equal(2 * texture.width, MainScene.MainCamera.targetTexture.width);
            Assert.Same(viewport.texture, MainScene.MainCamera.targetTexture);
        }
        finally
        {
            MediaHost.SetScreenSize(1920, 1080);
        }
    }

    // ---- marker rays and trails ----

    static ObjectDetectionReply Marker(Vector3 p)
    {
        // One marker with one ray per camera, with both cameras named in the reply.
        var marker = new TrackedMarker { Id = "m1", Type = "orange", Radius = 0.05f, Position = p.ToCore() };
        foreach (var camera in new[] { "cam0", "cam1" })
        {
            marker.Rays.Add((p - Views[camera].Gizmo.transform.position).normalized.ToCore());
        }
        var reply = new ObjectDetectionReply { Cameras = { "cam0", "cam1" } };
        reply.Markers.Add(marker);
        return reply;
    }

    [Fact]
    public void EachMarkerGetsARayFromEveryCameraHighlightedUnderThePointerAndCtrlRightClickLeavesATrail()
    {
        StartWithTwoCameras();
        var p = new Vector3(0, 1, 0);
        MainScene.ObjectDetections.OnObjectDetected(Marker(p));
        World.Step();

        var mesh = MainScene.MarkerRays.GetComponent<MeshFilter>().sharedMesh;
        // Two cameras with two ends per ray give four vertices.
        Assert.Equal(4, mesh.vertices.Length);
        var gizmo = Views["cam0"].Gizmo.transform.position;
        Assert.Equal(gizmo, mesh.vertices[0]);
        // Each ray runs from the gizmo through the marker and on by RayLength.
        AssertNear(gizmo + (p - gizmo).normalized * ((p - gizmo).magnitude + MainScene.MarkerRays.RayLength), mesh.vertices[1]);

        PointAt(p);
        World.Step();
        // Pointing at the marker adds a second set of four vertices, the last coloured
        // HighlightColor.
        Assert.Equal(8, mesh.vertices.Length);
        Assert.Equal(MainScene.MarkerRays.HighlightColor, mesh.colors[7]);

        // Ctrl+right-click over the marker starts a trail bound to the tracked marker's transform.
        RightClick(KeyCode.LeftControl);
        var trail = MainScene.MarkerRays.GetComponentInChildren<MarkerTrail>();
        Assert.Equal(MainScene.ObjectDetections.TrackedMarkers.Single().transform, trail.MarkerTransform);
        MainScene.ObjectDetections.OnObjectDetected(Marker(new Vector3(0.5f, 1, 0)));
        World.Step(2);
        // The trail then holds the first position and the moved one, in order.
        Assert.Equal(new[] { p, new Vector3(0.5f, 1, 0) }, trail.Vertices);
    }

    // ---- the shared stream budget ----

    [Fact]
    public void OverTheBudgetTheRatioDecidesWhetherQualityOrResolutionGives()
    {
        Start();
        var bandwidth = MainScene.Bandwidth;
        // One megabyte per second, which the assertion counts as 1024 × 1024 × 8 bits.
        bandwidth.MaxBitRateMBPS = 1;
        bandwidth.ResolutionToQualityRatio = 1;
        // A ratio of 1 keeps the full resolution and lowers JPG quality instead.
        var keepResolution = new BandwidthManager.Allocator("a", 1920, 1080, 60, 100);
        Assert.Equal((1920, 1080), (keepResolution.Allocated.Width, keepResolution.Allocated.Height));
        Assert.True(keepResolution.Allocated.JpgQuality < 100);
        // Each allocator is released before the next is made.
        keepResolution.Release();

        bandwidth.ResolutionToQualityRatio = 0;
        var keepQuality = new BandwidthManager.Allocator("b", 1920, 1080, 60, 100);
        Assert.Equal(100, keepQuality.Allocated.JpgQuality);
        // A ratio of 0 keeps quality at 100, so the width drops until the bit rate fits the budget
        // with 1% slack.
        Assert.True(keepQuality.Allocated.Width < 1920 && keepQuality.Allocated.BitRate <= 1024 * 1024 * 8 * 1.01);
        keepQuality.Release();
    }
}
