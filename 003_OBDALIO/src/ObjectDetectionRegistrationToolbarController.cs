/*
 * Runs an editor toolbar that creates or edits a tracked object definition: it clones the
 * definition, shows a chosen or imported FBX model with move, rotate and scale handles, and in Add
 * mode lets the user pick tracked markers in the viewport by click or drag box. Name, enabled
 * state, model choice, handle drags and marker picks each go through UndoManager.Execute with a do
 * and an undo action built from captured old and new values. Programmatic writes to UI controls
 * are wrapped in SuspendEvents and ResumeEvents so they do not re-enter their own handlers.
 * OnEnable needs Mode and TrackedObjectDefinition set first and attaches listeners last, and
 * OnDisable tears them down. GetValue builds the result, converting marker positions into the
 * model's local space with the last committed model matrix.
 */
using OBDALIO.GRPC.CVS;
using OBDALIO.MocapStudio;
using OBDALIO.MocapUI;
using OBDALIO.PropertyGrid;
using OBDALIO.Unity.SDK;
using OBDALIO;
using OBDALIO.Unity.SDK.Autodesk;
using Battlehub.RTHandles;
using Battlehub.UIControls.TooltipControl;
using SFB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static OBDALIO.Unity.SDK.ObjectDetectionConsumer;
using Color = UnityEngine.Color;
using Logger = OBDALIO.Unity.SDK.Logger;

/// <summary>
/// The owner sets Mode and TrackedObjectDefinition before enabling this component, then listens to
/// OnEndEdit or OnCancelEdit and reads the result through GetValue.
/// </summary>
public class ObjectDetectionRegistrationToolbarController : MonoBehaviour
{
    #region Nested types

    /// <summary>
    /// Represents the editing model transform.
    /// </summary>
    public class ModelTransform
    {
        /// <summary>
        /// The object PropertyGrid.Show displays. SetTransform writes the model's world position,
        /// Euler rotation in degrees and local scale here, and grid edits written here are pushed
        /// back to the model in OnPropertyGrid_EndEdit.
        /// </summary>
        [Header("Transform")]
        public Vector3 Position;
        public Vector3 Rotation;
        public Vector3 Scale;

    }

    /// <summary>
    /// Describes the modes the editor can be in.
    /// </summary>
    public enum Modes
    {
        /// <summary>
        /// Markers are picked from the live tracked markers in the viewport.
        /// </summary>
        Add,
        /// <summary>
        /// Markers come from the stored definition; the name button is locked and the select tool
        /// is hidden.
        /// </summary>
        Edit
    }

    #endregion

    #region Fields

    /// <summary>
    /// Working copy cloned in OnEnable; all edits land here, so the source definition stays as it
    /// was whichever button ends the edit.
    /// </summary>
    TrackedObjectDefinition _editedTrackedObjectDefinition;
    ModelTransform _modelTransform = new ModelTransform();
    /// <summary>
    /// Grid items saved in OnEnable and put back in OnDisable, because Show replaces them with the
    /// transform view.
    /// </summary>
    object[] _propertyGridItems;
    /// <summary>
    /// Last folder used in the FBX dialog; null until the first import.
    /// </summary>
    string _prevDir;
    /// <summary>
    /// Model world matrix at the last committed transform. It is the undo target for a handle drag
    /// and its inverse maps marker positions in GetValue.
    /// </summary>
    Matrix4x4 _modelLocalToWorld;
    /// <summary>
    /// Index last applied; the dropdown already shows the new value when its handler runs, so undo
    /// reads the old index from here.
    /// </summary>
    int _currentModelIndex;
    GameObject _model;
    /// <summary>
    /// Starts empty so the handle hit test in Update finds nothing before a model exists.
    /// </summary>
    BaseHandle[] _handles = new BaseHandle[0];

    /// <summary>
    /// Cursor last applied, compared each frame so the cursor is only set on change.
    /// </summary>
    CursorConfig _currentCursor;

    [Header("Shortcuts")]
    public KeyCode CancelSelectionKeyCode = KeyCode.Escape;
    public KeyCode FocusKeyCode = KeyCode.F;
    public KeyCode SelectKeyCode = KeyCode.Q;
    public KeyCode MoveKeyCode = KeyCode.W;
    public KeyCode RotateKeyCode = KeyCode.E;
    public KeyCode ScaleKeyCode = KeyCode.R;

    bool _isViewportHover;
    PropertyGridCategory _selectedMarkerPropertyGridCategory = null;
    /// <summary>
    /// Picked markers in pick order; OK becomes interactable once it holds three or more.
    /// </summary>
    List<TrackedInstance> _selectedMarkers = new List<TrackedInstance>();
    bool _isDragSelect;
    /// <summary>
    /// Press position in Viewport local space, one corner of the drag box.
    /// </summary>
    Vector2 _dragSelectInitPos;
    #endregion

    #region Events

    /// <summary>
    /// Raised by the OK button.
    /// </summary>
    public UnityEvent OnEndEdit;
    /// <summary>
    /// Raised by the Cancel button.
    /// </summary>
    public UnityEvent OnCancelEdit;

    #endregion

    #region UI Fields

