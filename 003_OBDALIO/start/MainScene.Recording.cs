using System.Linq;
using OBDALIO.Filters;
using OBDALIO.Mocap;
using OBDALIO.Mocap.View;
using OBDALIO.MocapStudio;
using OBDALIO.MocapUI.Views;
using OBDALIO.Unity.SDK.Playback;
using OBDALIO.Unity.SDK.Recorder;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Recording and playback: the recorder and the player of takes with the recent files, the recording panel
// (record, the list of takes to play, export or delete), the File menu (import of recordings, the file given
// on the command line), the transport and timeline under the viewport, the rotation-curve graph and the
// playback analysis (filtered trails). Long tasks show the progress dialog the cameras' part builds.
public static partial class MainScene
{
    public static RecorderManager Recorder { get; private set; }
    public static PlaybackManager Player { get; private set; }
    public static RecordingController Recording { get; private set; }
    public static FileMenuController FileMenuController { get; private set; }
    public static PlaybackController Playback { get; private set; }
    public static TimeLineView TimeLine { get; private set; }
    public static GraphViewController Graphs { get; private set; }
    public static PlaybackVisualizationController PlaybackAnalysis { get; private set; }

    static partial void BuildRecording()
    {
        // Built inactive and woken at once, as a loaded scene is, so that each Awake finds its fields set.
        var recording = new GameObject("Recording");
        recording.SetActive(false);
        Recorder = recording.AddComponent<RecorderManager>();
        Player = recording.AddComponent<PlaybackManager>();
        recording.AddComponent<RecentFilesManager>();

        var ui = Panel("Recording UI");
        ui.gameObject.SetActive(false);
        BuildTimeline(TimelinePanel);
        BuildFileMenu(ui);
        Recording = BuildRecordingPanel(ui);
        FileMenuController.RecordingController = Recording;
        Graphs = BuildGraph(GraphPanel);

        PlaybackAnalysis = new GameObject("Playback Analysis").AddComponent<PlaybackVisualizationController>();
        PlaybackAnalysis.TrailInfos = new[]
        {
            new PlaybackVisualizationController.TrailInfo(Joints.LAnkle, Color.cyan, 1) { EnabledButterworthFilter = true },
            new PlaybackVisualizationController.TrailInfo(Joints.RAnkle, Color.magenta, 1) { EnabledButterworthFilter = true },
        };
        PropertyGrid.Components = PropertyGrid.Components.Append(PlaybackAnalysis).ToArray();

        recording.SetActive(true);
        ui.gameObject.SetActive(true);
    }

    // The recording panel: record (Ctrl+R, Esc), the switches for the cameras' and the phones' videos, and the
    // list of takes, each with play, rename, export and delete.
    static RecordingController BuildRecordingPanel(Transform parent)
    {
        var panel = Panel("Recording Panel", parent);
        var controller = panel.gameObject.AddComponent<RecordingController>();
        controller.ToggleRecordingButton = MainScene.Button("Record", panel);
        controller.RecordVideoToggle = RecordingScene.Switch("Record CVS Video", panel);
        controller.RecordMobileVideoToggle = RecordingScene.Switch("Record Phone Video", panel);
        controller.RecordingIndicator = Panel("Recording Indicator", panel);
        controller.RecordingDelayViz = Panel("Recording Delay", panel).gameObject;
        controller.RecordingDelayViz.SetActive(false);
        controller.AnimationPanel = Panel("Takes", panel);
        controller.AnimationPanel.gameObject.AddComponent<VerticalLayoutGroup>();
        controller.ClearAllButton = MainScene.Button("Delete All", panel);
        controller.CvsVideoPath = System.IO.Path.Combine(Application.persistentDataPath, "Videos");

        // A take's row: its name (a field while renamed), play or stop, rename, export, delete.
        var view = MainScene.Prefab("Take").gameObject.AddComponent<AnimationView>();
        view.gameObject.AddComponent<Image>();
        view.NameText = Ui<Text>("Name", view.transform);
        view.NameField = Ui<InputField>("Name Field", view.transform);
        view.TogglePlaybackButton = MainScene.Button("Play", view.transform);
        view.RenameButton = MainScene.Button("Rename", view.transform);
        view.ExportButton = MainScene.Button("Export", view.transform);
        view.DeleteButton = MainScene.Button("Delete", view.transform);
        view.PlaySprite = new Sprite { name = "Play" };
        view.StopSprite = new Sprite { name = "Stop" };
        view.PlayColor = new Color(0.2f, 0.5f, 0.2f);
        view.StopColor = new Color(0.2f, 0.2f, 0.2f);
        controller.AnimtionViewPrefab = view;
        return controller;
    }

