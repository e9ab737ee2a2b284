/*
 * Tests the main scene's dialogs: error toasts, the message box and its queue, the About box, the
 * update check against a local HTTP server, the property-grid presets and the Ctrl+S and Ctrl+Q
 * shortcuts. Most tests begin with Start, which resets the world, builds the scene and steps
 * twice. They then drive the UI through button onClick events and the media host's simulated keys.
 * A module initializer points XDG_CONFIG_HOME at a new temporary folder before any test runs, so
 * saved presets land there. The update tests also set an environment setting and the player-loop
 * version, and put both back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using OBDALIO.Mocap.Menus;
using OBDALIO.MocapStudio;
using SFB;
using Servers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static World;

// The presets the tests save go under the user's application-data folder: keep them in a temporary one.
static class ApplicationDataFolder
{
    /// <summary>
    /// Runs once when the test assembly loads, before any test in it.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporary() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("config").FullName);
}

// Notifications, the About box, the update check, the property-grid presets and the file menu shortcuts, and the
// message box they all answer through, run in the main scene.
public class DialogsTests
{
    // The product's name as the update check's installer pattern writes it.
    static readonly string Product = ProductName();

    static string ProductName()
    {
        // Walks up from the test binaries' folder to the one holding Program.sln. If none is
        // found, GetDirectoryName eventually returns null and Path.Combine throws.
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Program.sln"))) dir = Path.GetDirectoryName(dir);
        string source = File.ReadAllText(Path.Combine(dir, "003_OBDALIO", "src", "UpdateChecker.cs"));
        // Takes the text between a verbatim string's opening quote and " Windows (" in the update
        // checker's source; if nothing matches, Groups[1].Value is the empty string.
        return System.Text.RegularExpressions.Regex.Match(source, "@\"([^\"]+?) Windows \\(").Groups[1].Value;
    }

    static MessageBoxView Box => MainScene.MessageBoxView;

    static void Click(Button button)
    {
        // onClick.Invoke also fires on a hidden button, so visibility is asserted first.
        Assert.True(button.gameObject.activeInHierarchy, button.name + " is not shown");
        button.onClick.Invoke();
    }

    static Text Label(Component c, string child) => c.transform.Find(child).GetComponent<Text>();

    static void Press(KeyCode key, params KeyCode[] modifiers)
    {
        // Modifiers go down before the key and come up after it, with one step while all are held
        // and one after the release.
        foreach (var m in modifiers) MediaHost.SetKey(m, true);
        MediaHost.SetKey(key, true);
        World.Step();
        MediaHost.SetKey(key, false);
        foreach (var m in modifiers) MediaHost.SetKey(m, false);
        World.Step();
    }

    // The toasts with this message (errors of other tests' leftover threads may add their own).
    static NotificationPopup[] Toasts(string message) =>
        MainScene.Notifications.GetComponentsInChildren<NotificationPopup>().Where(t => Label(t, "Message").text == message).ToArray();

    static void Start()
    {
        World.Reset();
        // Built with no take files.
        MainScene.Build(new string[0]);
        World.Step(2);
    }

    // ---- notifications ----

    [Fact]
    public void AnErrorLoggedWhileRunningShowsAToastWithItsDetails()
    {
        Start();

        Debug.LogError("Disk full");
        // A single step is enough for the logged error's toast to appear.
        World.Step();

        var toast = Assert.Single(Toasts("Disk full"));
        Assert.Equal("Error", Label(toast, "Title").text);

        // The toast's Action button opens the error details in the message box. The box's apply
        // button offers to open the log file.
        Click(toast.transform.Find("Action").GetComponent<Button>());
        Assert.True(Box.gameObject.activeSelf, string.Join(" | ", World.Errors));
        Assert.Equal("Error Details", Box.CaptionText.text);
        Assert.StartsWith("Disk full\n\n", Box.MessageText.text);
        Assert.Equal("Open Log File", Box.ApplyButton.GetComponentInChildren<Text>().text);
        Click(Box.OkButton);
        Assert.False(Box.gameObject.activeSelf);

        // The action closes the toast: it fades out and is gone.
        World.Step(30);
        Assert.Empty(Toasts("Disk full"));
    }

    [Fact]
    public void AnErrorLoggedOnAnotherThreadShowsItsToastOnTheNextFrame()
    {
        Start();

        // Joining makes sure the error has been logged before the assertion, so the missing toast
        // shows that messages from another thread wait for the next frame.
        var worker = new Thread(() => Debug.LogError("Camera lost"));
        worker.Start();
        worker.Join();
        Assert.Empty(Toasts("Camera lost"));
        World.Step();

        Assert.Single(Toasts("Camera lost"));
    }

    [Fact]
    public void RepeatedToastsStackUpToTheThresholdThenCollapseAndExpire()
    {
        Start();

        // Twelve identical notifications shown in one frame.
        for (int i = 0; i < 12; i++) NotificationController.Show("Sync", "Clock drift", NotificationIcon.Warning);
        World.Step();

        // Eleven stack; the twelfth joins the newest as a repeat with a count badge.
        var toasts = Toasts("Clock drift");
        Assert.Equal(11, toasts.Length);
        var repeats = toasts.Select(t => t.transform.Find("Repeats")).Where(r => r.gameObject.activeSelf).ToArray();
        // Only one toast shows a repeat badge, and it counts the newest toast plus the twelfth
        // notification, giving "2".
        Assert.Equal("2", Assert.Single(repeats).GetComponentInChildren<Text>().text);

        // 3 s shown after a 0.3 s slide-in, then a 0.3 s fade.
        World.Step(60 * 4);
        Assert.Empty(Toasts("Clock drift"));
    }

    // ---- the message box ----

    [Fact]
    public void TheBoxAnswersEachButtonWithItsInputAndToggle()
    {
        Start();
        MessageBoxEventArgs ok = null, cancel = null, apply = null;
        // One call with every option: input default "Take", the toggle shown, three buttons with
        // their own handlers, and the toggle labelled "Don't show again".
        void Ask() => MessageBox.Show("Start", "Session name:", e => ok = e, e => cancel = e, "Take", true,
            "Record", "Cancel", "Later", e => apply = e, "Don't show again", MessageBox.Icons.Info);

        Ask();
        Assert.Equal("Take", Box.InputField.text);
        Assert.False(Box.TriggerToggle.isOn);
        // The typed input and the checked toggle reach the Cancel handler unchanged.
        Box.InputField.text = "Take 2";
        Box.TriggerToggle.isOn = true;
        Click(Box.CancelButton);
        Assert.Null(ok);
        Assert.False(cancel.Ok);
        Assert.Equal("Take 2", cancel.InputFieldValue);
        Assert.True(cancel.IsTriggerChecked);

        // The box is asked for again, and it shows the default input and an unchecked toggle
        // rather than the last answer.
        Ask();
        Click(Box.OkButton);
        Assert.True(ok.Ok);
        Assert.Equal("Take", ok.InputFieldValue);
        Assert.False(ok.IsTriggerChecked);

        Ask();
        // Apply calls only its own handler, with Ok false, and closes the box.
        Click(Box.ApplyButton);
        Assert.False(apply.Ok);
        Assert.False(Box.gameObject.activeSelf);
    }

    [Fact]
    public void ABoxAskedForWhileOneShowsWaitsForItToClose()
    {
        Start();
        var answered = "";

        // The second Show is queued while the first box is open, so each handler runs in turn as
        // its box is answered.
        MessageBox.Show("First", "1", e => answered += "1");
        MessageBox.Show("Second", "2", e => answered += "2");
        Assert.Equal("First", Box.CaptionText.text);

        Click(Box.OkButton);
        Assert.Equal("1", answered);
        Assert.True(Box.gameObject.activeSelf);
        Assert.Equal("Second", Box.CaptionText.text);

        Click(Box.OkButton);
        Assert.Equal("12", answered);
        Assert.False(Box.gameObject.activeSelf);
    }

    [Fact]
    public void AnErrorBoxHasOnlyItsOkButtonAndItsIcon()
    {
        Start();

        MessageBox.ShowError("Export", "Failed.");

        Assert.Equal("OK", Box.OkButton.GetComponentInChildren<Text>().text);
        Assert.False(Box.CancelButton.gameObject.activeSelf);
        Assert.False(Box.ApplyButton.gameObject.activeSelf);
        Assert.False(Box.TriggerToggle.gameObject.activeSelf);
        Assert.False(Box.InputField.gameObject.activeSelf);
        // An error box uses the warning icon.
        Assert.Same(MessageBox.Icons.Warning, Box.IconImage.sprite);
        Assert.True(Box.IconImage.gameObject.activeSelf);
    }

    [Fact]
    public void WithoutABoxInTheSceneShowLogsAnError()
    {
        // Only the world is reset; no scene is built, so there is no message box to show.
        World.Reset();

        MessageBox.ShowInfo("Saved", "Done.");

        Assert.Contains(World.Errors, e => e.Contains("No message box in the scene"));
    }

    // ---- About box ----

    [Fact]
    public void TheHelpMenuShowsTheAboutBoxWithTheVersion()
    {
        Start();

        Click(MainScene.HelpMenu.AboutButton);

        Assert.True(Box.gameObject.activeSelf);
        Assert.Equal(MainScene.HelpMenu.AboutTitle, Box.CaptionText.text);
        // The About text includes the running application version.
        Assert.Contains("Current version: " + Application.version, Box.MessageText.text);
        Assert.Same(MessageBox.Icons.AR51Logo, Box.IconImage.sprite);
        Click(Box.OkButton);
        Assert.False(Box.gameObject.activeSelf);
        Assert.Empty(World.Errors);
    }

    // ---- update check ----

    // A stand-in update server on this machine serving a folder of installers; the start finds its listing
    // through the setting. The running version is 2.0.0.
    static void WithUpdateSite(Action<string> test, params string[] installers)
    {
        // Each installer file gets the same 300,000 bytes, cycling through 0 to 255, so a download
        // can be compared byte for byte.
        var folder = Directory.CreateTempSubdirectory("updates").FullName;
        foreach (var name in installers) File.WriteAllBytes(Path.Combine(folder, name), Enumerable.Range(0, 300_000).Select(i => (byte)i).ToArray());
        // Binding to port 0 lets the system pick a free port; the listener is then stopped so the
        // update server can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var version = PlayerLoopHost.Version;
        try
        {
            using var server = new UpdateServer(port, folder);
            // The listing URL points at the local server's container listing; the scene built
            // inside the test reads it from this setting.
            Environment.SetEnvironmentVariable(MainScene.UpdateListingUrlSetting, $"http://127.0.0.1:{port}/filearchive?restype=container&comp=list");
            PlayerLoopHost.Version = "2.0.0";
            test(folder);
        }
        finally
        {
            // The finally puts back the setting and the version, and deletes the saved installer
            // info so a skipped version does not carry over to other tests.
            Environment.SetEnvironmentVariable(MainScene.UpdateListingUrlSetting, null);
            PlayerLoopHost.Version = version;
            PlayerPrefs.DeleteKey(InstallerVersionInfo.PlayerPrefsKey);
            PlayerPrefs.Save();
        }
    }

    [Fact]
    public void TheUpdateCheckOffersTheNewestInstallerAndDownloadsIt()
    {
        WithUpdateSite(folder =>
        {
            // The downloaded installer is expected in the system temp folder, under a name the
            // checker builds from the product and the version. Any copy left by an earlier run is
            // deleted first.
            var installer = Path.Combine(Path.GetTempPath(), Product + " 2.5.0.0 Installer.exe");
            File.Delete(installer);
            try
            {
                Start();
                // The offer appears by itself once the listing is checked after start-up.
                StepUntil(() => Box.gameObject.activeSelf);

                Assert.Equal("New Version Available!", Box.CaptionText.text);
                Assert.Contains("Version: 2.5.0.0", Box.MessageText.text);
                Click(Box.OkButton);

                var checker = MainScene.UpdateChecker;
                StepUntil(() => checker.DownloadStatusText.text == "Download Complete. Installing...");
                Assert.True(checker.DownloadPanel.gameObject.activeSelf);
                Assert.Equal(1f, checker.DownloadProgressBar.Progress);
                Assert.Equal(File.ReadAllBytes(Path.Combine(folder, Product + " Windows 2.5.0.0.exe")), File.ReadAllBytes(installer));
                // The downloaded Windows installer can't be run on this host.
                Assert.Contains("Failed to start installer", Assert.Single(World.Errors));

                // The download panel hides on its own some frames after completion.
                World.Step(60 * 2 + 1);
                Assert.False(checker.DownloadPanel.gameObject.activeSelf);
            }
            finally
            {
                File.Delete(installer);
            }
        }, Product + " Windows 2.1.0.0.exe", Product + " Windows 2.5.0.0.exe", Product + " Windows 1.9.0.0.exe", "Other Tool 9.0.0.0.exe");
    }

    [Fact]
    public void ASkippedVersionMarkedDontShowAgainIsNotOfferedAgain()
    {
        WithUpdateSite(folder =>
        {
            Start();
            StepUntil(() => Box.gameObject.activeSelf);
            Box.TriggerToggle.isOn = true;
            Click(Box.CancelButton);

            var listed = false;
            // The second start is judged finished once the listing download has been logged; a
            // threaded log callback is used because that message may come from another thread.
            Application.LogCallback seen = (message, stack, type) => listed |= message.Contains("Download complete from");
            Application.logMessageReceivedThreaded += seen;
            try
            {
                Start();
                StepUntil(() => listed);
                // A few more steps give a box time to appear if one were going to.
                World.Step(5);
            }
            finally
            {
                Application.logMessageReceivedThreaded -= seen;
            }
            Assert.False(Box.gameObject.activeSelf);
            Assert.Empty(World.Errors);
        }, Product + " Windows 2.5.0.0.exe");
    }

    [Fact]
    public void TheListingGivesTheNewestVersionedInstallerOnTheListingsHost()
    {
        World.Reset();
        // The listing begins with a byte-order mark and holds an installer without a version
        // number and one from another product.
        string listing = "\uFEFF<?xml version=\"1.0\"?><EnumerationResults><Blobs>" +
            "<Blob><Name>" + Product + " Windows 1.10.0.0R.exe</Name></Blob>" +
            "<Blob><Name>" + Product + " Windows 1.9.5.0.exe</Name></Blob>" +
            "<Blob><Name>" + Product + " Windows latest.exe</Name></Blob>" +
            "<Blob><Name>Other Windows 7.0.0.0.exe</Name></Blob>" +
            "</Blobs></EnumerationResults>";

        var latest = InstallerVersionInfo.ExtractLatestVersion(listing, "http://127.0.0.1:8123/files?restype=container&comp=list");

        Assert.Equal(new Version(1, 10, 0, 0), latest.Version);
        Assert.Equal("http://127.0.0.1:8123/files/" + Product + " Windows 1.10.0.0R.exe", latest.Url);
        Assert.Empty(World.Errors);

        // An unparseable listing gives null and logs exactly one error.
        Assert.Null(InstallerVersionInfo.ExtractLatestVersion(" ", "http://127.0.0.1:8123/files"));
        Assert.Single(World.Errors);
    }

    // ---- property-grid presets ----

    static Button[] PresetButtons() => MainScene.Presets.PresetContainer.GetComponentsInChildren<Button>(true)
        .Where(b => b.transform.parent == MainScene.Presets.PresetContainer).ToArray();

    /// <summary>
    /// Returns null when no preset has that name.
    /// </summary>
    static Button PresetButton(string name) => PresetButtons().SingleOrDefault(b => b.GetComponentInChildren<Text>(true).text == name);

    // Types into the grid's "Cells Per Meter" row on the Properties tab.
    static void TypeCellsPerMeter(string value)
    {
        Tab("Properties");
        // Trailing asterisks are trimmed so the row is found whether or not its name carries them.
        var field = MainScene.PropertyGrid.PropertyUIByItemPropertyName.Values.Single(r => r.PropertyNameText.text.TrimEnd('*') == "Cells Per Meter").InputField.GetComponent<InputField>();
        field.Select();
        field.text = value;
        // Clearing the selection ends the edit; the grid is expected to hold the typed value after
        // this, before the tab changes.
        EventSystem.current.SetSelectedGameObject(null);
        Tab("Presets");
    }

    // The old buttons go at the end of the frame.
    static void OpenPresetMenu()
    {
        Click(MainScene.Presets.PresetMenuItem);
        World.Step();
    }

    static void Tab(string name) => Click(MainScene.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == name));

    [Fact]
    public void PresetsSaveTheGridsValuesByNameOrToAFileAndLoadThemBack()
    {
        Start();
        var presets = MainScene.Presets;
        var grid = UnityEngine.Object.FindObjectOfType<LineGrid>();
        // The preset list is filled some frames after start-up.
        StepUntil(() => presets.PresetContainer.childCount > 0);
        // Removes a "Four" preset left by an earlier run so that the save starts clean.
        File.Delete(Path.Combine(PropertyGridPresetsManager.PresetDirectory, "Four.json"));

        TypeCellsPerMeter("4");
        // Saving by name asks for the name in the message box.
        Click(presets.SavePresetButton);
        Box.InputField.text = "Four";
        Click(Box.OkButton);
        TypeCellsPerMeter("7");
        Assert.Equal(7, grid.CellsPerMeter);

        OpenPresetMenu();
        Click(PresetButton("Four"));
        Assert.Equal(4, grid.CellsPerMeter);
        // Loading a preset also closes the preset panel.
        Assert.False(presets.PresetPanel.gameObject.activeSelf);

        OpenPresetMenu();
        // Each preset button has its own Delete child, and deleting needs confirming in the box.
        Click(PresetButton("Four").transform.Find("Delete").GetComponent<Button>());
        Assert.Equal("Delete Preset", Box.CaptionText.text);
        Click(Box.OkButton);
        OpenPresetMenu();
        Assert.Null(PresetButton("Four"));
        // The Default preset is still listed after the delete.
        Assert.NotNull(PresetButton("Default"));

        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "grid.json");
        // NextAnswer sets the path the file dialog returns for the next save.
        StandaloneFileBrowser.NextAnswer = new[] { file };
        Click(presets.SavePresetToFileButton);
        TypeCellsPerMeter("9");
        StandaloneFileBrowser.NextAnswer = new[] { file };
        // Loading the file saved while the value was 4 overrides the 9 typed just before.
        Click(presets.LoadPresetFromFileButton);
        Assert.Equal(4, grid.CellsPerMeter);
        Assert.True(World.Errors.Count == 0, string.Join(" | ", World.Errors));
    }

    // ---- file menu shortcuts ----

    [Fact]
    public void CtrlSExportsToThePickedFileAndCtrlQQuits()
    {
        Start();
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "scene.fbx");

        StandaloneFileBrowser.NextAnswer = new[] { path };
        Press(KeyCode.S, KeyCode.LeftControl);
        // The export writes ten zero bytes to the picked path.
        Assert.Equal(new byte[10], File.ReadAllBytes(path));

        Assert.False(PlayerLoopHost.QuitRequested);
        // Either Control key works: Save was pressed with the left one, Quit with the right.
        Press(KeyCode.Q, KeyCode.RightControl);
        Assert.True(PlayerLoopHost.QuitRequested);
        Assert.Empty(World.Errors);
    }

    [Fact]
    public void AShortcutNeedsExactlyItsModifiersAndNoFieldBeingEdited()
    {
        Start();
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "scene.fbx");
        StandaloneFileBrowser.NextAnswer = new[] { path };

        Press(KeyCode.S);
        // Neither a bare S nor Ctrl+Shift+S exports.
        Press(KeyCode.S, KeyCode.LeftControl, KeyCode.LeftShift);
        Assert.False(File.Exists(path));

        MessageBox.Show("Save Preset...", "Name:", null, null, "Preset", true);
        // While the box's input field is selected the shortcut is ignored, and it works again once
        // the selection is cleared.
        EventSystem.current.SetSelectedGameObject(Box.InputField.gameObject);
        Press(KeyCode.S, KeyCode.LeftControl);
        Assert.False(File.Exists(path));

        EventSystem.current.SetSelectedGameObject(null);
        Press(KeyCode.S, KeyCode.LeftControl);
        Assert.True(File.Exists(path));
    }

    [Fact]
    public void ShortcutsWithoutAFileMenuLogAnError()
    {
        World.Reset();
        // A shortcuts handler alone in an empty world logs that it found no file menu within two
        // steps.
        new GameObject("Shortcuts").AddComponent<ShortcutsHandler>();

        World.Step(2);

        Assert.Contains(World.Errors, e => e.Contains("found no FileMenuView"));
    }
}