    [Header("General")]
    public RectTransform Indicator;
    public RectTransform Toolbar;
    public Camera UICamera;
    public FreeCameraView ViewportCamera;
    public RectTransform Viewport;
    public GameObject ImportedFbxPrefabParent; // drag this in Inspector
    [Header("PropertyGrid")]
    public PropertyGrid PropertyGrid;
    [Header("Name")]
    public InputField NameInputField;
    public Button NameButton;
    public Toggle EnabledToggle;
    [Header("Transform")]
    public ToggleGroup TransformToggleGroup;
    public ServiceIndicator SelectToggle;
    public ServiceIndicator MoveTrigger;
    public ServiceIndicator RotateTrigger;
    public ServiceIndicator ScaleTrigger;
    [Header("Model")]
    public Dropdown ModelDropdown;
    public Button ImportFbxButton;
    [Header("Submit")]
    public Button OkButton;
    public Button CancelButton;
    [Header("Selection")]
    public RectTransform SelectionBox;
    public SelectedMarkerView SelectedMarkerViewPrefab;
    public Material MarkerHoverMaterial;
    public Material MarkerSelectedMaterial;
    public CursorConfig DefaultCursor;
    public CursorConfig AddSelectCursor;
    public CursorConfig RemoveSelectCursor;

    #endregion

    #region Properties


    /// <summary>
    /// Read in OnEnable to choose the setup, in HandleSelect to allow picking only in Add, and in
    /// GetValue to pick the marker source.
    /// </summary>
    public Modes Mode { get; set; }
    /// <summary>
    /// Source definition. It is only read and cloned; when it is null OnEnable returns early and
    /// the toolbar stays hidden.
    /// </summary>
    public TrackedObjectDefinition TrackedObjectDefinition { get; set; }

    #endregion

    #region Methods

    #region Setters

    /// <summary>
    /// Shared by the do and undo actions of a rename, so the button label, input field and working
    /// copy always change together.
    /// </summary>
    private void SetName(string name)
    {
        NameButton.SetAllTexts(name);
        NameInputField.text = name;
        _editedTrackedObjectDefinition.Name = name;
    }

    #endregion

    #region UI Events

    #region Name

    /// <summary>
    /// On user input changes apply it to the model.
    /// </summary>
    private void OnNameInputField_EndEdit(string text)
    {
        // The name is captured before the change is applied, so undo can restore it; renaming
        // "Box" to "Crate" makes undo call SetName("Box").
        var oldName = _editedTrackedObjectDefinition.Name;
        var newName = text;
        UndoManager.Execute("Edit Name", () =>
        {
            SetName(newName);
        },() =>
        {
            SetName(oldName);
        });
    }

    /// <summary>
    /// Copy the current name to the input field without updating the model data.
    /// </summary>
    private void OnNameButton_Click()
    {
        NameInputField.text = _editedTrackedObjectDefinition.Name;
    }

    #endregion

    #region Toggle

    private void SetEnabled(bool enabled)
    {
        // Setting isOn raises onValueChanged, which would re-enter OnIsEnabledToggle_ValueChanged
        // and record another undo step.
        SuspendEvents();
        EnabledToggle.isOn = enabled;
        _editedTrackedObjectDefinition.Enabled = enabled;
        ResumeEvents();
    }

    private void OnIsEnabledToggle_ValueChanged(bool enabled)
    {
        // The old value comes from the working copy, since the toggle already shows the new value.
        var oldValue = _editedTrackedObjectDefinition.Enabled;
        var newValue = enabled;
        UndoManager.Execute("Set Enabled", () =>
        {
            SetEnabled(newValue);
        }, () =>
        {
            SetEnabled(oldValue);
        });
        
    }

    #endregion

    #region Scene

    /// <summary>
    /// Replaces the current model with a new instance of the prefab, keeps the old model's world
    /// pose, records the model name and attaches fresh handles. The old model is destroyed last so
    /// its matrix can still be copied.
    /// </summary>
    private void CreateModel(GameObject prefab)
    {
        // An empty prefab list yields null from FirstOrDefault in OnEnable; the current model is
        // then kept.
        if (!prefab)
        {
            this.LogError("Prefab is null.");
            return;
        }

        var oldModel = _model;
        
        var model = Instantiate(prefab, this.transform);
        // Imported prefabs are stored inactive, and an instance inherits that, so it is switched
        // on here.
        model.SetGameObjectActive(true); // <-- make visible

        if (model)
        {
            model.transform.SetParent(transform);

            _model = model;
            if (oldModel)
            {
                // The new model takes over the old pose, so switching models does not move the
                // object.
                _model.transform.SetLocalToWorld(oldModel.transform.localToWorldMatrix);
            }
            // Baseline for the next drag undo and for GetValue.
            _modelLocalToWorld = _model.transform.localToWorldMatrix;
            _editedTrackedObjectDefinition.ModelName = prefab.name;

            CreateHandles();
        }
        else
        {
            this.LogError("Model is null.");
        }

        if (oldModel)
        {
            Destroy(oldModel);
        }
    }

