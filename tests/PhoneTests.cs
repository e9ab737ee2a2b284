/*
 * Drives the phones' recording panel by invoking its buttons and message box directly, then steps
 * the world until the status text, the phones' folders or a download folder show the result. Start
 * builds the scene, turns on the OMS service and launches one StandInServer running "PhoneServer"
 * per option array, each with its own folder under a temporary root. Dispose stops the services,
 * then disposes those servers, then deletes the root. Record, StopRecording and Delete clear
 * ProgressStatus before clicking, so each wait matches only the message that click produces. Each
 * recording is a text of "key: value" lines that Video parses to check size, frame rate, exposure
 * and timing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using OBDALIO.Core;
using OBDALIO.Unity.SDK;
using OMS.Core;
using SFB;
using SkiaSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static StandInServer;
using static World;

// The phones' recording panel and a phone camera's live feed, run in the main scene
// against phone stand-ins that register at the registration server's stand-in on 127.0.0.1.
public class PhoneTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temporary root,
    /// deleted recursively in Dispose.
    /// </summary>
    readonly string _root = Directory.CreateTempSubdirectory("phones").FullName;
    /// <summary>
    /// Every server that Start launches is kept here so that Dispose can dispose it.
    /// </summary>
    readonly List<StandInServer> _phones = new List<StandInServer>();

    public PhoneTests()
    {
        // The discovery port is set before Start builds the scene and starts the service manager,
        // so both sides use it.
        OmsSettings.DiscoveryPort = FreeUdpPort();
    }

    // The manager lets go of the phones first, so that disabling the panel sends them nothing.
    public void Dispose()
    {
        World.StopServices();
        _phones.ForEach(p => p.Dispose());
        // Deleting recursively also removes the download folders that tests create under the root.
        Directory.Delete(_root, true);
    }

    static MobileVideoRecorderController Recorder => MainScene.MobileVideoRecorder;
    /// <summary>
    /// The helpers poll this text and compare it with exact messages such as "All devices stopped
    /// recording".
    /// </summary>
    static string Status => Recorder.ProgressStatus.text;

    // The main scene, its registration server, and phones registered there; returns each phone's video folder.
    string[] Start(params string[][] phones)
    {
        World.Reset();
        // Awaits continue in frames, as in the program, not on the test runner's threads.
        PlayerLoopHost.InstallSynchronizationContext();
        MainScene.Build(new string[0]);
        World.Step(2);
        // Turning RunOMS on starts the registration server, and the wait for IsConnected ensures
        // it is up before any phone is launched.
        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);
        var folders = new List<string>();
        foreach (var options in phones)
        {
            // options[0] is both the phone's name and its folder name, and the rest of the array
            // is passed on as extra arguments. For example, {"Front", "--clock-skew", "3"} becomes
            // --name Front --folder <root>/Front --clock-skew 3.
            var folder = Path.Combine(_root, options[0]);
            folders.Add(folder);
            _phones.Add(new StandInServer("PhoneServer", new[] { "--name", options[0], "--folder", folder }.Concat(options.Skip(1)).ToArray()));
        }
        // Waits until the recorder lists exactly one mobile device per requested phone and its
        // toolbar is active.
        StepUntil(() => Recorder.GetMobileDevices().Length == phones.Length && Recorder.Toolbar.activeSelf);
        return folders.ToArray();
    }

    static void Click(Button button)
    {
        // Fails with the button's name if the button or any parent is inactive, instead of
        // invoking a control the user could not reach.
        Assert.True(button.gameObject.activeInHierarchy, button.name + " is not shown");
        button.onClick.Invoke();
    }

    static void Answer(string input = null)
    {
        // A null input leaves the field untouched, which is how a plain confirmation such as
        // Delete's is answered.
        if (input != null) MainScene.MessageBoxView.InputField.text = input;
        Click(MainScene.MessageBoxView.OkButton);
    }

    static void Record(string take, int resolution)
    {
        Recorder.ProgressStatus.text = "";
        // The dropdown index chooses the resolution. Index 1 gives the "1920x1080" that the first
        // test reads back from both recordings.
        Recorder.MobileVideoResolutionDropdown.value = resolution;
        Click(Recorder.ToggleRecordingButton);
        // The record toggle asks for a take name in the message box, and Answer types it there and
        // presses OK.
        Answer(take);
        StepUntil(() => Status.StartsWith("Recording on "));
    }

    static void StopRecording()
    {
        Recorder.ProgressStatus.text = "";
        Click(Recorder.ToggleRecordingButton);
        StepUntil(() => Status == "All devices stopped recording");
    }

    // Downloads into the folder and waits until it holds copies of the phones' files.
    static void Download(Button button, string folder, params string[] files)
    {
        // The next folder dialog returns this folder without any UI, so the button downloads
        // straight into it.
        StandaloneFileBrowser.NextAnswer = new[] { folder };
        Click(button);
        // Waits until each expected file has a byte-identical copy of the same name in the folder.
        // The count check after it then rules out extra files.
        StepUntil(() => files.All(f => Same(f, Path.Combine(folder, Path.GetFileName(f)))));
        Assert.Equal(files.Length, Directory.GetFiles(folder).Length);
    }

    // False also while the download still holds the file.
    static bool Same(string a, string b)
    {
        try
        {
            // The File.Exists check returns false for a copy that does not exist yet, without
            // reading anything.
            return File.Exists(b) && File.ReadAllBytes(a).SequenceEqual(File.ReadAllBytes(b));
        }
        catch (IOException)
        {
            return false;
        }
    }

    static void Delete(Button button)
    {
        Recorder.ProgressStatus.text = "";
        Click(button);
        // No input is given, so this only confirms the deletion prompt.
        Answer();
        StepUntil(() => Status == "Deletion complete.");
    }

    /// <summary>
    /// Ordinal order is deterministic: "Phone_Take.mp4" sorts before "Phone_Take_1.mp4" because '.'
    /// comes before '_'.
    /// </summary>
    static string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

    // A recording's description, as the phone stand-in writes it ("key: value" lines).
    static Dictionary<string, string> Video(string path) =>
        File.ReadAllLines(path).Where(l => l.Contains(": ")).ToDictionary(l => l.Split(": ")[0], l => l.Split(": ")[1]);

    // ---- phone video recording ----

    [Fact]
    public void ThePanelSyncsThePhonesClocksRecordsATakeWithTheExposureAndDownloadsAndDeletesIt()
    {
        // The two phones get clock skews of opposite sign, so the time sync has to correct one
        // clock forward and the other back.
        var folders = Start(new[] { "Front", "--clock-skew", "3" }, new[] { "Side", "--clock-skew", "-2" });

        Click(Recorder.StartTimeSyncButton);
        StepUntil(() => Status.StartsWith("Time sync completed"));
        foreach (var device in ServiceManager.Server.Devices)
        {
            var before = HighResTime.PyTime;
            var phone = device.UnityClient.GetPyTime(new Empty()).Value;
            // The phone's clock is compared with the midpoint of host readings taken before and
            // after the call, which cancels an even round-trip delay. It must land within 50 ms.
            Assert.InRange(phone - (before + HighResTime.PyTime) / 2, -0.05, 0.05);
        }

        // Invoking onEndEdit acts as the user finishing the edit. The 0.065 entered here comes
        // back as exposure-ns 65000 in every recording.
        Recorder.ExposureInputField.onEndEdit.Invoke("0.065");
        StepUntil(() => Status == "Setting exposure… (6/6)");
        Assert.Equal("0.065", Recorder.ExposureButton.GetComponentInChildren<Text>().text);

        Record("Take", 1);
        Assert.Equal("Recording on 2/2 device(s)", Status);
        // A Stopwatch measures real time, not world steps, so the take runs for more than 1.5 real
        // seconds however fast frames are stepped.
        var clock = Stopwatch.StartNew();
        StepUntil(() => clock.Elapsed.TotalSeconds > 1.5);
        StopRecording();

        // Each phone names its file "<phone name>_<take name>.mp4".
        var front = Video(Path.Combine(folders[0], "Front_Take.mp4"));
        var side = Video(Path.Combine(folders[1], "Side_Take.mp4"));
        foreach (var video in new[] { front, side })
        {
            Assert.Equal("1920x1080", video["size"]);
            Assert.Equal("60", video["frame-rate"]);
            Assert.Equal("false", video["auto-exposure"]);
            Assert.Equal("65000", video["exposure-ns"]);
            Assert.Equal("80016", video["iso"]);
            Assert.True(long.Parse(video["frames"]) > 0);
        }
        // The synchronized clocks begin both takes at the same moment.
        Assert.InRange(double.Parse(front["start"], CultureInfo.InvariantCulture) - double.Parse(side["start"], CultureInfo.InvariantCulture), -0.05, 0.05);

        Download(Recorder.DownloadLatestFilesButton, Path.Combine(_root, "downloads"), Path.Combine(folders[0], "Front_Take.mp4"), Path.Combine(folders[1], "Side_Take.mp4"));

        // Each phone folder holds only this take, so deleting the latest files empties both.
        Delete(Recorder.DeleteLatestFilesButton);
        Assert.Empty(Directory.GetFiles(folders[0]));
        Assert.Empty(Directory.GetFiles(folders[1]));
        Assert.True(World.Errors.Count == 0, string.Join(" | ", World.Errors));
    }

    // ---- record takes, the phones' part ----

    [Fact]
    public void ATakeRecordedWithThePhoneSwitchOnRecords4K60OnEachPhoneUnderTheTakesName()
    {
        var folder = Start(new[] { "Phone" })[0];
        // With this switch on, the main recording toggle also starts video on the phones.
        MainScene.Recording.RecordMobileVideoToggle.IsOn = true;

        Click(MainScene.Recording.ToggleRecordingButton);
        Answer("Walk");
        StepUntil(() => MainScene.Recorder.IsRecording);
        // The phone's file is named after the recorder's current animation, whose name begins with
        // the typed "Walk" followed by an underscore.
        var video = Path.Combine(folder, $"Phone_{MainScene.Recorder.CurrentAnimation.Name}.mp4");
        Assert.Contains("Phone_Walk_", video);
        Assert.True(File.Exists(video));
        Click(MainScene.Recording.ToggleRecordingButton);
        // Waiting for the "stop" key ensures the description is complete before its values are
        // read.
        StepUntil(() => Video(video).ContainsKey("stop"));

        var take = Video(video);
        Assert.Equal("3840x2160", take["size"]);
        Assert.Equal("60", take["frame-rate"]);
        Assert.Equal("12582912", take["bit-rate"]);
        Assert.Equal("100000", take["max-duration-ms"]);
        Assert.True(World.Errors.Count == 0, string.Join(" | ", World.Errors));
    }

    // ---- rules ----

    [Fact]
    public void TheLatestFileIsTheOneThePhoneNamedForTheLastTakeWhileAllFilesMeansEveryFile()
    {
        var folder = Start(new[] { "Phone" })[0];
        Record("Take", 2);
        StopRecording();
        Record("Take", 2);
        StopRecording();
        // A second take with the same name does not overwrite the first: the phone adds a "_1"
        // suffix.
        Assert.Equal(new[] { "Phone_Take.mp4", "Phone_Take_1.mp4" }, Files(folder));

        // "Latest" picks only the last take's file, so afterwards only the earlier file remains on
        // the phone.
        Download(Recorder.DownloadLatestFilesButton, Path.Combine(_root, "latest"), Path.Combine(folder, "Phone_Take_1.mp4"));
        Delete(Recorder.DeleteLatestFilesButton);
        Assert.Equal(new[] { "Phone_Take.mp4" }, Files(folder));

        Download(Recorder.DownloadAllFilesButton, Path.Combine(_root, "all"), Path.Combine(folder, "Phone_Take.mp4"));
        Delete(Recorder.DeleteAllFilesButton);
        Assert.Empty(Directory.GetFiles(folder));
        Assert.True(World.Errors.Count == 0, string.Join(" | ", World.Errors));
    }

    [Fact]
    public void FilesOfOneNameOnTwoPhonesAreBothDownloaded()
    {
        var folders = Start(new[] { "Front" }, new[] { "Side" });
        File.WriteAllText(Path.Combine(folders[0], "Take.mp4"), "front");
        File.WriteAllText(Path.Combine(folders[1], "Take.mp4"), "side");
        var downloads = Path.Combine(_root, "downloads");
        StandaloneFileBrowser.NextAnswer = new[] { downloads };
        Click(Recorder.DownloadAllFilesButton);
        // Both phones hold a file named Take.mp4 with different contents. The wait ends only when
        // two downloaded files each match one original, so neither copy overwrote the other.
        StepUntil(() => Directory.Exists(downloads) && Directory.GetFiles(downloads).Count(f => folders.Any(p => Same(Path.Combine(p, "Take.mp4"), f))) == 2);
    }

    [Fact]
    public void ARefusedStartTurnsTheToggleBackOffAndAFailedDownloadIsReported()
    {
        // This phone accepts at most 1920x1080, so the first start, made without choosing a
        // resolution, is refused. The later Record with index 1 succeeds.
        var folder = Start(new[] { "Phone", "--max-width", "1920", "--max-height", "1080" })[0];
        var indicator = Recorder.ToggleRecordingButton.GetComponent<ServiceIndicator>();

        Click(Recorder.ToggleRecordingButton);
        Answer("Take");
        // The indicator follows the toggle and drops back off once the phone refuses to start.
        StepUntil(() => !indicator.IsOn);
        Assert.Contains(World.Errors, e => e.Contains("failed to start recording on Phone") && e.Contains("beyond the camera"));
        Assert.Empty(Directory.GetFiles(folder));

        Record("Take", 1);
        Assert.True(indicator.IsOn);
        StopRecording();
        // With the file removed on the phone, the download call reports NotFound, and the status
        // starts with "Download failed".
        File.Delete(Path.Combine(folder, "Phone_Take.mp4"));
        StandaloneFileBrowser.NextAnswer = new[] { Path.Combine(_root, "downloads") };
        Click(Recorder.DownloadLatestFilesButton);
        StepUntil(() => Status.StartsWith("Download failed"));
        Assert.Contains(World.Errors, e => e.Contains("Download RPC failed: Phone_Take.mp4") && e.Contains("NotFound"));
    }

    // ---- live camera feed, for phones ----

    [Fact]
    public void APhoneCameraStreamsThePhonesFramesUntilStoppedAndEndsWhenThePhoneHasNone()
    {
        // A single 8x4 red JPEG becomes the frame source of the phone started with --frames.
        // "Blind" gets no frames.
        var frames = Directory.CreateDirectory(Path.Combine(_root, "frames")).FullName;
        using (var frame = new SKBitmap(8, 4))
        {
            frame.Erase(SKColors.Red);
            File.WriteAllBytes(Path.Combine(frames, "0.jpg"), frame.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
        }
        Start(new[] { "Phone", "--frames", frames }, new[] { "Blind" });
        // Camera components are found by service name, keyed by their Name, and wrapped in
        // PhoneCamera.
        var cameras = ServiceManager.FindComponentsByService("CameraService").ToDictionary(c => c.Name, c => new PhoneCamera(c));

        var stream = cameras["Phone"].StartStreamingAsync(640, 480, 30, 80).Result;
        // The texture ends up 8x4, the size of the phone's frames, not the 640x480 that was
        // requested.
        StepUntil(() => stream.Texture.width == 8 && stream.Texture.height == 4);
        Assert.Equal(30, stream.ActualFrameRate);
        stream.Stop();
        StepUntil(() => !stream.IsStreaming);
        Assert.True(World.Errors.Count == 0, string.Join(" | ", World.Errors));

        var blind = cameras["Blind"].StartStreamingAsync(640, 480, 30, 80).Result;
        // The phone without frames ends the stream by itself, and the logged error names it
        // together with FailedPrecondition.
        StepUntil(() => !blind.IsStreaming);
        Assert.Contains(World.Errors, e => e.Contains("Blind") && e.Contains("FailedPrecondition"));
    }
}
