/*
 * Edits the per-color marker detection settings (enabled flag, radius and HSV threshold ranges)
 * that an object detection gRPC service holds, and previews the chosen range as a mask on the
 * camera feeds. A coroutine polls for "6DofService". When a new instance of it appears, the
 * coroutine loads its markers into _proxyMarkers and unlocks the panel; when the service
 * disappears, it locks the panel again. Selecting a color or threshold toggle copies the stored
 * range into the hue slider, the saturation/value rectangle, three horizontal range sliders and
 * the HSV background materials. Dragging a slider only rebuilds a cloned message and refreshes the
 * other controls. Ending a drag registers redo and undo actions with UndoManager, and running
 * either action stores that marker and sends it through EditMarker.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.MocapUI;
using OBDALIO.Unity.SDK;
using UnityEngine;
using UnityEngine.UI;
using static OBDALIO.GRPC.CVS.ObjectDetectionService;
using Range = OBDALIO.MocapUI.Range;
using Vector3 = UnityEngine.Vector3;

public class MarkerCalibrationController : MonoBehaviour {
    /// <summary>
    /// Shader property names: Hue, Saturation and Value go to the HSV background materials, and the
    /// rest go to the camera feed materials.
    /// </summary>
    public static class MaterialProperties {
        public const string Hue = "_Hue";
        public const string Saturation = "_Saturation";
        public const string Value = "_Value";

        public const string IsPreviewMask = "_IsPreviewMask";

        public const string HSVMin = "_HSVMin";
        public const string HSVMax = "_HSVMax";

        public const string MaskTint = "_MaskTint";
        public const string MaskColor = "_MaskColor";
        public const string MaskChecker = "_MaskChecker";

        public const string BackgroundTint = "_BackgroundTint";
        public const string BackgroundColor = "_BackgroundColor";
        public const string BackgroundChecker = "_BackgroundChecker";
    }
    
    /// <summary>
    /// The marker shown in the panel. After a load or an undo/redo it is the same object as the
    /// matching entry in _proxyMarkers, so IsEnabled and Radius edits change that list entry in
    /// place.
    /// </summary>
    private MarkerSettingsMessage _editedProxtMarkerSettings;
    /// <summary>
    /// Index 0 is the saturation/value background, and 1 to 3 are the hue, saturation and value
    /// range slider backgrounds; a slot stays null when its image is unassigned.
    /// </summary>
    private Material[] _hsvMaterials;

    /// <summary>
    /// Created in OnEnable and cancelled in OnDisable. Its token goes to every gRPC call, and the
    /// polling coroutine runs only while it is not cancelled.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Every Selectable under the panel, gathered once in Awake and switched together by
    /// SetIsInteractable.
    /// </summary>
    private Selectable[] _selectables;
    private bool _isInteractable;

    /// <summary>
    /// Color toggles are matched to marker names by GameObject name, ignoring case.
    /// </summary>
    private ServiceIndicator[] Colors => new[] { Red, Green, Blue, Yellow, Pink, Orange };
    private ServiceIndicator[] Thresholds => new[] { Soft, Soft2, Hard };
    /// <summary>
    /// The service component whose markers are loaded, compared by unique id to detect a new
    /// service instance.
    /// </summary>
    private ComponentDescriptor _objectDetectionComponent;
    /// <summary>
    /// Markers last fetched from the service, looked up by Name ignoring case; undo/redo replaces
    /// entries rather than editing them.
    /// </summary>
    private MarkerSettingsMessage[] _proxyMarkers;

    private RangeSliderInput[] HorizontalSliders => new[] { HueRangeSlider, SaturationRangeSlider, ValueRangeSlider };
    [Header("Main Panel")] public GameObject MarkerCalibrationPanel;
    public GameObject WarningPanel;

    [Header("Colors")] public ToggleGroup MarkerColorToggleGroup;
    public ServiceIndicator Red;
    public ServiceIndicator Green;
    public ServiceIndicator Blue;
    public ServiceIndicator Yellow;
    public ServiceIndicator Pink;
    public ServiceIndicator Orange;

    [Header("Settings")] public Toggle IsEnabledToggle;
    public InputField RadiusInputField;

    /// <summary>
    /// The selected toggle's GameObject name must be exactly "Soft", "Soft2" or "Hard", otherwise
    /// GetHSVRange finds no range.
    /// </summary>
    [Header("Threshold")] public ToggleGroup ThresholdToggleGroup;
    public ServiceIndicator Soft;
    public ServiceIndicator Soft2;
    public ServiceIndicator Hard;

    /// <summary>
    /// HueSlider's anchor yMin..yMax, times HueRangeSlider.Multiplier, gives the hue range;
    /// SaturationValueSlider's rect spans saturation on x and value on y.
    /// </summary>
    [Header("Main Sliders")] public AnchorResizer HueSlider;
    public Image SaturationValueBackgroundImage;
    public AnchorResizer SaturationValueSlider;

    [Header("HSV Sliders")] public RangeSliderInput HueRangeSlider;
    [SerializeField] private Image _hueRangeSliderBackground;
    public RangeSliderInput SaturationRangeSlider;
    [SerializeField] private Image _saturationRangeSliderBackground;
    public RangeSliderInput ValueRangeSlider;
    [SerializeField] private Image _valueRangeSliderBackground;

    [Header("Preview Mask")] public CameraVisulizationContorller CameraVisualizationController;
    public Material MaskPresetRed;
    public Material MaskPresetBlackAndWhite;
    public ServiceIndicator NoMaskToggle;
    public ServiceIndicator PresetMaskToggleRed;
    public ServiceIndicator PresetMaskToggleBlackAndWhite;

    /// <summary>
    /// Divides H by 180 and S, V by 255, so H 90, S 51, V 255 becomes (0.5, 0.2, 1); nothing
    /// clamps, so larger inputs give components above 1.
    /// </summary>
    private Vector3 ToNormalizedVector(HSVMessage hsv) {
        return new Vector3(hsv.H / 180f, hsv.S / 255f, hsv.V / 255f);
    }

    /// <summary>
    /// Inverse with rounding to the nearest integer: (0.5, 0.2, 1) gives H 90, S 51, V 255, and a
    /// hue of 1.1 gives H 198.
    /// </summary>
    private HSVMessage FromNormalizedVector(Vector3 hsv) {
        return new HSVMessage {
            H = Mathf.RoundToInt(hsv.x * 180),
            S = Mathf.RoundToInt(hsv.y * 255),
            V = Mathf.RoundToInt(hsv.z * 255)
        };
    }

    /// <summary>
    /// Returns the range object held by the message passed in, so setting its Min or Max changes
    /// that message; an unknown name logs and returns null.
    /// </summary>
    private HSVRangeMessage GetHSVRange(MarkerSettingsMessage markerSettingsMessage, string thresholdName) {
        switch (thresholdName) {
            case "Soft":
                return markerSettingsMessage.Soft;
            case "Soft2":
                return markerSettingsMessage.Soft2;
            case "Hard":
                return markerSettingsMessage.Hard;
        }

        this.LogError($"Could not find HSV Range for: {thresholdName}.");
        return null;
    }

    /// <summary>
    /// Returns null when no color toggle name matches.
    /// </summary>
    private ServiceIndicator GetColorToggleByName(string name) {
        return Colors.FirstOrDefault(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase));
    }

    private ServiceIndicator GetThresholdToggleByName(string name) {
        return Thresholds.FirstOrDefault(c => c.name == name);
    }

    /// <summary>
    /// Reloads the panel from the stored marker of the newly selected color, showing the range of
    /// whichever threshold is selected.
    /// </summary>
    private void OnSelectedMarkerColor_ToggleChanged(ServiceIndicator selectedColor) {
        SetUIMarkerSettingsFromService();
    }

    /// <summary>
    /// Changes the shared marker object in place and sends it at once; this edit bypasses
    /// UndoManager.
    /// </summary>
    private void OnIsEnabledToggle_ValueChanged(bool value) {
        if (_editedProxtMarkerSettings == null) {
            this.LogError("_editedProxtMarkerSettings is null.");
            return;
        }

        _editedProxtMarkerSettings.IsEnabled = value;

        EditMarkerOnService(_editedProxtMarkerSettings);
    }

    /// <summary>
    /// Keeps only a parsed value strictly between 0 and 10, rounded to 3 places, so "2.34567"
    /// becomes 2.346, while "12" or "abc" leave the old radius. The field is rewritten and the
    /// marker sent in every case.
    /// </summary>
    private void OnRadius_EndEdit(string value) {
        if (_editedProxtMarkerSettings == null) {
            this.LogError("_editedProxtMarkerSettings is null.");
            return;
        }

        if (float.TryParse(value, out var radius)) {
            if (radius > 0 && radius < 10) {
                _editedProxtMarkerSettings.Radius = (float)Math.Round(radius, 3);
            }
        }

        RadiusInputField.text = _editedProxtMarkerSettings.Radius.ToString("N3");

        EditMarkerOnService(_editedProxtMarkerSettings);
    }

    /// <summary>
    /// Shows the stored range for the newly selected threshold.
    /// </summary>
    private void OnSelectedThreshold_ToggleChanged(ServiceIndicator selectedThreshold) {
        SetUIMarkerSettingsFromService();
    }

    /// <summary>
    /// Finds the service by name on every call and starts EditMarker without awaiting it. The
    /// continuation runs whatever the outcome and only logs success, a faulted response or a non-OK
    /// status.
    /// </summary>
    private void EditMarkerOnService(MarkerSettingsMessage markerSettingsMessage) {
        var component = ServiceManager.FindComponentByService("6DofService");
        if (component == null) {
            this.LogError($"Failed edit marker on server. Object detection service was not found.");
            return;
        }

        var client = component.CreateClient<ObjectDetectionServiceClient>();
        var editMarkerAsyncCall = client
            .EditMarkerAsync(markerSettingsMessage, cancellationToken: _cancellationTokenSource.Token);

        editMarkerAsyncCall.ResponseAsync.ContinueWith(t => UnityThread.Invoke(() => {
            if (!editMarkerAsyncCall.ResponseAsync.IsFaulted && editMarkerAsyncCall.GetStatus().StatusCode == Grpc.Core.StatusCode.OK) {
                this.Log($"Update marker settings: {markerSettingsMessage}");
                return;
            }

            if (editMarkerAsyncCall.ResponseAsync.IsFaulted) {
                this.LogError($"Failed updating marker settings. Error: {editMarkerAsyncCall.ResponseAsync.Exception.Message}");
                return;
            }

            this.LogError($"Failed updating marker settings. Status: {editMarkerAsyncCall.GetStatus()}");
        }));
    }

    /// <summary>
    /// Takes the stored entry itself, not a clone, as the edited marker and refreshes the UI with
    /// editProxy false, so nothing is sent. If markers are not loaded or none matches, it logs and
    /// leaves the UI as it was.
    /// </summary>
    private void SetUIMarkerSettingsFromService() {
        var colorName = MarkerColorToggleGroup.SelectedToggle.name;

        var markerSettings =
            _proxyMarkers?.FirstOrDefault(m => m.Name.ToLower() == colorName.ToLower());
        if (markerSettings == null) {
            this.LogError($"Could not find marker settings for color: {colorName}");
            return;
        }

        _editedProxtMarkerSettings = markerSettings;

        SetUIMarkerSettings(_editedProxtMarkerSettings, false);
    }

    /// <summary>
    /// If Multiplier were 1.2, anchors 0.25..0.5 would give hue 0.3..0.6, so a hue range can exceed
    /// 1.
    /// </summary>
    private Range GetHueVerticalRange(Rect rect) {
        return new Range(rect.yMin, rect.yMax) * HueRangeSlider.Multiplier;
    }

    /// <summary>
    /// Divides by the multiplier and replaces only the y bounds, keeping the rect's x bounds.
    /// </summary>
    private void SetHueVerticalRange(Range range) {
        var scaledBackRange = range / HueRangeSlider.Multiplier;

        var currentAnchorRect = HueSlider.CurrentAnchorRect;
        currentAnchorRect.yMin = scaledBackRange.Min;
        currentAnchorRect.yMax = scaledBackRange.Max;

        HueSlider.CurrentAnchorRect = currentAnchorRect;
    }

    /// <summary>
    /// Clones the edited marker, takes its name from the selected color toggle and overwrites only
    /// the selected threshold's range. With isMainUI true the range comes from the vertical hue
    /// slider and saturation/value rectangle; with false it comes from the three horizontal
    /// sliders. Returns null while no marker is edited.
    /// </summary>
    private MarkerSettingsMessage GetUIMarkerSettings(bool isMainUI = true) {
        if (_editedProxtMarkerSettings == null) {
            return null;
        }

        var markerSettingsMessage = _editedProxtMarkerSettings.Clone();

        markerSettingsMessage.Name = MarkerColorToggleGroup.SelectedToggle.name;

        var thresholdName = ThresholdToggleGroup.SelectedToggle.name;

        // rdMessage belongs to the cloned message, so assigning Min and Max below updates the
        // message returned.
        var rdMessage = GetHSVRange(markerSettingsMessage, thresholdName);

        var minV = Vector3.zero;
        var maxV = Vector3.zero;

        if (isMainUI) {
            var hueRange = GetHueVerticalRange(HueSlider.CurrentAnchorRect);

            minV.x = hueRange.Min;
            maxV.x = hueRange.Max;

            minV.y = SaturationValueSlider.CurrentAnchorRect.xMin;
            maxV.y = SaturationValueSlider.CurrentAnchorRect.xMax;

            minV.z = SaturationValueSlider.CurrentAnchorRect.yMin;
            maxV.z = SaturationValueSlider.CurrentAnchorRect.yMax;
        }
        else {
            minV.x = HueRangeSlider.GetValue().Min;
            maxV.x = HueRangeSlider.GetValue().Max;

            minV.y = SaturationRangeSlider.GetValue().Min;
            maxV.y = SaturationRangeSlider.GetValue().Max;

            minV.z = ValueRangeSlider.GetValue().Min;
            maxV.z = ValueRangeSlider.GetValue().Max;
        }

        rdMessage.Min = FromNormalizedVector(minV);
        rdMessage.Max = FromNormalizedVector(maxV);

        return markerSettingsMessage;
    }

    /// <summary>
    /// Stores a clone of value in place of the entry with the same name (ignoring case), makes that
    /// entry the edited marker and sends a further clone. A null list does nothing, and an unknown
    /// name only logs.
    /// </summary>
    private void UpdateEditedProxyMarkerSettings(MarkerSettingsMessage value) {
        if (_proxyMarkers != null) {
            var markerToUpdate = _proxyMarkers.FirstOrDefault(m => m.Name.ToLower() == value.Name.ToLower());

            if (markerToUpdate != null) {
                var index = Array.IndexOf(_proxyMarkers, markerToUpdate);
                _proxyMarkers[index] = value.Clone();

                _editedProxtMarkerSettings = _proxyMarkers[index];

                EditMarkerOnService(_editedProxtMarkerSettings.Clone());
            }
            else {
                this.LogError($"Could not find proxy marker with name: {value.Name}");
            }
        }
    }

    /// <summary>
    /// Writes one marker into every control. With editProxy true it also stores and sends the
    /// marker; the slider-drag handlers pass false so a drag only previews.
    /// </summary>
    private void SetUIMarkerSettings(MarkerSettingsMessage value, bool editProxy = true) {
        if (value == null) {
            this.LogError("Value is null.");
            return;
        }

        // value.Name has to match a color toggle name, ignoring case.
        var colorToggle = GetColorToggleByName(value.Name);
        colorToggle.IsOn = true;

        // Listeners are removed so that setting isOn cannot fire OnIsEnabledToggle_ValueChanged
        // and send the marker back mid-update.
        IsEnabledToggle.onValueChanged.RemoveListener(OnIsEnabledToggle_ValueChanged);
        RadiusInputField.onEndEdit.RemoveListener(OnRadius_EndEdit);

        IsEnabledToggle.isOn = value.IsEnabled;
        RadiusInputField.text = value.Radius.ToString("N3");

        IsEnabledToggle.onValueChanged.AddListener(OnIsEnabledToggle_ValueChanged);
        RadiusInputField.onEndEdit.AddListener(OnRadius_EndEdit);

        // The range shown is the selected threshold's, so the undo and redo actions reselect their
        // threshold before calling here.
        var thresholdToggle = ThresholdToggleGroup.SelectedToggle;
        thresholdToggle.IsOn = true;

        var hsvRangeMessage = GetHSVRange(value, thresholdToggle.name);
        var minV = ToNormalizedVector(hsvRangeMessage.Min);
        var maxV = ToNormalizedVector(hsvRangeMessage.Max);

        // The vertical hue slider, the rectangle and the horizontal sliders all take the same
        // normalized values, keeping both views in step.
        SetHueVerticalRange(new Range(minV.x, maxV.x));

        var rect = SaturationValueSlider.CurrentAnchorRect;
        rect.xMin = minV.y;
        rect.xMax = maxV.y;
        rect.yMin = minV.z;
        rect.yMax = maxV.z;

        SaturationValueSlider.CurrentAnchorRect = rect;

        HueRangeSlider.SetValue(new Range(minV.x, maxV.x), false, false);
        SaturationRangeSlider.SetValue(new Range(minV.y, maxV.y), false, false);
        ValueRangeSlider.SetValue(new Range(minV.z, maxV.z), false, false);

        // The range midpoint drives the background materials: hue 0.9..1.3 gives 1.1, which is
        // wrapped to 0.1 below.
        var color = 0.5f * (minV + maxV);

        var hue = color.x;
        var sat = color.y;
        var val = color.z;

        if (hue > 1) {
            hue--;
        }

        // Null slots and materials lacking a property are skipped.
        foreach (var material in _hsvMaterials) {
            if (material) {
                if (material.HasProperty(MaterialProperties.Hue)) {
                    material.SetFloat(MaterialProperties.Hue, hue);
                }

                if (material.HasProperty(MaterialProperties.Saturation)) {
                    material.SetFloat(MaterialProperties.Saturation, sat);
                }

                if (material.HasProperty(MaterialProperties.Value)) {
                    material.SetFloat(MaterialProperties.Value, val);
                }
            }
        }

        if (editProxy) {
            UpdateEditedProxyMarkerSettings(value);
        }
    }

    /// <summary>
    /// During a drag, rebuilds from the main controls and refreshes the rest without storing or
    /// sending.
    /// </summary>
    private void OnHueVerticalSlider_ValueChanged() {
        SetUIMarkerSettings(GetUIMarkerSettings(), false);
    }

    /// <summary>
    /// Clones old and new markers so the redo and undo actions keep fixed snapshots. The label
    /// shows the two rects converted to hue ranges. Each action reselects the threshold active at
    /// edit time before applying its marker.
    /// </summary>
    private void OnHueVerticalSlider_EndEdit(AnchorResizer.RectEventArgs e) {
        if (_editedProxtMarkerSettings == null) {
            this.LogError("_editedProxtMarkerSettings is null.");
            return;
        }

        var oldValue = _editedProxtMarkerSettings.Clone();
        var newValue = GetUIMarkerSettings().Clone();

        var thresholdToggle = ThresholdToggleGroup.SelectedToggle;

        var oldRange = GetHueVerticalRange(e.OldValue);
        var newRange = GetHueVerticalRange(e.NewValue);

        UndoManager.Execute($"Edit Hue: {oldRange} >> {newRange}", () => {
            thresholdToggle.IsOn = true;
            SetUIMarkerSettings(newValue);
        }, () => {
            thresholdToggle.IsOn = true;
            SetUIMarkerSettings(oldValue);
        });
    }

    private void OnSaturationValueSlider_ValueChanged() {
        SetUIMarkerSettings(GetUIMarkerSettings(), false);
    }

    /// <summary>
    /// Captures the edited marker and the rebuilt message as the undo and redo values, labelled
    /// with the raw rects.
    /// </summary>
    private void OnSaturationValueSlider_EndEdit(AnchorResizer.RectEventArgs e) {
        var oldValue = _editedProxtMarkerSettings;
        var newValue = GetUIMarkerSettings();

        var thresholdToggle = ThresholdToggleGroup.SelectedToggle;

        UndoManager.Execute($"Edit Saturation & Value: {e.OldValue} >> {e.NewValue}", () => {
            thresholdToggle.IsOn = true;
            SetUIMarkerSettings(newValue);
        }, () => {
            thresholdToggle.IsOn = true;
            SetUIMarkerSettings(oldValue);
        });
    }

    /// <summary>
    /// Rebuilds from the horizontal sliders during a drag and refreshes the main controls without
    /// storing or sending.
    /// </summary>
    private void OnHorizontalSlider_ValueChanged(RangeSliderInput.RangeSliderInputEventArgs e) {
        SetUIMarkerSettings(GetUIMarkerSettings(false), false);
    }

    /// <summary>
    /// Same flow as the hue end-edit handler, but the new marker is read from the horizontal
    /// sliders.
    /// </summary>
    private void OnHorizontalSlider_EndEdit(RangeSliderInput.RangeSliderInputEventArgs e) {
        if (_editedProxtMarkerSettings == null) {
            this.LogError("_editedProxtMarkerSettings is null.");
            return;
        }

        var oldValue = _editedProxtMarkerSettings.Clone();
        var newValue = GetUIMarkerSettings(false).Clone();

        var thresholdToggle = ThresholdToggleGroup.SelectedToggle;

        UndoManager.Execute($"Edit {e.Input.name}: {e.OldValue} >> {e.NewValue}", () => {
            thresholdToggle.IsOn = true;
            SetUIMarkerSettings(newValue);
        }, () => {
            thresholdToggle.IsOn = true;
            SetUIMarkerSettings(oldValue);
        });
    }

    /// <summary>
    /// Shows the warning panel exactly when editing is locked and sets every gathered Selectable to
    /// match.
    /// </summary>
    private void SetIsInteractable(bool value) {
        _isInteractable = value;

        WarningPanel.SetGameObjectActive(!value);

        foreach (var selectable in _selectables) {
            selectable.interactable = value;
        }
    }

    /// <summary>
    /// Runs before OnEnable, whose SetIsInteractable call iterates _selectables.
    /// </summary>
    private void Awake() {
        if (!MarkerCalibrationPanel) {
            this.LogError($"{MarkerCalibrationPanel} is null.");
            return;
        }
        
        _selectables = MarkerCalibrationPanel.GetComponentsInChildren<Selectable>();
    }

    /// <summary>
    /// Stops here, with nothing wired, if AreAllFieldsAssigned reports a missing field.
    /// </summary>
    private void OnEnable() {
        if (!this.AreAllFieldsAssigned()) {
            return;
        }
        
        // A new source is needed each time because OnDisable cancelled the previous one, and a
        // cancelled source cannot be reset.
        _cancellationTokenSource = new CancellationTokenSource();

        MarkerColorToggleGroup.OnEnable();
        ThresholdToggleGroup.OnEnable();

        // The panel stays locked until the coroutine has loaded markers.
        SetIsInteractable(false);
        
        IsEnabledToggle.onValueChanged.AddListener(OnIsEnabledToggle_ValueChanged);
        RadiusInputField.onEndEdit.AddListener(OnRadius_EndEdit);

        MarkerColorToggleGroup.OnSelectedToggleChanged.AddListener(OnSelectedMarkerColor_ToggleChanged);
        ThresholdToggleGroup.OnSelectedToggleChanged.AddListener(OnSelectedThreshold_ToggleChanged);

        HueSlider.OnValueChanged.AddListener(OnHueVerticalSlider_ValueChanged);
        HueSlider.OnEndEdit.AddListener(OnHueVerticalSlider_EndEdit);

        SaturationValueSlider.OnValueChanged.AddListener(OnSaturationValueSlider_ValueChanged);
        SaturationValueSlider.OnEndEdit.AddListener(OnSaturationValueSlider_EndEdit);

        foreach (var slider in HorizontalSliders) {
            slider.OnEnable();

            slider.OnValueChanged.AddListener(OnHorizontalSlider_ValueChanged);
            slider.OnEndEdit.AddListener(OnHorizontalSlider_EndEdit);
        }

        var backBkImages = new[] {
            _hueRangeSliderBackground, _saturationRangeSliderBackground, _valueRangeSliderBackground
        };
        // Slot 0 is the saturation/value background, and slots 1 to 3 follow backBkImages.
        _hsvMaterials = new Material[backBkImages.Length + 1];
        _hsvMaterials[0] = SaturationValueBackgroundImage.material;
        for (var i = 0; i < backBkImages.Length; i++) {
            if (backBkImages[i] != null) {
                _hsvMaterials[i + 1] = backBkImages[i].material;
            }
        }

        StartCoroutine(UpdateMarkerSettingsCoroutine());
    }

    /// <summary>
    /// Cancels pending gRPC calls and the polling loop, locks the panel and removes the listeners
    /// added in OnEnable.
    /// </summary>
    private void OnDisable() {
        _cancellationTokenSource?.Cancel();
        StopAllCoroutines();

        SetIsInteractable(false);

        MarkerColorToggleGroup.OnSelectedToggleChanged.RemoveListener(OnSelectedMarkerColor_ToggleChanged);
        IsEnabledToggle.onValueChanged.RemoveListener(OnIsEnabledToggle_ValueChanged);
        RadiusInputField.onEndEdit.RemoveListener(OnRadius_EndEdit);

        ThresholdToggleGroup.OnSelectedToggleChanged.RemoveListener(OnSelectedThreshold_ToggleChanged);

        HueSlider.OnValueChanged.RemoveListener(OnHueVerticalSlider_ValueChanged);
        HueSlider.OnEndEdit.RemoveListener(OnHueVerticalSlider_EndEdit);
        SaturationValueSlider.OnValueChanged.RemoveListener(OnSaturationValueSlider_ValueChanged);
        SaturationValueSlider.OnEndEdit.RemoveListener(OnSaturationValueSlider_EndEdit);

        foreach (var slider in HorizontalSliders) {
            slider.OnValueChanged.RemoveListener(OnHorizontalSlider_ValueChanged);
            slider.OnEndEdit.RemoveListener(OnHorizontalSlider_EndEdit);
        }
    }

    /// <summary>
    /// Returns the service's markers, or an empty array when the status is not OK. An exception
    /// from the awaited call faults the returned task, which the coroutine checks.
    /// </summary>
    async Task<MarkerSettingsMessage[]> GetMarkerAsync(ComponentDescriptor c)
    {
        var markerSettings = new MarkerSettingsMessage[0];
        var getMethod = c.CreateClient<ObjectDetectionServiceClient>().GetMarkersAsync(new OBDALIO.Core.Empty(),
            cancellationToken: _cancellationTokenSource.Token);
        await getMethod;
        if (getMethod.GetStatus().StatusCode == Grpc.Core.StatusCode.OK)
        {
            var maskMessage = await getMethod.ResponseAsync;
            markerSettings = maskMessage.Markers.ToArray();
        }
        else
        {
            this.LogError($"GetMarkersAsync failed. Status: {getMethod.GetStatus()}");
        }
        return markerSettings;
    }
    /// <summary>
    /// Polls every frame while the token source is not cancelled. A failed discovery logs and
    /// retries, and no component with none known waits a frame. A lost component locks the panel
    /// and is forgotten, and the same unique id does nothing. A new id loads markers, unlocking the
    /// panel on success and locking it on fault, so a restarted service with a new id is reloaded.
    /// </summary>
    private IEnumerator UpdateMarkerSettingsCoroutine() {
        // Clearing it makes the first component found count as new, so markers always load once.
        _objectDetectionComponent = null;

        while (_cancellationTokenSource?.IsCancellationRequested == false) {
            var discoveryTask = ServiceManager.WaitForService("6DofService");
            yield return discoveryTask.WaitUntilCompleted();

            if (discoveryTask.IsFaulted) {
                this.LogError($"Could not find 6DofService. Error: {discoveryTask.Exception.Message}");
                continue;
            }

            var component = discoveryTask.Result.FirstOrDefault();
            if (component == null && _objectDetectionComponent == null) {
                yield return null;
                continue;
            }

            // The service has gone away, so editing is locked. The last known component is cleared
            // so that the service is reloaded when it is seen again.
            if (component == null && _objectDetectionComponent != null) {
                SetIsInteractable(false);
                _objectDetectionComponent = null;
                yield return null;
                continue;
            }

            var newUniqueId = component?.GetUniqueId();
            var oldUniqueId = _objectDetectionComponent?.GetUniqueId();
            if (newUniqueId == oldUniqueId) {
                yield return null;
                continue;
            }

            _objectDetectionComponent = component;

            var getMarkersTask = GetMarkerAsync(_objectDetectionComponent);
            yield return getMarkersTask.WaitUntilCompleted();

            // An empty array from a non-OK status also lands here; SetUIMarkerSettingsFromService
            // then finds no marker and logs.
            if (!getMarkersTask.IsFaulted) {
                _proxyMarkers = getMarkersTask.Result;
                SetIsInteractable(true);
                SetUIMarkerSettingsFromService();
            }
            else {
                this.LogError($"{getMarkersTask.Exception.Message}");
                SetIsInteractable(false);
            }

            yield return null;
        }
    }

    /// <summary>
    /// The mask preview refreshes every frame, whether or not the panel is interactable.
    /// </summary>
    private void Update() {
        UpdatePreviewMask();
    }

    /// <summary>
    /// Copies a preset's mask and background colors and checker values onto a feed material.
    /// </summary>
    private void CopyMaskProperties(Material from, Material to) {
        to.SetColor(MaterialProperties.MaskTint, from.GetColor(MaterialProperties.MaskTint));
        to.SetColor(MaterialProperties.MaskColor, from.GetColor(MaterialProperties.MaskColor));
        to.SetFloat(MaterialProperties.MaskChecker, from.GetFloat(MaterialProperties.MaskChecker));

        to.SetColor(MaterialProperties.BackgroundTint, from.GetColor(MaterialProperties.BackgroundTint));
        to.SetColor(MaterialProperties.BackgroundColor, from.GetColor(MaterialProperties.BackgroundColor));
        to.SetFloat(MaterialProperties.BackgroundChecker, from.GetFloat(MaterialProperties.BackgroundChecker));
    }
    
    /// <summary>
    /// With the mask off, only IsPreviewMask is set to 0. With it on, every feed gets the selected
    /// threshold's range from the main controls, or 0..1 when no marker is edited, plus the
    /// black-and-white preset if its toggle is on, else the red one. Horizontal drags also show,
    /// because their handlers sync the main controls first.
    /// </summary>
    private void UpdatePreviewMask() {
        var isPreviewMask = !NoMaskToggle.IsOn;

        var minV = Vector3.zero;
        var maxV = Vector3.one;
        if (isPreviewMask) {
            if (_editedProxtMarkerSettings != null) {
                var markerSettingsMessage = GetUIMarkerSettings();

                var hsvRangeMessage = GetHSVRange(markerSettingsMessage, ThresholdToggleGroup.SelectedToggle.name);
                minV = ToNormalizedVector(hsvRangeMessage.Min);
                maxV = ToNormalizedVector(hsvRangeMessage.Max);
            }
        }

        foreach (var view in CameraVisualizationController.CameraViewByCameraId.Values) {
            // Skips views lacking a feed image material; Unity's bool check also treats destroyed
            // objects as missing.
            if (view == null || !view.FeedView || !view.FeedView.RawImage || !view.FeedView.RawImage.material) {
                continue;
            }

            var mat = view.FeedView.RawImage.material;

            mat.SetFloat(MaterialProperties.IsPreviewMask, isPreviewMask ? 1f : 0f);

            if (isPreviewMask) {
                mat.SetVector(MaterialProperties.HSVMin, minV);
                mat.SetVector(MaterialProperties.HSVMax, maxV);

                var presetMat = PresetMaskToggleBlackAndWhite.IsOn ? MaskPresetBlackAndWhite : MaskPresetRed;
                CopyMaskProperties(presetMat, mat);
            }
        }
    }
}