    /// <summary>
    /// Adds the three handle components to the model and routes their drag events to the shared
    /// handlers, so every drag updates the grid and ends in one undo step.
    /// </summary>
    private void CreateHandles()
    {
        var positionHandle = _model.AddComponent<PositionHandle>();
        var rotationHandle = _model.AddComponent<RotationHandle>();
        var scaleHandle = _model.AddComponent<ScaleHandle>();
        _handles = new BaseHandle[] { positionHandle, rotationHandle, scaleHandle };
        foreach (var handle in _handles)
        {
            handle.BeforeDrag.AddListener(OnHandle_BeforeDrag);
            handle.Drag.AddListener(OnHandle_Drag);
            handle.Drop.AddListener(OnHandle_Drop);            
        }
        // New handles start enabled; this applies the current toolbar choice so only the matching
        // one stays active.
        OnTransformToggleGroup_SelectedToggleChanged(TransformToggleGroup.SelectedToggle);
    }

    #endregion

    #region Model

    /// <summary>
    /// Shared by the do and undo actions of a model change. An index outside Prefabs is logged and
    /// leaves the model unchanged.
    /// </summary>
    private void SetModelIndex(int modelIndex)
    {
        var prefabs = Singleton<ObjectDetectionConsumer>.Instance.Prefabs;
        if (modelIndex < 0 || modelIndex >= prefabs.Length)
        {
            this.LogError("Index out of range.");
            return;
        }
        var prefab = prefabs[modelIndex];

        CreateModel(prefab);
        _editedTrackedObjectDefinition.ModelName = prefab.name;
           
        _currentModelIndex = modelIndex;
        // Writing the dropdown value raises onValueChanged, which would record a second model
        // change.
        SuspendEvents();        
        ModelDropdown.value = modelIndex;
        ResumeEvents();
    }

    private void OnModelDropdown_ValueChanged(int modelIndex)
    {
        var newIndex = modelIndex;
        var oldIndex = _currentModelIndex; 
        UndoManager.Execute("Select Model ", () =>
        {
            SetModelIndex(newIndex);
        },()=>
        {
            SetModelIndex(oldIndex);
        });
    }

    #endregion

    #region Handles

    /// <summary>
    /// Used by undo and redo of a handle drag. The matrix is split into translation, rotation and
    /// scale, the rotation goes in as Euler angles, and the result becomes the new baseline for the
    /// next drag.
    /// </summary>
    private void SetTransform(Matrix4x4 m)
    {
        m.Decompose(out var translation, out var rotation, out var scale);
        SetTransform(translation, rotation.eulerAngles, scale);
        _modelLocalToWorld = _model.transform.localToWorldMatrix;
    }

    /// <summary>
    /// Writes the values to the model and to the grid's transform object, then refreshes the grid.
    /// It does not update the baseline; callers that commit a change do that.
    /// </summary>
    private void SetTransform(Vector3 position, Vector3 rotation, Vector3 scale)
    {
        _model.transform.position = position;
        _model.transform.eulerAngles = rotation;
        _model.transform.localScale = scale;
        _modelTransform.Position = position;
        _modelTransform.Rotation = rotation;
        _modelTransform.Scale = scale;
        PropertyGrid.ModelToView();
    }

    private void OnHandle_BeforeDrag(BaseHandle handle)
    {
        ViewportCamera.ZoomEnabled = false; // <-- disable ViewportCamera zoom while dragging the trasform handles!!
        _modelLocalToWorld = _model.transform.localToWorldMatrix; // store before matrix
    }

    /// <summary>
    /// Handles move the model themselves; each drag frame only mirrors the pose into the grid, with
    /// no undo step.
    /// </summary>
    private void OnHandle_Drag(BaseHandle arg0)
    {
        SetTransform(_model.transform.position, _model.transform.eulerAngles, _model.transform.localScale);
    }

    private void OnHandle_Drop(BaseHandle handle)
    {
        ViewportCamera.ZoomEnabled = true; // <-- enable ViewportCamera zoom again after dragging the trasform handles!!
        // Dragging from (0,0,0) to (1,0,0) records undo to the first matrix and redo to the
        // second, and the second becomes the baseline for the next drag.
        var oldValue = _modelLocalToWorld;
        var newValue = _model.transform.localToWorldMatrix;
        _modelLocalToWorld = newValue; // store after matrix (as new before matrix)
        UndoManager.Execute("Set Transform", () =>
        {
            SetTransform(newValue);
        }, () =>
        {
            SetTransform(oldValue);
        });

    }
    #endregion

    #region PropertyGrid

    /// <summary>
    /// The grid has already written the edited values into _modelTransform; this pushes them onto
    /// the model, without an undo step.
    /// </summary>
    private void OnPropertyGrid_EndEdit(object sender, PropertyGrid.PropertyGridEventArgs e)
    {
        SetTransform(_modelTransform.Position, _modelTransform.Rotation, _modelTransform.Scale);
        _modelLocalToWorld = _model.transform.localToWorldMatrix;
    }

    /// <summary>
    /// Enables each handle only while its trigger is on; when none of Move, Rotate or Scale is on,
    /// all three are off and the pointer is free for marker picking.
    /// </summary>
    private void OnTransformToggleGroup_SelectedToggleChanged(ServiceIndicator e)
    {
        if (!_model)
        {
            this.LogError("Model is null.");
            return;
        }
        var positionHandle = _model.GetComponent<PositionHandle>();
        var rotationHandle = _model.GetComponent<RotationHandle>();
        var scaleHandle = _model.GetComponent<ScaleHandle>();
        positionHandle.enabled = MoveTrigger.IsOn;
        rotationHandle.enabled = RotateTrigger.IsOn;
        scaleHandle.enabled = ScaleTrigger.IsOn;
    }
    #endregion