    // The transport (play backward and forward, steps, ends, speed) above the timeline and its range slider.
    static void BuildTimeline(RectTransform panel)
    {
        var range = MainScene.Stretch(Panel("Time Range", panel), 0, 0, 1, 0.3f).gameObject.AddComponent<TimeRangeView>();
        range.Background = MainScene.Stretch(Panel("Background", range.transform), 0, 0, 1, 1);
        range.Range = Panel("Range", range.Background);
        range.MinRangeLabel = Ui<Text>("Min Range", range.Range);
        range.MaxRangeLabel = Ui<Text>("Max Range", range.Range);
        range.MinTimeInput = Ui<InputField>("Min Time", range.transform);
        range.MaxTimeInput = Ui<InputField>("Max Time", range.transform);
        range.MinRangeInput = Ui<InputField>("Min Range Input", range.transform);
        range.MaxRangeInput = Ui<InputField>("Max Range Input", range.transform);

        TimeLine = MainScene.Stretch(Panel("Time Line", panel), 0, 0.3f, 1, 0.8f).gameObject.AddComponent<TimeLineView>();
        TimeLine.TimeRange = range;
        TimeLine.Background = MainScene.Stretch(Panel("Background", TimeLine.transform), 0, 0, 1, 1);
        TimeLine.TicksContainer = MainScene.Stretch(Panel("Ticks", TimeLine.transform), 0, 0, 1, 1);
        for (int i = 0; i < 12; i++)
        {
            Ui<Text>("Label", Panel("Tick " + i, TimeLine.TicksContainer));
        }
        TimeLine.Cursor = Panel("Cursor", TimeLine.transform);
        TimeLine.CursorLabel = Ui<Text>("Cursor Label", TimeLine.Cursor);
        TimeLine.CurrenTimeInput = Ui<InputField>("Current Frame", panel);
        TimeLine.CurrentTimeLabel = Ui<Text>("Current Time", panel);
        // A typed frame seeks when its edit ends; a press on the timeline drags the cursor while the button is held.
        TimeLine.CurrenTimeInput.onEndEdit.AddListener(text => TimeLine.OnCurrentTimeValueChanged());
        var press = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        press.callback.AddListener(data => TimeLine.StartDragCurrentTimeCursor());
        TimeLine.Background.gameObject.AddComponent<EventTrigger>().triggers.Add(press);

        var transport = MainScene.Stretch(Panel("Transport", panel), 0, 0.8f, 1, 1);
        Playback = transport.gameObject.AddComponent<PlaybackController>();
        Playback.TimeLineView = TimeLine;
        Playback.PlayBackwardButton = MainScene.Button("Play Backward", transport);
        Playback.PlayForwardButton = MainScene.Button("Play Forward", transport);
        Playback.PrevFrameButton = MainScene.Button("Previous Frame", transport);
        Playback.NextFrameButton = MainScene.Button("Next Frame", transport);
        Playback.GoToStartButton = MainScene.Button("Go To Start", transport);
        Playback.GoToEndButton = MainScene.Button("Go To End", transport);
        Playback.PlaybackIndicator = Panel("Playback Indicator", transport);
        Playback.PlaybackNameIndicator = Ui<Text>("Playback Name", Playback.PlaybackIndicator);
        Playback.PlaybackSpeedDropdown = Ui<Dropdown>("Playback Speed", transport);
        Playback.PlaybackSpeedDropdown.AddOptions(new System.Collections.Generic.List<string> { "0.25x", "0.5x", "1x", "2x", "4x" });
        Playback.PlaybackSpeedDropdown.SetValueWithoutNotify(2);
    }

