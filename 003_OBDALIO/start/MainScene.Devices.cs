using OBDALIO.MocapStudio;
using UnityEngine;
using UnityEngine.UI;

// The devices: the phones' recording panel (clock sync, recording at a resolution, exposure presets, download
// and delete of the videos; its toolbar shows while a phone is registered) and the servers' watchdog panel
// (a row per watchdog, polled every 5 s, with Kill, Revive, Run and Stop per row and for all).
public static partial class MainScene
{
    public static MobileVideoRecorderController MobileVideoRecorder { get; private set; }
    public static WatchdogController Watchdog { get; private set; }

    static partial void BuildDevices()
    {
        MobileVideoRecorder = BuildMobileVideoRecorder();
        Watchdog = BuildWatchdog();
        if (Recording)
        {
            Recording.MobileVideoRecorderController = MobileVideoRecorder;
        }
    }

    static MobileVideoRecorderController BuildMobileVideoRecorder()
    {
        // Built inactive and woken at once, as a loaded scene is, so that OnEnable finds its fields set.
        var panel = Panel("Phone Recording");
        panel.gameObject.SetActive(false);
        var recorder = panel.gameObject.AddComponent<MobileVideoRecorderController>();

        var toolbar = Panel("Toolbar", panel);
        recorder.Toolbar = toolbar.gameObject;
        recorder.StartTimeSyncButton = MainScene.Button("Sync Clocks", toolbar);
        recorder.MobileVideoResolutionDropdown = Ui<Dropdown>("Resolution", toolbar);
        recorder.MobileVideoResolutionDropdown.AddOptions(new System.Collections.Generic.List<string> { "3840x2160@60", "1920x1080@60", "1280x720@30" });
        recorder.DownloadLatestFilesButton = MainScene.Button("Download Latest", toolbar);
        recorder.DownloadAllFilesButton = MainScene.Button("Download All", toolbar);
        recorder.DeleteLatestFilesButton = MainScene.Button("Delete Latest", toolbar);
        recorder.DeleteAllFilesButton = MainScene.Button("Delete All", toolbar);
        recorder.ExposureInputField = Ui<InputField>("Exposure (ms)", toolbar);
        recorder.ExposureButton = MainScene.Button("Exposure", toolbar);
        recorder.LowExposureButton = MainScene.Button("Low Exposure", toolbar);
        recorder.HighExposureButton = MainScene.Button("High Exposure", toolbar);

        recorder.ToggleRecordingButton = MainScene.Button("Record", toolbar);
        var indicator = recorder.ToggleRecordingButton.gameObject.AddComponent<ServiceIndicator>();
        indicator.ToggleButton = recorder.ToggleRecordingButton;
        recorder.StartRecordingSprite = new Sprite { name = "Start Recording" };
        recorder.StopRecordingSprite = new Sprite { name = "Stop Recording" };

        // The progress bar fades in and out with the canvas group above it.
        var progress = Panel("Progress", panel);
        progress.gameObject.AddComponent<CanvasGroup>();
        recorder.ProgressStatus = Ui<Text>("Status", progress);
        recorder.ProgressBar = Ui<ProgressBarView>("Bar", progress);
        recorder.ProgressBar.ProgressBar = Panel("Fill", recorder.ProgressBar.transform);

        panel.gameObject.SetActive(true);
        return recorder;
    }

    static WatchdogController BuildWatchdog()
    {
        var panel = Panel("Watchdog");
        panel.gameObject.SetActive(false);
        var watchdog = panel.gameObject.AddComponent<WatchdogController>();
        watchdog.ContentRoot = Panel("Servers", panel);
        watchdog.KillButton = MainScene.Button("Kill All", panel);
        watchdog.ReviveButton = MainScene.Button("Revive All", panel);
        watchdog.RunButton = MainScene.Button("Run All", panel);
        watchdog.StopButton = MainScene.Button("Stop All", panel);

        // A row: the server's name and endpoint, its status lamp, and its four actions.
        var row = MainScene.Prefab("Watchdog Row");
        var view = row.gameObject.AddComponent<WatchdogView>();
        view.NameText = Ui<Text>("Name", row);
        view.IPText = Ui<Text>("Endpoint", row);
        view.StatusText = Ui<Text>("Status", row);
        view.StatusImage = Ui<Image>("Lamp", row);
        view.KillButton = MainScene.Button("Kill", row);
        view.ReviveButton = MainScene.Button("Revive", row);
        view.RunButton = MainScene.Button("Run", row);
        view.StopButton = MainScene.Button("Stop", row);
        watchdog.WatchdogViewPrefab = view;

        panel.gameObject.SetActive(true);
        return watchdog;
    }
}