    #region Submit

    /// <summary>
    /// The result is read by the OnEndEdit listeners through GetValue.
    /// </summary>
    private void OnOkButton_Click()
    {
        OnEndEdit.Invoke();
    }

    private void OnCancelButton_Click()
    {
        OnCancelEdit.Invoke();
    }
    #endregion

    #region Assets

    /// <summary>
    /// Opens an async file dialog. The callback imports the FBX, keeps the prefab inactive under
    /// ImportedFbxPrefabParent as a template, stores the file through PersistentModelStore, appends
    /// the prefab to the consumer's Prefabs and selects it in the dropdown.
    /// </summary>
    private void ImportFbx()
    {
        this.Log("Opening file browser to import an FBX model...");

        var extensions = new[]
        {
            new ExtensionFilter("FBX Models", "fbx"),
            new ExtensionFilter("All Files", "*")
        };

        // Open Unity-side file browser instead of Forms
        StandaloneFileBrowser.OpenFilePanelAsync(
            "Select FBX Model File",
            _prevDir,
            extensions,
            multiselect: false,
            paths =>
            {
                // A closed dialog yields no paths, and nothing is imported.
                if (paths == null || paths.Length == 0)
                {
                    this.Log("FBX import cancelled by user.");
                    return;
                }

                var filename = paths[0];

                var dir = Path.GetDirectoryName(filename);
                var name = Path.GetFileNameWithoutExtension(filename);
                // The next dialog opens in this folder.
                _prevDir = dir;
                this.Log($"Selected FBX file: '{filename}'. Starting import...");

                var importer = new AutodeskFBXImporter();
                var prefab = importer.ImportFbx(filename);
                prefab.transform.SetParent(ImportedFbxPrefabParent.transform);
                // Kept inactive so the template itself is not shown; CreateModel activates each
                // instance.
                prefab.SetGameObjectActive(false);
                PersistentModelStore.SaveFbx(filename);
                // The array is replaced with one element longer. With three prefabs, the import
                // lands at index 3, matching the fourth dropdown option, because the options are
                // built from Prefabs in the same order.
                var prefabs = new List<GameObject>(Singleton<ObjectDetectionConsumer>.Instance.Prefabs);
                prefabs.Add(prefab);
                Singleton<ObjectDetectionConsumer>.Instance.Prefabs = prefabs.ToArray();

                ModelDropdown.options.Add(new Dropdown.OptionData() { text = prefab.name });
                // Setting the value raises onValueChanged, which goes through
                // OnModelDropdown_ValueChanged and makes the switch to the imported model an
                // undoable step.
                ModelDropdown.value = ModelDropdown.options.Count - 1;
                this.Log($"FBX model '{name}' imported successfully.");
            }
        );
    }

    private void OnViewport_PointerEnter(BaseEventData e)
    {
        // HandleSelect only starts a box or click while this flag is set.
        _isViewportHover = true;
        UpdateSelectionCursor();
    }

    private void OnViewport_PointerExit(BaseEventData e)
    {
        _isViewportHover = false;
        UpdateSelectionCursor();
        // Cleared after the default cursor is applied, so the next pointer enter compares against
        // a cleared value and sets its cursor again.
        _currentCursor = default;
    }

    #endregion

    #region Events

    /// <summary>
    /// Attaches every UI listener. OnEnable calls it last so its own setup writes do not reach the
    /// handlers, and setters call it after SuspendEvents.
    /// </summary>
    private void ResumeEvents()
    {
        EnabledToggle.onValueChanged.AddListener(OnIsEnabledToggle_ValueChanged);
        NameButton.onClick.AddListener(OnNameButton_Click);
        NameInputField.onEndEdit.AddListener(OnNameInputField_EndEdit);
        TransformToggleGroup.OnSelectedToggleChanged.AddListener(OnTransformToggleGroup_SelectedToggleChanged);
        ModelDropdown.onValueChanged.AddListener(OnModelDropdown_ValueChanged);
        ImportFbxButton.onClick.AddListener(ImportFbx);
        OkButton.onClick.AddListener(OnOkButton_Click);
        CancelButton.onClick.AddListener(OnCancelButton_Click);
        PropertyGrid.OnEndEdit += OnPropertyGrid_EndEdit;

        var eventTrigger = Viewport.EnsureComponent<EventTrigger>();
        eventTrigger.AddTriggerEntry(EventTriggerType.PointerEnter, OnViewport_PointerEnter);
        eventTrigger.AddTriggerEntry(EventTriggerType.PointerExit, OnViewport_PointerExit);
    }