    // The File menu: its header opens the items: import (with its recent-files submenu), export, exit.
    static void BuildFileMenu(Transform parent)
    {
        var menu = Panel("Recordings File Menu", parent);
        var controller = menu.gameObject.AddComponent<FileMenuController>();
        menu.gameObject.AddComponent<AudioSource>();
        var header = MainScene.Button("File", menu);
        var items = Panel("Items", menu);
        DropDown(header, items);
        controller.ImportButton = MainScene.Button("Import", items);
        controller.ImportRecentButton = MainScene.Button("Import Recent", items);
        Dim(controller.ImportRecentButton);
        controller.ClearRecentFilesButton = MainScene.Button("Clear Recent Files", items);
        controller.ExportButton = MainScene.Button("Export", items);
        controller.ExitButton = MainScene.Button("Exit", items);
        controller.ImportRecentSubMenuPanel = Panel("Recent Files", items);
        controller.ImportRecentSubMenuContainer = Panel("Files", controller.ImportRecentSubMenuPanel);
        MainScene.Button("Recent File", controller.ImportRecentSubMenuContainer);
        controller.Sources = new PlaybackController.KeyframeSource[0];
        controller.PlaybackManager = Player;
        controller.PlaybackController = Playback;
        controller.CommandLineArgs = Arguments;
        FileMenuController = controller;
    }

    // The rotation-curve graph: a camera of its own looks at the curves drawn beside a time cursor.
    static GraphViewController BuildGraph(RectTransform panel)
    {
        var world = new GameObject("Graph World");
        world.transform.position = new Vector3(0, -100, 0);
        var graphCamera = new GameObject("Graph Camera").AddComponent<Camera>();
        graphCamera.transform.SetParent(world.transform, false);
        graphCamera.transform.localPosition = new Vector3(0, 0, -10);
        graphCamera.enabled = false;
        var cursor = new GameObject("Current Time Line");
        cursor.transform.SetParent(world.transform, false);

        var bar = MainScene.Stretch(Panel("Graph Bar", panel), 0, 0.9f, 1, 1);
        var controller = panel.gameObject.AddComponent<GraphViewController>();
        controller.GraphFreeCamera = graphCamera;
        controller.GraphViewport = MainScene.Stretch(Ui<RawImage>("Graph Viewport", panel).rectTransform, 0, 0, 1, 0.9f);
        controller.FreeCamera = MainCamera;
        controller.Viewport = Viewport.transform;
        controller.CurrentTimeLine = cursor.transform;
        controller.TimeLineView = TimeLine;
        controller.AnimationDropdown = Ui<Dropdown>("Animation", bar);
        controller.CurveDropdown = Ui<Dropdown>("Curve", bar);
        controller.EularFilterToggle = Ui<Toggle>("Euler Filter", bar);
        return controller;
    }
}

// Scene-building helpers of recording and playback.
file static class RecordingScene
{
    // A switch: a button whose indicator turns on and off with each click, off at first.
    public static ServiceIndicator Switch(string name, Transform parent)
    {
        var button = MainScene.Button(name, parent);
        var indicator = button.gameObject.AddComponent<ServiceIndicator>();
        indicator.ToggleButton = button;
        var on = MainScene.Panel("On", button.transform).gameObject;
        var off = MainScene.Panel("Off", button.transform).gameObject;
        on.SetActive(false);
        indicator.ActivateWhenOn = new[] { on };
        indicator.ActivateWhenOff = new[] { off };
        return indicator;
    }

}
