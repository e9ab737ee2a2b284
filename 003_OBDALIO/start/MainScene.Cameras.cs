using System;
using System.Linq;
using System.Reflection;
using OBDALIO;
using OBDALIO.Mocap;
using OBDALIO.MocapUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The cameras and their calibration: the camera screen (a gizmo in the viewport and an indicator per camera of
// the camera vision servers, live feed tiles beside the viewport, the look-through feed over the viewport, the
// remote camera settings), the stream bandwidth they share, auto tune, the recorded cameras of a take and the
// video-file control of a server's cameras, the coverage heatmap, the tracked camera rig, the 2D pose overlays,
// the marker rays, the camera context menu, the calibration menu with its progress display, progress dialog
// and point clouds, and the colour markers' calibration with its mask preview on the feeds.
public static partial class MainScene
{
    public static CameraVisulizationContorller Cameras { get; private set; }
    public static BandwidthManager Bandwidth { get; private set; }
    public static AutoTuneCameraController AutoTune { get; private set; }
    public static CameraHeatmap Heatmap { get; private set; }
    public static CameraRigTracking CameraRig { get; private set; }
    public static Pose2DVisualizationController Pose2D { get; private set; }
    public static MarkerVisualizationController MarkerRays { get; private set; }
    public static CameraContextMenuController CameraMenu { get; private set; }
    public static CalibMenuController CalibrationMenu { get; private set; }
    public static CalibrationVisualizationController CalibrationProgress { get; private set; }
    public static MarkerCalibrationController MarkerCalibration { get; private set; }
    public static ServiceIndicator MarkerCalibrationToggle { get; private set; }
    public static ProgressDialog ProgressDialog { get; private set; }

    public static VideoPlaybackController VideoPlayback { get; private set; }

    /// <summary>On while the cameras' video is recorded; the camera gizmos take its colour.</summary>
    public static ServiceIndicator VideoRecordingIndicator { get; private set; }

    static partial void BuildCameras()
    {
        // Built inactive and woken at once, as a loaded scene is, so that each Awake finds its fields set.
        var root = new GameObject("Cameras");
        root.SetActive(false);
        var ui = MainScene.Stretch(Panel("Camera Panel"), 0.75f, 0, 1, 1);
        ui.gameObject.SetActive(false);

        Bandwidth = root.AddComponent<BandwidthManager>();
        ProgressDialog = BuildProgressDialog();
        Cameras = BuildCameraScreen(root.transform, ui);
        AutoTune = BuildAutoTune(ui);

        // The heatmap of the cameras' coverage, a floor plate that fits itself to the cameras.
        var heatmap = MainScene.Child("Camera Heatmap", root.transform);
        heatmap.AddComponent<MeshFilter>();
        heatmap.AddComponent<MeshRenderer>().sharedMaterial = CameraScene.Material("OBDALIO/CameraHeatmap");
        Heatmap = heatmap.AddComponent<CameraHeatmap>();
        Heatmap.CameraVisulizationContorller = Cameras;
        Heatmap.Cameras = new Camera[0];

        CameraRig = MainScene.Child("Camera Rig Tracking", root.transform).AddComponent<CameraRigTracking>();
        CameraRig.ViewportCamera = MainCamera;
        CameraRig.FeedView = Object.Instantiate(Cameras.CameraFeedImagePrefab, Viewport.transform);
        CameraRig.FeedView.name = "Camera Rig Feed";
        CameraRig.FeedView.gameObject.SetActive(false);

        Pose2D = MainScene.Child("Pose 2D", root.transform).AddComponent<Pose2DVisualizationController>();
        Pose2D.CameraVisulizationContorller = Cameras;
        Pose2D.ViewportRect = Viewport.rectTransform;
        Pose2D.ViewportCamera = MainCamera;

        MarkerRays = MainScene.Child("Marker Rays", root.transform).AddComponent<MarkerVisualizationController>();
        MarkerRays.CameraVisulizationContorller = Cameras;
        MarkerRays.ViewportCamera = MainCamera;
        MarkerRays.Viewport = Viewport.rectTransform;

        // A take played from a recording folder brings its recorded cameras in place of the live ones.
        root.AddComponent<VideoCameraProvider>().Set("_cameraVisualizationController", Cameras);

        // While a server's camera plays a video file, the transport and the timeline drive that video.
        VideoPlayback = MainScene.Child("Video Playback", root.transform).AddComponent<VideoPlaybackController>();
        VideoPlayback.PlaybackController = Playback;
        VideoPlayback.CameraVisulizationContorller = Cameras;
        VideoPlayback.VideoPlaybackIndicator = Ui<Image>("Video Playback", Playback.transform).gameObject;
        VideoPlayback.VideoPlaybackIndicator.SetActive(false);

        CameraMenu = BuildCameraMenu();
        CalibrationMenu = BuildCalibrationMenu(ui);
        CalibrationProgress = BuildCalibrationProgress(root.transform, ui);
        MarkerCalibration = BuildMarkerCalibration(ui);

        root.SetActive(true);
        ui.gameObject.SetActive(true);
    }

    static CameraVisulizationContorller BuildCameraScreen(Transform root, RectTransform ui)
    {
        var controller = root.gameObject.AddComponent<CameraVisulizationContorller>();
        controller.CameraGizmoPrefab = CameraScene.GizmoPrefab();
        controller.GizmoLayerName = "Default";
        controller.CameraIndicatorPrefab = CameraScene.IndicatorPrefab();
        controller.CameraFeedImagePrefab = CameraScene.FeedPrefab();

        var bar = MainScene.Stretch(Panel("Camera Bar", ui), 0, 0.9f, 1, 1);
        controller.SearchBarInput = Ui<InputField>("Search Cameras", bar);
        controller.ShowAllButton = CameraScene.Button("Show All", bar);
        controller.HideAllButton = CameraScene.Button("Hide All", bar);
        controller.InverseButton = CameraScene.Button("Inverse", bar);
        controller.UndistortToggleButton = CameraScene.Toggle("Undistort", bar, true);
        VideoRecordingIndicator = CameraScene.Toggle("Video Recording", bar, false);
        controller.RecordingIndicator = VideoRecordingIndicator;
        controller.CameraIndicatorsPanel = MainScene.Stretch(Panel("Camera Indicators", ui), 0, 0.5f, 1, 0.9f);
        controller.CameraIndicatorsPanel.gameObject.AddComponent<VerticalLayoutGroup>();

        // The tiles sit beside the viewport: a grid of slots, and the tiles themselves that fly to their slot,
        // or to the full-screen frame over a blur when clicked.
        controller.CameraFeedPanel = MainScene.Stretch(Panel("Feed Grid", FeedPanel), 0, 0, 1, 1);
        controller.CameraFeedPanel.gameObject.AddComponent<DynamicGrid>();
        controller.FullScreenImage = Panel("Full Screen Feed");
        controller.BlurFullScreenImage = Ui<Image>("Blur", FeedPanel);
        MainScene.Stretch(controller.BlurFullScreenImage.rectTransform, 0, 0, 1, 1);
        var blur = CameraScene.Material("OBDALIO/Blur");
        blur.SetFloat("_Radius", 1);
        blur.SetColor("_TintColor", new Color(0.6f, 0.6f, 0.6f, 1));
        controller.BlurFullScreenImage.material = blur;
        controller.BlurFullScreenImage.enabled = false;

        // The look-through feed: its own canvas over the viewport, shown while the viewport sits on a camera.
        controller.ViewportCamera = ViewportCamera;
        controller.Viewport = Viewport.rectTransform;
        CameraScene.Zoom(Viewport);
        controller.Grid = Object.FindObjectOfType<LineGrid>().gameObject;
        var feedCanvas = MainScene.Stretch(Panel("Viewport Feed Canvas", Viewport.transform), 0, 0, 1, 1);
        var canvas = feedCanvas.gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = MainCamera;
        controller.CameraFeedViewport = MainScene.Stretch(Panel("Camera Feed Viewport", feedCanvas), 0, 0, 1, 1);
        controller.CameraFeedImage = Ui<RawImage>("Camera Feed", controller.CameraFeedViewport);
        MainScene.Stretch(controller.CameraFeedImage.rectTransform, 0, 0, 1, 1);
        CameraScene.FeedView(controller.CameraFeedImage);

        // The remote settings of the selected cameras, shown by their toggle once a camera is selected.
        var settings = MainScene.Stretch(Panel("Camera Settings", ui), 0, 0, 1, 0.5f);
        controller.CameraSettingsPanelToggle = CameraScene.Toggle("Camera Settings", bar, false, settings.gameObject);
        settings.gameObject.SetActive(false);
        settings.gameObject.AddComponent<VerticalLayoutGroup>();
        controller.CopySettingsButton = CameraScene.Button("Copy", settings);
        controller.PasteSettingsButton = CameraScene.Button("Paste", settings);
        controller.ExposureSlider = CameraScene.Slider("Exposure Time", settings, 10, 100000, 10000, true);
        controller.GammaSlider = CameraScene.Slider("Gamma", settings, 0.1f, 10, 1);
        controller.GainSlider = CameraScene.Slider("Gain", settings, 0.1f, 16, 1);
        controller.ContrastSlider = CameraScene.Slider("Contrast", settings, 0, 5, 1);
        controller.SaturationSlider = CameraScene.Slider("Saturation", settings, 0, 5, 1);
        controller.RGainSlider = CameraScene.Slider("Gain R", settings, 0.1f, 8, 1);
        controller.GGainSlider = CameraScene.Slider("Gain G", settings, 0.1f, 8, 1);
        controller.BGainSlider = CameraScene.Slider("Gain B", settings, 0.1f, 8, 1);
        return controller;
    }

    // Auto tune: start and cancel, and one progress row per camera feed service.
    static AutoTuneCameraController BuildAutoTune(RectTransform ui)
    {
        var panel = MainScene.Stretch(Panel("Auto Tune", ui), 0, 0.45f, 1, 0.5f);
        var autoTune = panel.gameObject.AddComponent<AutoTuneCameraController>();
        autoTune.StartAutoTuneButton = CameraScene.Button("Start Auto Tune", panel);
        autoTune.CancelAutoTuneButton = CameraScene.Button("Cancel Auto Tune", panel);
        autoTune.AutoTuneProgressViewContainer = Panel("Services", panel);
        autoTune.AutoTuneProgressViewContainer.gameObject.AddComponent<VerticalLayoutGroup>();

        var prefab = MainScene.Prefab("Auto Tune Progress");
        var view = prefab.gameObject.AddComponent<CameraAutoTuneProgressView>();
        view.NameText = Ui<Text>("Name", prefab);
        view.MessageText = Ui<Text>("Message", prefab);
        view.ProgressBar = CameraScene.ProgressBar("Progress", prefab);
        autoTune.CameraAutoTuneProgressViewPrefab = view;
        return autoTune;
    }

    // The right-click menu of a camera gizmo: look through it or another camera, and pick the cameras whose
    // video is recorded.
    static CameraContextMenuController BuildCameraMenu()
    {
        var menu = Panel("Camera Menu");
        menu.gameObject.SetActive(false);
        var list = Panel("Items", menu);
        list.gameObject.AddComponent<VerticalLayoutGroup>();
        var controller = menu.gameObject.AddComponent<CameraContextMenuController>();
        controller.ContextMenu = list;
        controller.ViewportCamera = MainCamera;
        controller.Viewport = Viewport.rectTransform;
        controller.CameraVisController = Cameras;
        controller.LookThroughButton = CameraScene.Button("Look Through", list);
        controller.LookThroughContainer = Panel("Look Through Cameras", list);
        controller.LookThroughContainer.gameObject.AddComponent<VerticalLayoutGroup>();
        // The list of cameras opens when the pointer enters the Look Through item.
        controller.LookThroughButton.gameObject.AddComponent<EventTrigger>().AddTriggerEntry(EventTriggerType.PointerEnter, e => controller.LookThroughContainer.gameObject.SetActive(true));
        controller.LookThroughButtonPrefab = CameraScene.Button("Look Through Camera", MainScene.Prefab("Look Through Camera Item"));
        controller.ToggleIsVideoRecordingEnabledButton = CameraScene.Button("Exclude from Recording", list);
        controller.IncludeAllButton = CameraScene.Button("Include All", list);
        controller.ExcludeAllButton = CameraScene.Button("Exclude All", list);
        controller.ExcludeAllButThisButton = CameraScene.Button("Include Only This", list);
        controller.InverseButton = CameraScene.Button("Inverse", list);
        menu.gameObject.SetActive(true);
        return controller;
    }

    // The Calibration menu: the capture volume, the camera calibration, and a device's calibration.
    static CalibMenuController BuildCalibrationMenu(RectTransform ui)
    {
        var menu = MainScene.Stretch(Panel("Calibration Menu", ui), 0, 0.4f, 1, 0.45f);
        menu.gameObject.AddComponent<VerticalLayoutGroup>();
        var calibration = menu.gameObject.AddComponent<CalibMenuController>();
        calibration.MinimumCaptureBoundsVolume = 1;
        calibration.CalibrationMenuItemButton = CameraScene.Button("Calibration", menu);
        calibration.GetCaptureBoundsButton = CameraScene.Button("Get Capture Bounds", menu);
        calibration.SetCaptureBoundsButton = CameraScene.Button("Set Capture Bounds", menu);
        calibration.ToggleCameraCalibrationButton = CameraScene.Button("Start Camera Calibration", menu);
        calibration.StartDeviceCalibrationButton = CameraScene.Button("Start Device Calibration", menu);
        calibration.StartDeviceCalibrationButton.gameObject.AddComponent<EventTrigger>();
        calibration.StartDeviceCalibrationContainer = Panel("Devices", calibration.StartDeviceCalibrationButton.transform);
        calibration.StartDeviceCalibrationContainer.gameObject.AddComponent<VerticalLayoutGroup>();
        calibration.StopDeviceCalibrationButton = CameraScene.Button("Stop Device Calibration", menu);
        Dim(calibration.GetCaptureBoundsButton, calibration.SetCaptureBoundsButton, calibration.ToggleCameraCalibrationButton, calibration.StopDeviceCalibrationButton);
        calibration.DeviceIdPrefab = CameraScene.Button("Device", MainScene.Prefab("Device Item"));
        return calibration;
    }

    // The calibration's progress: the bars and texts of the panel, and the point clouds in the scene.
    static CalibrationVisualizationController BuildCalibrationProgress(Transform root, RectTransform ui)
    {
        var panel = MainScene.Stretch(Panel("Calibration Progress", ui), 0, 0.35f, 1, 0.4f);
        var progress = MainScene.Child("Calibration Visualization", root).AddComponent<CalibrationVisualizationController>();
        progress.Indicator = Ui<Image>("Calibrating", panel).gameObject;
        progress.CalibrationText = Ui<Text>("Calibration", panel);
        progress.ReprojectionErrorText = Ui<Text>("Reprojection Error", panel);
        progress.ProgressBar = CameraScene.ProgressBar("Progress", panel);
        progress.QualityBar = CameraScene.ProgressBar("Quality", panel);
        progress.ScaleSlider = Ui<Slider>("Point Size", panel);
        progress.ScaleSlider.minValue = 0.001f;
        progress.ScaleSlider.maxValue = 0.1f;
        progress.ScaleSlider.value = 0.02f;

        var cloud = new GameObject("Point Cloud");
        cloud.transform.SetParent(MainScene.Prefabs, false);
        cloud.AddComponent<MeshFilter>();
        cloud.AddComponent<MeshRenderer>().sharedMaterial = CameraScene.Material("OBDALIO/PointCloudShader");
        progress.pointCloud = cloud.AddComponent<PointCloud>();
        return progress;
    }

    // The colour markers' thresholds on the object detection service: a colour and a threshold picked, its hue
    // on a vertical slider and its saturation and value on a square (or on three range sliders), the marker's
    // radius and switch, and the mask preview on the feeds.
    static MarkerCalibrationController BuildMarkerCalibration(RectTransform ui)
    {
        var panel = MainScene.Stretch(Panel("Marker Calibration", ui), 0, 0, 1, 0.35f);
        panel.gameObject.SetActive(false);
        var content = MainScene.Stretch(Panel("Settings", panel), 0, 0, 1, 0.9f);
        var markers = panel.gameObject.AddComponent<MarkerCalibrationController>();
        markers.MarkerCalibrationPanel = content.gameObject;
        markers.WarningPanel = Ui<Text>("No Object Detection Service", panel).gameObject;

        var colors = new[] { "Red", "Green", "Blue", "Yellow", "Pink", "Orange" }.Select(n => CameraScene.Choice(n, content)).ToArray();
        (markers.Red, markers.Green, markers.Blue, markers.Yellow, markers.Pink, markers.Orange) = (colors[0], colors[1], colors[2], colors[3], colors[4], colors[5]);
        markers.MarkerColorToggleGroup = CameraScene.Group("Colors", content, colors);
        markers.IsEnabledToggle = Ui<Toggle>("Enabled", content);
        markers.RadiusInputField = Ui<InputField>("Radius", content);
        var thresholds = new[] { "Soft", "Soft2", "Hard" }.Select(n => CameraScene.Choice(n, content)).ToArray();
        (markers.Soft, markers.Soft2, markers.Hard) = (thresholds[0], thresholds[1], thresholds[2]);
        markers.ThresholdToggleGroup = CameraScene.Group("Thresholds", content, thresholds);

        markers.HueSlider = CameraScene.Handle("Hue", Panel("Hue Track", content), false);
        markers.SaturationValueBackgroundImage = Ui<Image>("Saturation Value", content);
        markers.SaturationValueBackgroundImage.material = CameraScene.HsvMaterial();
        markers.SaturationValueSlider = CameraScene.Handle("Saturation Value Range", markers.SaturationValueBackgroundImage.transform, true);
        // Hue runs to twice the circle, so a red range can reach past its top.
        markers.HueRangeSlider = CameraScene.RangeSlider("Hue", content, 2, out var hueBackground);
        markers.SaturationRangeSlider = CameraScene.RangeSlider("Saturation", content, 1, out var saturationBackground);
        markers.ValueRangeSlider = CameraScene.RangeSlider("Value", content, 1, out var valueBackground);
        markers.Set("_hueRangeSliderBackground", hueBackground)
            .Set("_saturationRangeSliderBackground", saturationBackground)
            .Set("_valueRangeSliderBackground", valueBackground);

        markers.CameraVisualizationController = Cameras;
        markers.MaskPresetRed = CameraScene.MaskPreset("Red Mask", Color.red, new Color(0, 0, 0, 1));
        markers.MaskPresetBlackAndWhite = CameraScene.MaskPreset("Black And White Mask", Color.white, new Color(0, 0, 0, 1));
        var masks = new[] { "No Mask", "Red Mask", "Black And White Mask" }.Select(n => CameraScene.Choice(n, panel)).ToArray();
        (markers.NoMaskToggle, markers.PresetMaskToggleRed, markers.PresetMaskToggleBlackAndWhite) = (masks[0], masks[1], masks[2]);
        CameraScene.Group("Preview Mask", panel, masks);

        // A window of its own, opened from the camera bar; it asks the service only while open.
        MarkerCalibrationToggle = CameraScene.Toggle("Marker Calibration", ui.Find("Camera Bar"), false, panel.gameObject);
        return markers;
    }

    // The progress dialog of long tasks (a calibration, an import or export): title, message, bar and cancel.
    static ProgressDialog BuildProgressDialog()
    {
        var dialog = Panel("Progress Dialog");
        dialog.gameObject.SetActive(false);
        var window = MainScene.Stretch(Panel("ProgressDialogPanel", dialog), 0.3f, 0.4f, 0.7f, 0.6f);
        var bar = MainScene.Stretch(Panel("Bar", window), 0.05f, 0.3f, 0.95f, 0.4f);
        var fill = MainScene.Stretch(Panel("Progress", bar), 0, 0, 0, 1);
        var progress = dialog.gameObject.AddComponent<ProgressDialog>()
            .Set("_progresDialogWindow", window)
            .Set("_progres", fill)
            .Set("_titleText", Ui<Text>("TitleText", window))
            .Set("_messageText", Ui<Text>("MessageText", window))
            .Set("_cancelButton", CameraScene.Button("CancelButton", window));
        dialog.gameObject.SetActive(true);
        return progress;
    }
}

// Scene-building helpers of the cameras.
file static class CameraScene
{
    // A placeholder for a material of the renderer's own shaders; it declares the properties it is given.
    public static Material Material(string shader) => new Material(Shader.Find(shader)) { name = shader.Substring(shader.LastIndexOf('/') + 1) };

    public static Button Button(string name, Transform parent)
    {
        var button = MainScene.Ui<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        MainScene.Ui<Text>("Text", button.transform).text = name;
        return button;
    }

    // A switch: its button flips it, and it shows the given objects while on.
    public static ServiceIndicator Toggle(string name, Transform parent, bool isOn, params GameObject[] shown)
    {
        var button = Button(name, parent);
        var indicator = button.gameObject.AddComponent<ServiceIndicator>();
        indicator.ToggleButton = button;
        indicator.ActivateWhenOn = shown;
        indicator.Set("_isOn", isOn);
        return indicator;
    }

    // One of a group's choices: the group, not the button itself, turns it on.
    public static ServiceIndicator Choice(string name, Transform parent)
    {
        return Button(name, parent).gameObject.AddComponent<ServiceIndicator>();
    }

    public static ToggleGroup Group(string name, Transform parent, ServiceIndicator[] choices)
    {
        return MainScene.Panel(name + " Group", parent).gameObject.AddComponent<ToggleGroup>().Set("_toggles", choices);
    }

    // A handle whose anchors in its track are the value; it moves up and down, and sideways too if asked.
    public static AnchorResizer Handle(string name, Transform track, bool isHorizontal)
    {
        var handle = MainScene.Ui<Image>(name, track).gameObject.AddComponent<AnchorResizer>();
        handle.EnableHorizontal = isHorizontal;
        MainScene.Stretch((RectTransform)handle.transform, 0, 0, 1, 1);
        return handle;
    }

    public static RangeSliderInput RangeSlider(string title, Transform parent, float multiplier, out Image background)
    {
        var row = MainScene.Panel(title, parent);
        var slider = row.gameObject.AddComponent<RangeSliderInput>();
        slider.Title = title;
        slider.Multiplier = multiplier;
        slider.Label = MainScene.Ui<Text>("Label", row);
        slider.Label.text = title;
        slider.MinInputField = MainScene.Ui<InputField>("Min", row);
        slider.MaxInputField = MainScene.Ui<InputField>("Max", row);
        background = MainScene.Ui<Image>("Background", row);
        background.material = HsvMaterial();
        slider.Slider = Handle("Range", background.transform, true);
        return slider;
    }

    // The colour ramp a slider's background shows for the picked hue, saturation and value.
    public static Material HsvMaterial()
    {
        var material = Material("OBDALIO/HSV");
        material.SetFloat("_Hue", 0);
        material.SetFloat("_Saturation", 1);
        material.SetFloat("_Value", 1);
        return material;
    }

    // How the mask preview paints the pixels inside the colour range and those outside it.
    public static Material MaskPreset(string name, Color mask, Color background)
    {
        var material = Material("OBDALIO/HSVMask");
        material.name = name;
        material.SetColor("_MaskTint", mask);
        material.SetColor("_MaskColor", mask);
        material.SetFloat("_MaskChecker", 0);
        material.SetColor("_BackgroundTint", background);
        material.SetColor("_BackgroundColor", background);
        material.SetFloat("_BackgroundChecker", 1);
        return material;
    }

    public static ProgressBarView ProgressBar(string name, Transform parent)
    {
        var bar = MainScene.Panel(name, parent);
        var view = bar.gameObject.AddComponent<ProgressBarView>();
        view.ProgressBar = MainScene.Stretch(MainScene.Panel("Fill", bar), 0, 0, 0, 1);
        return view;
    }

    // A slider with its label and input field, for a camera field of the given range.
    public static SliderInput Slider(string title, Transform parent, float min, float max, float value, bool isInt = false)
    {
        var row = MainScene.Panel(title, parent);
        var input = row.gameObject.AddComponent<SliderInput>();
        input.Title = title;
        input.Label = MainScene.Ui<Text>("Label", row);
        input.Label.text = title;
        input.InputField = MainScene.Ui<InputField>("Input", row);
        input.Slider = MainScene.Ui<Slider>("Slider", row);
        input.Slider.minValue = input.MinValue = min;
        input.Slider.maxValue = input.MaxValue = max;
        input.Slider.value = value;
        input.IsIntValue = isInt;
        input.Set("Value", value);
        return input;
    }

    // A camera gizmo: a wire frustum looking along +z, and a box the pointer hits.
    public static GameObject GizmoPrefab()
    {
        var gizmo = MainScene.Child("Camera Gizmo", MainScene.Prefabs);
        var box = gizmo.AddComponent<BoxCollider>();
        box.size = new Vector3(0.3f, 0.25f, 0.3f);
        box.center = new Vector3(0, 0, 0.15f);
        var frustum = MainScene.Child("Frustum", gizmo.transform);
        frustum.AddComponent<MeshFilter>();
        frustum.AddComponent<MeshRenderer>();
        Vector3 apex = Vector3.zero, a = new Vector3(-0.2f, -0.15f, 0.3f), b = new Vector3(0.2f, -0.15f, 0.3f), c = new Vector3(0.2f, 0.15f, 0.3f), d = new Vector3(-0.2f, 0.15f, 0.3f);
        frustum.AddComponent<GizmoMesh>().Lines = new[] { apex, a, b, apex, c, d, apex, c, b, a, d };
        return gizmo;
    }

    // A camera's row in the side panel: its id and address, and a button that opens or closes its feed tile.
    public static ServiceIndicator IndicatorPrefab()
    {
        var prefab = MainScene.Prefab("Camera Indicator");
        var button = prefab.gameObject.AddComponent<Button>();
        prefab.gameObject.AddComponent<Image>();
        var indicator = prefab.gameObject.AddComponent<ServiceIndicator>();
        indicator.ToggleButton = button;
        indicator.ActivateWhenOn = new[] { MainScene.Ui<Image>("Streaming", prefab).gameObject };
        var view = prefab.gameObject.AddComponent<CameraIndicatorView>();
        view.IdText = MainScene.Ui<Text>("Id", prefab);
        view.IpText = MainScene.Ui<Text>("Ip", prefab);
        return indicator;
    }

    // A feed tile: the image with the undistort material, its labels, the upload bounds frame, the 2D pose
    // overlay, and the lock, flip and exclude buttons.
    public static CameraFeedImageView FeedPrefab()
    {
        var prefab = MainScene.Prefab("Camera Feed");
        var image = prefab.gameObject.AddComponent<RawImage>();
        return FeedView(image);
    }

    public static CameraFeedImageView FeedView(RawImage image)
    {
        var material = Material("OBDALIO/Undistort");
        material.SetFloat("_Width", 0);
        material.SetFloat("_Height", 0);
        material.SetVector("_DistCoeffs", Vector4.zero);
        material.SetFloat("_DistCoeffs5", 0);
        material.SetVector("_FocalLengt", Vector4.zero);
        material.SetVector("_PrincipalPoint", Vector4.zero);
        image.material = material;

        var parent = image.transform;
        var view = image.gameObject.AddComponent<CameraFeedImageView>();
        view.Pose2DRawImage = MainScene.Ui<RawImage>("Pose 2D", parent);
        MainScene.Stretch(view.Pose2DRawImage.rectTransform, 0, 0, 1, 1);
        view.Pose2DRawImage.enabled = false;
        view.UploadBounds2DFrame = MainScene.Panel("Upload Bounds", parent);
        view.UploadBounds2DFrame.gameObject.SetActive(false);
        view.CameraIdText = MainScene.Ui<Text>("Camera Id", parent);
        view.ResolutionText = MainScene.Ui<Text>("Resolution", parent);
        view.CameraIpText = MainScene.Ui<Text>("Camera Ip", parent);
        view.Lock = Toggle("Lock", parent, false);
        view.Flip180Button = Button("Flip 180", parent);
        // On while the camera is included; the view sets it from the camera's answer.
        view.ExcludeButton = Button("Exclude", parent);
        view.ExcludeButton.gameObject.AddComponent<ServiceIndicator>().Set("_isOn", true);
        Zoom(image);
        return view;
    }

    // Zoom and pan of an image, off until the image is shown large: its region frame and cursors.
    public static ZoomTest Zoom(RawImage image)
    {
        var zoom = image.gameObject.AddComponent<ZoomTest>();
        zoom.RawImage = image;
        zoom.ZoomInRegionBounds = MainScene.Panel("Zoom Region", image.transform);
        zoom.ZoomInRegionBounds.gameObject.SetActive(false);
        zoom.Default = Cursor("Arrow");
        zoom.ZoomIn = Cursor("Zoom In");
        zoom.ZoomOut = Cursor("Zoom Out");
        zoom.Hand = Cursor("Hand");
        zoom.enabled = false;
        return zoom;
    }

    public static CursorConfig Cursor(string name) => new CursorConfig { Texture = new Texture2D(32, 32) { name = "Cursor " + name }, Hotspot = new Vector2(16, 16) };
}