    /// <summary>
    /// Detaches the same set of listeners that ResumeEvents attaches; used around programmatic
    /// control writes and when disabling.
    /// </summary>
    private void SuspendEvents()
    {
        EnabledToggle.onValueChanged.RemoveListener(OnIsEnabledToggle_ValueChanged);
        NameButton.onClick.RemoveListener(OnNameButton_Click);
        NameInputField.onEndEdit.RemoveListener(OnNameInputField_EndEdit);
        TransformToggleGroup.OnSelectedToggleChanged.RemoveListener(OnTransformToggleGroup_SelectedToggleChanged);
        ModelDropdown.onValueChanged.RemoveListener(OnModelDropdown_ValueChanged);
        ImportFbxButton.onClick.RemoveListener(ImportFbx);
        OkButton.onClick.RemoveListener(OnOkButton_Click);
        CancelButton.onClick.RemoveListener(OnCancelButton_Click);
        PropertyGrid.OnEndEdit -= OnPropertyGrid_EndEdit;

        var eventTrigger = Viewport.EnsureComponent<EventTrigger>();
        eventTrigger.RemoveTriggerEntry(EventTriggerType.PointerEnter, OnViewport_PointerEnter);
        eventTrigger.RemoveTriggerEntry(EventTriggerType.PointerExit, OnViewport_PointerExit);
    }

    #endregion

    #region Selection

    /// <summary>
    /// Picks the default cursor outside select mode or off the viewport, the remove cursor while
    /// Control is held, and the add cursor otherwise. It applies the cursor on change, and also
    /// when an Alt key is released even if unchanged.
    /// </summary>
    private void UpdateSelectionCursor()
    {
        CursorConfig c = _currentCursor;
        if (!SelectToggle.IsOn || !_isViewportHover)
        {
            c = DefaultCursor;
        }
        else
        {
            if (InputEx.GetControlKeys())
            {
                c = RemoveSelectCursor;
            }
            else
            {
                c = AddSelectCursor;
            }
        }
        if (c != _currentCursor || InputEx.GetAltKeysUp() )
        {
            _currentCursor = c;
            _currentCursor.SetCursor("UpdateSelectionCursor");
        }
    }

    /// <summary>
    /// Skips markers already picked with a warning. Each new marker gets the selected material,
    /// goes into the list and gets a row in the Selected Markers category.
    /// </summary>
    private void AddSelection(TrackedInstance[] markers)
    {
        foreach (var marker in markers)
        {
            if (_selectedMarkers.Contains(marker))
            {
                this.LogWarning($"Marker already selected: {marker.Id}");
                continue;
            }
            marker.Renderer.AddSharedMaterial(MarkerSelectedMaterial);
            _selectedMarkers.Add(marker);
            var selectedMarkerView = Instantiate(SelectedMarkerViewPrefab, _selectedMarkerPropertyGridCategory.Content);
            _selectedMarkerPropertyGridCategory.Refresh();
            selectedMarkerView.Initialize(marker);
            
        }
        // With two picked, adding one more makes three and enables OK; dropping to two disables it
        // again.
        OkButton.interactable = _selectedMarkers.Count >= 3;
    }

    /// <summary>
    /// Takes off the selected material and destroys the row whose marker Id matches. Markers not in
    /// the list are logged and skipped.
    /// </summary>
    private void RemoveSelection(TrackedInstance[] markers)
    {
        var selectedMarkerViews = _selectedMarkerPropertyGridCategory.GetComponentsInChildren<SelectedMarkerView>();        
        foreach (var marker in markers)
        {
            if (_selectedMarkers.Remove(marker))
            {
                marker.Renderer.RemoveSharedMaterial(MarkerSelectedMaterial);
                var selectedMarkerView = selectedMarkerViews.FirstOrDefault(v => v.Marker.Id == marker.Id);
                if (selectedMarkerView)
                {
                    Destroy(selectedMarkerView.gameObject);
                }
                else
                {
                    this.LogError($"Could not find ui element for marker: {marker}");
                }
            }
            else
            {
                this.LogError($"Marker not selected: {marker}");
            }
        }
        OkButton.interactable = _selectedMarkers.Count >= 3;
        _selectedMarkerPropertyGridCategory.Refresh();
    }

    private void ClearSelection()
    {
        // A copy is passed because RemoveSelection removes from _selectedMarkers while it loops.
        RemoveSelection(_selectedMarkers.ToArray());
    }

    /// <summary>
    /// Get the selected marker that are within the SelectionBox.
    /// </summary>
    private TrackedInstance[] GetSelectionBoxObjects(TrackedInstance[] markers)
    {
        var selectedMarkers = new List<TrackedInstance>();
        // The box is anchored relative to the viewport centre; adding half the viewport size moves
        // the origin to its lower-left corner. In an 800x600 viewport, a 200x100 box anchored at
        // (100,50) becomes a rect from (400,300) to (600,400), which is tested against the
        // camera's screen points.
        var rect = new Rect(SelectionBox.rect.center + SelectionBox.anchoredPosition + Viewport.rect.size / 2 - SelectionBox.rect.size / 2, SelectionBox.rect.size);
        foreach (var instance in markers)
        {
            var point = ViewportCamera.Camera.WorldToScreenPoint(instance.transform.position);
            // A negative z means the marker is behind the camera, so it is left out even if its
            // projection falls inside the box.
            if (point.z >= 0 && rect.Contains(point))
            {
                selectedMarkers.Add(instance);
            }
        }
        return selectedMarkers.ToArray();
    }

