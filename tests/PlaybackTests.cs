/*
 * Writes recordings with the Walk and Write helpers, opens them in the main scene either from the
 * command line or through the File menu, and checks what the player, timeline, recent-files list
 * and analysis trails then hold. Build resets the world before building, and Dispose resets it
 * again, so no scene outlives a test. Time checks rest on a fixed step: 30 World.Step calls move
 * playback 0.5 s at speed 1, which is 60 steps per second. The timeline counts 120 frames per
 * second while the written takes hold 30 frames per second, so a 61-frame take spans 2 s, which is
 * 240 timeline frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OBDALIO.GRPC.CVS;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using OMS.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Takes;
using static World;

// The playback transport and timeline, opening recordings and the playback analysis, in the
// main scene, from recording files the tests write.
public class PlaybackTests : IDisposable
{
    public PlaybackTests()
    {
        // Each test instance gets its own discovery port, set before any scene is built.
        World.UseOwnDiscoveryPort();
    }

    public void Dispose() => World.Reset();

    static void Build(params string[] args)
    {
        World.Reset();
        MainScene.Build(args);
        World.Step(2);
    }

    /// <summary>
    /// Single throws unless exactly one person is shown, so a test using this also checks that only
    /// one skeleton exists.
    /// </summary>
    static Person Walker => MainScene.Skeletons.Persons.Single();

    /// <summary>
    /// The File menu's header is its first child Button named "File". Clicking it shows or hides
    /// the menu items.
    /// </summary>
    static Button FileHeader => MainScene.FileMenuController.GetComponentsInChildren<Button>().First(b => b.name == "File");

    // ---- open recordings ----

    [Fact]
    public void TheFileGivenOnTheCommandLineIsOpenedPlayedAndRemembered()
    {
        var path = Write(Walk(60));
        // The path is passed as a command-line argument, which opens the take and starts playing
        // it without any menu.
        Build(path);
        StepUntil(() => MainScene.Player._isPlaying);

        var take = MainScene.Recorder.Animations.Single();
        // A take opened this way is named by its full path, and the path becomes the first entry
        // of the recent-files list.
        Assert.Equal(path, take.Name);
        Assert.Equal(60, take.Frames.Count);
        Assert.Same(take, MainScene.Player.CurrentAnimation);
        Assert.Equal(path, RecentFilesManager.GetRecentFiles()[0]);
        World.Step(3);
        Assert.Single(MainScene.Skeletons.Persons);
        Assert.Equal(path, MainScene.Playback.PlaybackNameIndicator.text);
        NoErrors();
    }

    [Fact]
    public void SeveralRecordingsAreMergedEachPlacedByItsSource()
    {
        // B's capture times start at 200, and its TimeOffset of -99.99 moves them to 100.01,
        // 100.0433 and so on. A runs 100, 100.0333 and so on, so the merged, time-ordered frames
        // alternate A, B, A, B, as asserted below.
        var a = Write(Walk(10, start: 100), ".gr51");
        var b = Write(Walk(10, start: 200), ".gr51");
        Build();
        var origin = new GameObject("Origin B").transform;
        origin.position = new Vector3(0, 0, 5);
        MainScene.FileMenuController.Sources = new[]
        {
            new OBDALIO.Mocap.PlaybackController.KeyframeSource { Prefix = "A:" },
            new OBDALIO.Mocap.PlaybackController.KeyframeSource { Prefix = "B:", TimeOffset = -99.99, Origin = origin },
        };
        // Both files are returned by one open dialog, so they are imported together as a single
        // take.
        SFB.StandaloneFileBrowser.NextAnswer = new[] { a, b };
        MainScene.FileMenuController.ImportButton.onClick.Invoke();
        StepUntil(() => MainScene.Player._isPlaying);

        // B's frames fall between A's, ordered by capture time, its ids prefixed and its walker moved 5 m.
        var frames = MainScene.Recorder.Animations.Single().Frames;
        Assert.Equal(20, frames.Count);
        Assert.Equal(new[] { "A:1", "B:1", "A:1", "B:1" }, frames.Take(4).Select(f => f.SkeletonFrame[0].Id));
        Assert.Equal(100 + 1 / 30.0, frames[2].CaptureTime, 6);
        Assert.Equal(5f, frames[1].SkeletonFrame[0].Positions[8].Z, 4);
        // Of the two newest recent entries, a comes first and b second.
        Assert.Equal(new[] { b, a }, RecentFilesManager.GetRecentFiles().Take(2).Reverse());
        NoErrors();
    }

    [Fact]
    public void MissingMixedAndUnreadableFilesAreNotImported()
    {
        Build();
        var box = MainScene.MessageBoxView;

        MainScene.FileMenuController.Import(new[] { "/no/such/take.obdalio" });
        Assert.Equal("Import Failed", box.CaptionText.text);
        Assert.True(box.MessageText.text.Contains("/no/such/take.obdalio"), box.MessageText.text);
        // OK closes the box, and the step lets it hide before the next import reuses it.
        box.OkButton.onClick.Invoke();
        World.Step();

        // A .obdalio file and a .gr51 file in one import are refused with a message naming .gr51.
        MainScene.FileMenuController.Import(new[] { Write(Walk(3)), Write(Walk(3), ".gr51") });
        Assert.True(box.gameObject.activeSelf);
        Assert.Contains(".gr51", box.MessageText.text);
        box.OkButton.onClick.Invoke();
        World.Step();

        var broken = Write(Walk(3));
        File.AppendAllText(broken, "{ not a frame\n");
        MainScene.FileMenuController.Import(new[] { broken });
        StepUntil(() => World.Errors.Any(e => e.Contains("Could not load")));
        World.Step(2);
        Assert.Contains("line 4", World.Errors.Single(e => e.Contains("Could not load")));
        Assert.Empty(MainScene.Recorder.Animations);
        Assert.False(MainScene.Player._isPlaying);
        Assert.False(MainScene.ProgressDialog.IsVisible);
    }

    [Fact]
    public void TheRecentFilesSubmenuReopensAFileAndCanBeCleared()
    {
        Build();
        var menu = MainScene.FileMenuController;
        // Clearing first makes the list hold only this test's file, and leaves Import Recent
        // disabled until something is opened.
        menu.ClearRecentFilesButton.onClick.Invoke();
        Assert.False(menu.ImportRecentButton.interactable);
        var path = Write(Walk(5));
        SFB.StandaloneFileBrowser.NextAnswer = new[] { path };
        menu.ImportButton.onClick.Invoke();
        StepUntil(() => MainScene.Player._isPlaying);
        Assert.True(menu.ImportRecentButton.interactable);

        FileHeader.onClick.Invoke();
        // Hovering Import Recent fills its submenu with one button per recent file, each labelled
        // "<number>. <path>".
        ExecuteEvents.Execute(menu.ImportRecentButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
        var item = menu.ImportRecentSubMenuContainer.GetComponentsInChildren<Button>().Single();
        Assert.Equal("1. " + path, item.GetComponentInChildren<Text>().text);
        item.onClick.Invoke();
        // Reopening adds a second animation, while the recent list still holds the path only once.
        StepUntil(() => MainScene.Recorder.Animations.Count() == 2 && MainScene.Player._isPlaying);
        Assert.Equal(new[] { path }, RecentFilesManager.GetRecentFiles());
    }

    // The File menu's items start closed and open from its header, which opens them again after a
    // recent file was chosen and closed them.
    [Fact]
    public void TheFileHeaderOpensTheItemsAgainAfterARecentFileIsChosen()
    {
        Build(Write(Walk(5)));
        StepUntil(() => MainScene.Player._isPlaying);
        var menu = MainScene.FileMenuController;
        var header = FileHeader;
        // The Export button's visibility stands for the menu items as a whole.
        Assert.False(menu.ExportButton.gameObject.activeInHierarchy);
        header.onClick.Invoke();
        Assert.True(menu.ExportButton.gameObject.activeInHierarchy);

        ExecuteEvents.Execute(menu.ImportRecentButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
        menu.ImportRecentSubMenuContainer.GetComponentsInChildren<Button>().First().onClick.Invoke();
        Assert.False(menu.ExportButton.gameObject.activeInHierarchy);
        header.onClick.Invoke();
        Assert.True(menu.ExportButton.gameObject.activeInHierarchy);
        header.onClick.Invoke();
        Assert.False(menu.ExportButton.gameObject.activeInHierarchy);
    }

    // ---- playback transport and timeline ----

    static void Press(KeyCode key)
    {
        // The key is held for one step and released on the next, so handlers see a full press and
        // release.
        MediaHost.SetKey(key, true);
        World.Step();
        MediaHost.SetKey(key, false);
        World.Step();
    }

    [Fact]
    public void TheTransportPlaysPausesStepsAndSeeksAndTheTimelineFollows()
    {
        Build(Write(Walk(61)));
        StepUntil(() => MainScene.Player._isPlaying);
        var player = MainScene.Player;
        var start = player._timeSeconds;
        World.Step(30);
        // 30 steps at speed 1 advance 0.5 s.
        Assert.Equal(start + 0.5, player._timeSeconds, 3);
        // The timeline shows the time of the frame before (the controller may run first).
        Assert.InRange(MainScene.TimeLine.CurrentFrame, player._timeSeconds * 120 - 2.01, player._timeSeconds * 120);

        MainScene.Playback.PlaybackSpeedDropdown.value = 3;
        // Dropdown index 3 sets speed 2, so the 15 steps after it add 15/60 × 2 = 0.5 s, reaching
        // start + 1.0.
        Assert.Equal(2, player.speed);
        World.Step(15);
        Assert.Equal(start + 1.0, player._timeSeconds, 3);

        Press(KeyCode.Space);
        Assert.True(player._isPaused);
        var paused = player._timeSeconds;
        World.Step(10);
        Assert.Equal(paused, player._timeSeconds);

        Press(KeyCode.RightArrow);
        // The right arrow moves to the next 1/30 s frame boundary. For example, paused at 1.02
        // gives floor(30.6) = 30, then 30/30 + 1/30 = 1.0333. The 1e-6 keeps a time already on a
        // boundary from rounding down one frame.
        Assert.Equal(Math.Floor(paused * 30 + 1e-6) / 30 + 1 / 30.0, player._timeSeconds, 6);

        Press(KeyCode.UpArrow);
        // The up arrow jumps to 2.0 s, the end of a 61-frame take. The walker's hips sit at x 2.0
        // there, and the timeline's range ends at 2 × 120 = 240 frames.
        Assert.Equal(2.0, player._timeSeconds, 6);
        World.Step();
        Assert.Equal(2.0f, Walker.Character.Animator.GetBoneTransform(HumanBodyBones.Hips).position.x, 2);
        Assert.Equal(240, MainScene.TimeLine.TimeRange.MaxTime);
        NoErrors();
    }

    [Fact]
    public void ATypedFrameAndADragOnTheTimelineSeekTheTake()
    {
        // The button is released before building, so no press is left over from an earlier test.
        MediaHost.SetMouseButton(0, false);
        Build(Write(Walk(61)));
        StepUntil(() => MainScene.Player._isPlaying);
        // Pausing first means time changes only through the seeks below.
        Press(KeyCode.Space);
        var player = MainScene.Player;
        var timeline = MainScene.TimeLine;

        // Frame 120 typed into the current-frame field is 1 s at the timeline's 120 frames a second.
        EventSystem.current.SetSelectedGameObject(timeline.CurrenTimeInput.gameObject);
        timeline.CurrenTimeInput.text = "120";
        // Deselecting the field ends the edit, which commits the typed frame: 120 / 120 = 1 s.
        EventSystem.current.SetSelectedGameObject(null);
        Assert.Equal(1.0, player._timeSeconds, 6);

        // Pressed at a quarter of the timeline's 0..240 frames and dragged to three quarters.
        var corners = new Vector3[4];
        timeline.Background.GetWorldCorners(corners);
        // Corners 0 and 2 are the background's bottom-left and top-right, so At(x) lies a fraction
        // x across it. 0.25 × 240 = 60 frames, which is 0.5 s, and 0.75 gives 180 frames, which is
        // 1.5 s.
        Vector3 At(float x) => Vector3.Lerp(corners[0], corners[2], x);
        MediaHost.SetMousePosition(At(0.25f));
        MediaHost.SetMouseButton(0, true);
        ExecuteEvents.Execute(timeline.Background.gameObject, new PointerEventData(EventSystem.current) { position = At(0.25f) }, ExecuteEvents.pointerDownHandler);
        World.Step();
        Assert.Equal(0.5, player._timeSeconds, 6);
        MediaHost.SetMousePosition(At(0.75f));
        // Only the mouse moves while the button is held, and the seek follows it.
        World.Step(2);
        Assert.Equal(1.5, player._timeSeconds, 6);
        // The cursor sits in the 1/241 slot under the mouse.
        var mouse = timeline.Background.InverseTransformPoint(At(0.75f)).x;
        // Frames 0 to 240 make 241 slots across the background, and the cursor lies at or left of
        // the mouse by less than one slot's width.
        Assert.InRange(timeline.Cursor.localPosition.x, mouse - timeline.Background.rect.width / 241, mouse);
        MediaHost.SetMouseButton(0, false);
        World.Step();
        MediaHost.SetMousePosition(At(0.5f));
        World.Step(2);
        // After the button is released, moving the mouse no longer seeks.
        Assert.Equal(1.5, player._timeSeconds, 6);
        NoErrors();
    }

    [Fact]
    public void PlaybackWrapsAroundItsRangeOrStopsAtItsEnd()
    {
        Build();
        // 31 frames at 30 per second make a 1 s take, added straight to the recorder without a
        // file.
        var take = MainScene.Recorder.AddFileRecording("take", Walk(31));
        var player = MainScene.Player;
        player.Play(take, true);
        player.MinRange = -5;
        player.MaxRange = 0.5;
        // The negative minimum is clamped to 0.
        Assert.Equal(0, player.MinRange);
        player.Seek(0.49);
        World.Step(2);
        // Starting 0.01 s before the 0.5 s maximum, two steps (about 0.033 s) cross it, and the
        // looping play wraps back near 0.
        Assert.InRange(player._timeSeconds, 0, 0.1);

        player.Play(take, false);
        player.speed = -1;
        World.Step(2);
        // Without looping, playing backwards from the start pauses at 0.
        Assert.True(player._isPaused);
        Assert.Equal(0, player._timeSeconds);

        Assert.True(player.Stop());
        Assert.Null(player.CurrentAnimation);
        Assert.False(player.Seek(0.5));
        // Stop reports true only while a take is loaded. After it, Seek and Stop both return
        // false.
        Assert.False(player.Stop());
    }

    // ---- playback filter and triangulation analysis ----

    [Fact]
    public void ThePlayedTakeIsFilteredAndDrawnAsTrails()
    {
        // A walker whose ankles jitter 2 cm from frame to frame.
        var frames = Walk(60);
        for (int i = 0; i < frames.Count; i++)
        {
            // Index 14 is the left ankle whose trails are checked below. Alternating ±2 cm makes
            // each frame-to-frame step 4 cm.
            frames[i].SkeletonFrame[0].Positions[14].Y += i % 2 == 0 ? 0.02f : -0.02f;
        }
        Build(Write(frames));
        var analysis = MainScene.PlaybackAnalysis;
        analysis.GaussianKernelSize = 5;
        analysis.GaussianSigma = 2;
        // The Gaussian settings must be set before playback starts to shape the trails.
        // IsOverrideAnimation makes the filtered positions replace the played ones.
        analysis.IsOverrideAnimation = true;
        StepUntil(() => MainScene.Player._isPlaying);
        World.Step(2);

        var trails = analysis.GetComponentsInChildren<MarkerTrail>();
        // Trail names are a kind prefix, the joint name, and "_1" for skeleton id 1.
        var raw = trails.Single(t => t.name == "LAnkle_1").Vertices;
        var filtered = trails.Single(t => t.name == "FilteredLAnkle_1").Vertices;
        Assert.Contains(trails, t => t.name == "ButterworthRAnkle_1");
        Assert.Equal(60, raw.Length);
        // The largest vertical step between neighbours over indices 1 to Length-2. The filtered
        // trail must jitter less than a quarter of the raw one.
        float Jitter(Vector3[] v) => Enumerable.Range(1, v.Length - 2).Max(i => Math.Abs(v[i].y - v[i - 1].y));
        Assert.True(Jitter(filtered) < Jitter(raw) / 4, $"{Jitter(filtered)} vs {Jitter(raw)}");
        // The filtered positions replace the played skeletons'.
        Assert.Equal(filtered[30].y, MainScene.Player.CurrentAnimation.PlaybackKeyeframes[30].Skeletons[0].skeletonReply.Positions[14].Y, 4);
        NoErrors();
    }

    [Fact]
    public void EveryTrailOfTheAnalysisIsDrawnFromThePlayedTakeAfterAGridEdit()
    {
        // A recording folder with two calibrated cameras at (1, 2, -4) and (-1, 2, -4), and a take whose
        // detections see the walker's left ankle marker 10 cm above the skeleton's ankle.
        var rec = Directory.CreateTempSubdirectory("rec").FullName;
        // The take is placed inside this folder, beside the h264 and calibration folders.
        Directory.CreateDirectory(Path.Combine(rec, "h264"));
        Directory.CreateDirectory(Path.Combine(rec, "calibration"));
        var cameras = new[] { ("camA", 1f), ("camB", -1f) };
        foreach (var (id, x) in cameras)
        {
            // Each camera has a 64x48 pinhole calibration with focal length 40, centre (32, 24),
            // identity rotation and translation (x, -2, 4).
            File.WriteAllText(Path.Combine(rec, "calibration", id + ".json"), System.Text.Json.JsonSerializer.Serialize(new
            {
                K = new[] { new[] { 40f, 0, 32 }, new[] { 0, 40f, 24 }, new[] { 0f, 0, 1 } },
                dist_coeff = new float[5], model = "pinhole", width = 64, height = 48, manufacture = "none",
                R = new[] { new[] { 1f, 0, 0 }, new[] { 0f, 1, 0 }, new[] { 0f, 0, 1 } },
                t = new[] { new[] { x }, new[] { -2f }, new[] { 4f } },
                t_world = new[] { new[] { x }, new[] { -2f }, new[] { 4f } },
                serial_number = id, camera_name = id, calibration_date = "2024-01-01",
            }));
        }
        var frames = Walk(30);
        // Each frame's marker lies 10 cm above the skeleton's left ankle.
        var marked = frames.Select(f => f.SkeletonFrame[0].Positions[14].ToUnity() + new Vector3(0, 0.1f, 0)).ToArray();
        for (int i = 0; i < frames.Count; i++)
        {
            var marker = new TrackedMarker { Id = "m", Type = "red", Radius = 0.02f, Position = marked[i].ToCore(), SkeletonId = "1", JointLabel = OBDALIO.Unity.SDK.Joints.GetJointName(14) };
            // One ray per camera, pointing from the camera's position to the marker.
            marker.Rays.Add(cameras.Select(c => (marked[i] - new Vector3(c.Item2, 2, -4)).ToCore()));
            // Each frame gets an object detection seen by both cameras and holding that one
            // marker.
            frames[i].ObjectDetectionFrame.Add(new ObjectDetectionReply { CaptureTime = frames[i].CaptureTime, Cameras = { "camA", "camB" }, Markers = { marker } });
        }
        var take = Path.Combine(Directory.CreateDirectory(Path.Combine(rec, "takes")).FullName, "take.obdalio");
        File.Move(Write(frames), take);
        Build(take);
        // The wait also covers both camera views being created from the calibration files.
        StepUntil(() => MainScene.Player._isPlaying && MainScene.Cameras.CameraViewByCameraId.Count == 2);
        // The parts that show themselves in the property grid have done so.
        World.Step(10);

        // The user picks the median leg length in the analysis' row of the property grid.
        var row = MainScene.PropertyGrid.PropertyUIByItemPropertyName[Tuple.Create((object)MainScene.PlaybackAnalysis, "LengthAdjustment")];
        // The dropdown's value is the enum's integer, so choosing Median triggers the same change
        // a user pick would.
        row.GetComponentInChildren<Dropdown>().value = (int)OBDALIO.Filters.PlaybackVisualizationController.LengthAdjustmentMethods.Median;
        World.Step();

        var trails = MainScene.PlaybackAnalysis.GetComponentsInChildren<MarkerTrail>().ToDictionary(t => t.name, t => t.Vertices);
        foreach (var kind in new[] { "", "Filtered", "Butterworth", "Lengthy", "NaiveTri" })
        {
            // Every kind of trail, for both ankles, holds one vertex per frame of the 30-frame
            // take.
            Assert.Equal(30, trails[kind + "LAnkle_1"].Length);
            Assert.Equal(30, trails[kind + "RAnkle_1"].Length);
        }
        // The triangulated ankle is the marker the cameras saw; the raw one is the skeleton's.
        Assert.True((trails["NaiveTriLAnkle_1"][20] - marked[20]).magnitude < 1e-3f, $"{trails["NaiveTriLAnkle_1"][20]} vs {marked[20]}");
        // The raw trail follows the skeleton, so it lies exactly 0.1 below the marker.
        Assert.Equal(marked[20].y - 0.1f, trails["LAnkle_1"][20].y, 4);
        NoErrors();
    }
}