    /// <summary>
    /// Passes no camera, which Unity uses for an overlay canvas; true only when the mouse is inside
    /// the Viewport rect.
    /// </summary>
    private bool IsMouseOverViewport(out Vector2 localPoint)
    {
        // Convert mouse position to Viewport local space
        Vector3 mousePos = Input.mousePosition;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Viewport, mousePos, null, out localPoint))
        {
            // Check if the local point is within the rect bounds
            return Viewport.rect.Contains(localPoint);
        }
        return false;
    }

    #region Select Drag

    /// <summary>
    /// Starts a press that HandleSelect later turns into a click or a box selection.
    /// </summary>
    private void OnSelectBegin(Vector2 localPoint)
    {
        _isDragSelect = true;
        _dragSelectInitPos = localPoint;
        // The box stays hidden until the first drag frame, so a plain click does not flash it, and it
        // starts empty, so a click with no drag frame counts as a click.
        SelectionBox.SetGameObjectActive(false);
        SelectionBox.sizeDelta = Vector2.zero;
    }

    private void OnSelectDrag(Vector2 localPoint)
    {
        var p1 = _dragSelectInitPos;
        var p2 = localPoint;

        // Start (50,40) and current (10,80) give min (10,40) and max (50,80), so the box works in
        // any drag direction.
        var min = Vector2.Min(p1, p2);
        var max = Vector2.Max(p1, p2);

        // Clamp corners to the viewport rect
        min = Vector2.Max(min, -Viewport.rect.size / 2);
        var size = Vector2.Min(max, Viewport.rect.size / 2) - min;
        var pos = min + size * 0.5f;
        SelectionBox.anchoredPosition = pos;
        SelectionBox.sizeDelta = size;
        SelectionBox.SetGameObjectActive(true);
    }

    /// <summary>
    /// Ends the drag and hides the box without picking anything; the cancel path uses this alone.
    /// </summary>
    private void StopSelect()
    {
        _isDragSelect = false;
        SelectionBox.SetGameObjectActive(false);
    }

    /// <summary>
    /// Box pick: without Control it adds markers in the box not yet picked, and with Control it
    /// removes markers in the box that are picked.
    /// </summary>
    private void OnSelectEnd()
    {
        StopSelect();

        // StopSelect only hides the box; its size and position stay, so the box rect is still
        // valid here.
        var selection = GetSelectionBoxObjects(Singleton<ObjectDetectionConsumer>.Instance.TrackedMarkers.ToArray());
        if (!InputEx.GetControlKeys())
        {
            // Filtered so AddSelection does not warn on repeats and so undo removes only the
            // markers this step added.
            var uniqueSelected = selection.Where(s => !_selectedMarkers.Contains(s)).ToArray();
            UndoManager.Execute("Select Markers", () =>
            {                
                AddSelection(uniqueSelected);
            }, () =>
            {
                RemoveSelection(uniqueSelected);
            });
        }
        else
        {
            // Only markers currently picked are removed, so undo restores exactly those.
            var uniqueSelected = selection.Where(s => _selectedMarkers.Contains(s)).ToArray();
            UndoManager.Execute("Deselect Markers", () =>
            {
                RemoveSelection(uniqueSelected);
            }, () =>
            {
                AddSelection(uniqueSelected);
            });
        }
    }

    #endregion

    /// <summary>
    /// Click pick: raycasts on the consumer's ModelLayer and acts only on a TrackedInstance of type
    /// Label. A plain click adds it and Control+click removes it, each as one undo step.
    /// </summary>
    private void OnSelectClick()
    {
        StopSelect();
        if (Viewport.Raycast(ViewportCamera.Camera, out var hit, Singleton<ObjectDetectionConsumer>.Instance.ModelLayer))
        {
            var instance = hit.collider.GetComponent<TrackedInstance>();
            if (instance && instance.Type == InstanceType.Label)
            {
                var markers = new[] { instance };
                // just select a single marker
                if (!InputEx.GetControlKeys())
                {                    
                    if (!_selectedMarkers.Contains(instance))
                    {
                        UndoManager.Execute("Select Marker", () =>
                        {
                            AddSelection(markers);
                        }, () =>
                        {
                            RemoveSelection(markers);
                        });
                    }
                    else
                    {
                        this.LogWarning($"Cannot select {instance}, it is already selected.");
                    }
                }
                else // remove selected marker
                {
                    if (_selectedMarkers.Contains(instance))
                    {
                        UndoManager.Execute("Deselect Marker", () =>
                        {
                            RemoveSelection(markers);
                        }, () =>
                        {
                            AddSelection(markers);
                        });
                    }
                    else
                    {
                        this.LogWarning($"Cannot deselect {instance}, it is no selected.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-frame state machine for picking, active only in Add mode: a press over the viewport
    /// begins, holding the button drags, and releasing ends as a click or a box pick; Alt or the
    /// cancel key drops the drag.
    /// </summary>
    private void HandleSelect()
    {
        if (Mode != Modes.Add)
        {
            return;
        }


        if (_isViewportHover)
        {
            UpdateSelectionCursor();
        }
        var isHover = IsMouseOverViewport(out var localPoint) && _isViewportHover;
        var cancel = InputEx.GetAltKeys() || Input.GetKey(CancelSelectionKeyCode) || Input.GetKeyDown(CancelSelectionKeyCode);

        if (!_isDragSelect && Input.GetMouseButtonDown(0) && isHover && !cancel)
        {
            OnSelectBegin(localPoint);
            // Returning here means the press frame does no drag, so the box first appears on the
            // next frame.
            return;
        }

        if (_isDragSelect && Input.GetMouseButton(0) && !cancel)
        {
            OnSelectDrag(localPoint);
            return;
        }

        if (_isDragSelect)
        {
            if (cancel)
            {
                StopSelect();
            }
            else
            {
                // Under 2 in both width and height counts as a click; a 1x1 box is a click, while
                // 1x30 or 30x1 is a box pick.
                if (SelectionBox.rect.size.y < 2)
                {
                    if (SelectionBox.rect.size.x < 2)
                    {
                        OnSelectClick();
                    }
                    else
                    {
                        OnSelectEnd();
                    }
                }
                else
                {
                    OnSelectEnd();
                }
            }
            return;
        }
    }

    #endregion

    #endregion

    #region Unity Methods

    /// <summary>
    /// Returns early if fields, the consumer or the source definition are missing. Otherwise it
    /// clones the definition, fills the UI, rebuilds the dropdown, creates the model, shows the
    /// transform in the grid, adds marker rows and attaches listeners last.
    /// </summary>
    public void OnEnable()
    {
        if (!this.AreAllFieldsAssigned() || !Singleton<ObjectDetectionConsumer>.Instance || TrackedObjectDefinition == null)
        {
            return;
        }

        _selectedMarkers.Clear();
        // Assumes the pointer is over the viewport at start, so picking works before any
        // pointer-enter event.
        _isViewportHover = true;
        // The list was just cleared, so OK starts non-interactable.
        OkButton.interactable = _selectedMarkers.Count >= 3;
        _editedTrackedObjectDefinition = TrackedObjectDefinition.Clone();
        Indicator.SetGameObjectActive(true);
        Toolbar.SetGameObjectActive(true);
        NameButton.SetAllTexts(TrackedObjectDefinition.Name);
        NameInputField.text = TrackedObjectDefinition.Name;
        EnabledToggle.isOn = TrackedObjectDefinition.Enabled;

        // Rebuilt from Prefabs so option i is Prefabs[i]; SetModelIndex and the Edit-mode lookup
        // rely on this.
        ModelDropdown.ClearOptions();
        var prefabs = Singleton<ObjectDetectionConsumer>.Instance.Prefabs;
        foreach (var prefab in prefabs)
        {
            ModelDropdown.options.Add(new Dropdown.OptionData() { text = prefab.name });
        }

        if (Mode == Modes.Add)
        {
            NameButton.interactable = true;
            NameButton.GetComponent<Tooltip>().Text = $"Click to edit name.";
            CreateModel(Singleton<ObjectDetectionConsumer>.Instance.Prefabs.FirstOrDefault());
            // Listeners are not attached yet, so this write records no undo step.
            ModelDropdown.value = _currentModelIndex = 0;
            SelectToggle.SetGameObjectActive(true);
            SelectToggle.IsOn = true;
            AddSelectCursor.SetCursor("OnEnable");
        }
        else
        {
            NameButton.interactable = false;
            NameButton.GetComponent<Tooltip>().Text = $"Name cannot be edited.";
            var modelName = _editedTrackedObjectDefinition.ModelName;
            // Option text equals the prefab name, so the stored ModelName finds its prefab; an
            // unknown name falls back to the first prefab.
            var i = ModelDropdown.options.FindIndex((d) => d.text == modelName);
            if (i >= 0)
            {
                CreateModel(Singleton<ObjectDetectionConsumer>.Instance.Prefabs[i]);
                ModelDropdown.value = _currentModelIndex = i;
            }
            else
            {
                CreateModel(Singleton<ObjectDetectionConsumer>.Instance.Prefabs.FirstOrDefault());
                ModelDropdown.value = _currentModelIndex = 0;
                this.LogError($"Could not find model name: {modelName} in list of prefabs, defaulting to first prefab.");
            }
            SelectToggle.SetGameObjectActive(false);
            MoveTrigger.IsOn = true;
        }
        ModelDropdown.RefreshShownValue();

        if (_model)
        {
            // Reapplies the model's own matrix to fill the grid's values and set the baseline.
            SetTransform(_model.transform.localToWorldMatrix);
        }

        // Saved before Show replaces the grid items; OnDisable puts them back.
        _propertyGridItems = PropertyGrid.Items.ToArray();
        PropertyGrid.Show(_modelTransform);
        _selectedMarkerPropertyGridCategory = PropertyGrid.CreateCategory("Selected Markers");

        // Show a UI element for each marker already stored in the edited definition
        foreach (var m in _editedTrackedObjectDefinition.Markers)
        {
            var selectedMarkerView = Instantiate(SelectedMarkerViewPrefab, _selectedMarkerPropertyGridCategory.Content);
            // Rows for stored markers show the position with two decimals; these are not
            // TrackedInstances and do not join _selectedMarkers.
            selectedMarkerView.Label.text = string.Format("({0:N2}, {1:N2}, {2:N2})", m.Position.X, m.Position.Y, m.Position.Z);
            selectedMarkerView.ColorImage.color = Color.white.Parse(m.Type);
        }

        ResumeEvents();
    }

    public void OnDisable()
    {
        // Runs before the field check, so the cursor is reset even when setup never ran.
        DefaultCursor.SetCursor("OnDisable");
        if (!this.AreAllFieldsAssigned())
        {
            return;
        }
        // Zoom may have been left off by a drag or by hovering a handle.
        ViewportCamera.ZoomEnabled = true;

        if (_model)
        {
            Destroy(_model);
        }
        _model = null;
          
        Indicator.SetGameObjectActive(false);
        Toolbar.SetGameObjectActive(false);
        SuspendEvents();
        if (_selectedMarkerPropertyGridCategory)
        {
            Destroy(_selectedMarkerPropertyGridCategory.gameObject);
        }

        // Falls back to the current items when nothing was saved.
        PropertyGrid.Items = _propertyGridItems ?? PropertyGrid.Items;

        // Takes off the highlight materials; the list itself is cleared in the next OnEnable.
        foreach(var selectedMarker in _selectedMarkers)
        {
            selectedMarker.Renderer.RemoveSharedMaterial(MarkerSelectedMaterial);
            selectedMarker.Renderer.RemoveSharedMaterial(MarkerHoverMaterial);
        }

        SelectionBox.SetGameObjectActive(false);
    }

    /// <summary>
    /// Only logs when fields or the consumer are missing; setup happens in OnEnable.
    /// </summary>
    public void Start()
    {
        if (!this.AreAllFieldsAssigned() || !Singleton<ObjectDetectionConsumer>.Instance)
        {
            this.LogError("Startup aborted: not all UI fields assigned or ObjectDetectionConsumer.Instance is null.");
            return;
        }
    }

    public void Update()
    {        
        // Shortcuts are ignored while a modifier is held or an input field has focus, so typing a
        // name does not switch tools.
        if (!InputEx.GetModifierKeys() && !InputEx.IsEditingInputField())
        {
            // The else-if chain switches at most one tool per frame, and a hidden toggle, such as
            // Select in Edit mode, ignores its key.
            if (Input.GetKeyDown(SelectKeyCode) && SelectToggle.gameObject.activeSelf)
            {
                SelectToggle.IsOn = true;
            }
            else if (Input.GetKeyDown(MoveKeyCode) && MoveTrigger.gameObject.activeSelf)
            {
                MoveTrigger.IsOn = true;
            }
            else if (Input.GetKeyDown(RotateKeyCode) && RotateTrigger.gameObject.activeSelf)
            {
                RotateTrigger.IsOn = true;
            }
            else if (Input.GetKeyDown(ScaleKeyCode) && ScaleTrigger.gameObject.activeSelf)
            {
                ScaleTrigger.IsOn = true;
            }

            if (Input.GetKeyDown(FocusKeyCode))
            {
                ViewportCamera.FocusOn(_model);
            }
            // Any handle reporting a hit means the pointer is over a handle.
            var dragging = _handles.Any(h => (EHitTest)h.HitTest(out _) != EHitTest.None);
            ViewportCamera.ZoomEnabled = !dragging; // <-- disable ViewportCamera zoom while hovering the trasform handles!!
        }
        // Runs outside the shortcut check because Control and Alt change picking and cancel
        // behaviour.
        HandleSelect();
    }

    #endregion

    #region Accessors

    /// <summary>
    /// Builds a new definition from the working copy's name, model and enabled state. Marker
    /// positions go through the inverse of the committed model matrix; with the model at (1,0,0),
    /// no rotation and unit scale, a marker at (1,2,0) is stored as (0,2,0).
    /// </summary>
    public TrackedObjectDefinition GetValue()
    {
        if (_editedTrackedObjectDefinition == null)
        {                
            this.LogError("EditedTrackedObjectDefinition is null.");
            return null;
        }
       
        var w2m = _modelLocalToWorld.inverse;
        var trackedObjectDefinition = new TrackedObjectDefinition
        {
            Name = _editedTrackedObjectDefinition.Name,
            ModelName = _editedTrackedObjectDefinition.ModelName,
            Enabled = _editedTrackedObjectDefinition.Enabled,
        };
       
        if (Mode == Modes.Add)
        {
            // In Add mode positions come from the live picked markers, with their color name as
            // the type.
            foreach (var instance in _selectedMarkers)
            {
                var p = instance.Position;
                var position = w2m.MultiplyPoint(p).ToCore();
                trackedObjectDefinition.Markers.Add(new MarkerInfo
                {
                    Position = position,
                    Type = instance.ColorName
                });
            }
        }
        else
        {
            // In Edit mode the stored positions are turned into Unity vectors and passed through
            // the same inverse matrix, keeping their type.
            foreach (var marker in _editedTrackedObjectDefinition.Markers)
            {
                var p = marker.Position.ToUnity();
                var position = w2m.MultiplyPoint(p).ToCore();
                trackedObjectDefinition.Markers.Add(new MarkerInfo
                {
                    Position = position,
                    Type = marker.Type
                });
            }
        }

        return trackedObjectDefinition;
    }

    #endregion
    #endregion
}
