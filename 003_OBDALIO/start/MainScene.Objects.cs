using System;
using System.Reflection;
using Battlehub.UIControls.DockPanels;
using Battlehub.UIControls.TooltipControl;
using OBDALIO.MocapUI;
using OBDALIO.UI;
using OBDALIO.Unity.SDK.MocapUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Tracked objects: the menu that lists, adds, edits, deletes and clears the objects of the object detection
// service (and adds the stored FBX models to the consumer's models), and the panel that registers or edits one
// object: its name, enabled flag, model, placement (move, rotate and scale handles) and markers. The panel
// docks beside the 3D viewport while it is open.
public static partial class MainScene
{
    public static ObjectDetectionMenuController ObjectsMenu { get; private set; }
    public static ObjectDetectionRegistrationToolbarController ObjectRegistration { get; private set; }

    /// <summary>The dock panel of the 3D viewport's area.</summary>
    public static DockPanel DockPanel { get; private set; }

    static partial void BuildObjects()
    {
        DockPanel = Viewport.transform.parent.gameObject.AddComponent<DockPanel>();

        // Built inactive and woken at once, as a loaded scene is, so that each Awake and OnEnable finds its fields set.
        var root = new GameObject("Tracked Objects");
        root.SetActive(false);
        var prefabs = new GameObject("Tracked Object Prefabs");
        prefabs.SetActive(false);
        ObjectRegistration = BuildObjectRegistration(root.transform, prefabs.transform);
        root.SetActive(true);
        ObjectsMenu = BuildObjectsMenu(prefabs.transform);
    }

    static ObjectDetectionRegistrationToolbarController BuildObjectRegistration(Transform root, Transform prefabs)
    {
        var registration = MainScene.Child("Tracked Object Registration", root).AddComponent<ObjectDetectionRegistrationToolbarController>();

        // The panel is shown only while an object is added or edited; it docks the first time it shows.
        var toolbar = Panel("Tracked Object", Viewport.transform.parent);
        toolbar.gameObject.SetActive(false);
        toolbar.gameObject.AddComponent<Image>();
        toolbar.gameObject.AddComponent<DockablePanel>().Set("_dockPanel", DockPanel).Set("_title", "Tracked Object");
        registration.Toolbar = toolbar;
        registration.Indicator = Ui<Image>("Editing Tracked Object", Viewport.transform).rectTransform;
        registration.UICamera = MainCamera.transform.Find("Overlay Camera").GetComponent<Camera>();
        registration.ViewportCamera = ViewportCamera;
        registration.Viewport = Viewport.rectTransform;
        registration.ImportedFbxPrefabParent = MainScene.Child("Imported Models", root);
        registration.PropertyGrid = PropertyGrid;

        registration.NameButton = MainScene.Button("Name", toolbar);
        registration.NameButton.gameObject.AddComponent<Tooltip>();
        registration.NameInputField = Ui<InputField>("Name Field", toolbar);
        registration.EnabledToggle = Ui<Toggle>("Enabled", toolbar);
        Ui<Text>("Label", registration.EnabledToggle.transform).text = "Enabled";

        var tools = Panel("Transform Tools", toolbar);
        registration.SelectToggle = ObjectScene.Tool("Select", tools);
        registration.MoveTrigger = ObjectScene.Tool("Move", tools);
        registration.RotateTrigger = ObjectScene.Tool("Rotate", tools);
        registration.ScaleTrigger = ObjectScene.Tool("Scale", tools);
        registration.TransformToggleGroup = tools.gameObject.AddComponent<ToggleGroup>()
            .Set("_toggles", new[] { registration.SelectToggle, registration.MoveTrigger, registration.RotateTrigger, registration.ScaleTrigger });

        registration.ModelDropdown = Ui<Dropdown>("Model", toolbar);
        registration.ModelDropdown.captionText = Ui<Text>("Label", registration.ModelDropdown.transform);
        registration.ImportFbxButton = MainScene.Button("Import FBX", toolbar);
        registration.OkButton = MainScene.Button("OK", toolbar);
        registration.CancelButton = MainScene.Button("Cancel", toolbar);

        // The selection: the box dragged over the viewport, and a row per selected marker in the property grid.
        registration.SelectionBox = Ui<Image>("Selection Box", Viewport.transform).rectTransform;
        registration.SelectionBox.gameObject.SetActive(false);
        registration.SelectedMarkerViewPrefab = ObjectScene.SelectedMarkerView(prefabs);
        registration.MarkerHoverMaterial = new Material(Shader.Find("Unlit/Color")) { name = "Marker Hover" };
        registration.MarkerSelectedMaterial = new Material(Shader.Find("Unlit/Color")) { name = "Marker Selected" };
        registration.DefaultCursor = ObjectScene.Cursor("Arrow");
        registration.AddSelectCursor = ObjectScene.Cursor("Select Add");
        registration.RemoveSelectCursor = ObjectScene.Cursor("Select Remove");
        return registration;
    }

    // The Tracked Objects menu: Add, Edit and Delete (each with a submenu of the service's objects), Clear All.
    static ObjectDetectionMenuController BuildObjectsMenu(Transform prefabs)
    {
        var menu = Panel("Tracked Objects Menu");
        menu.gameObject.SetActive(false);
        var controller = menu.gameObject.AddComponent<ObjectDetectionMenuController>();
        controller.ObjectDetectionMenuItem = MainScene.Button("Tracked Objects", menu);
        controller.ToolbarController = ObjectRegistration;
        controller.AddTrackedObjectMenuItem = MainScene.Button("Add Tracked Object", menu);
        controller.EditTrackedObjectMenuItem = MainScene.Button("Edit Tracked Object", menu);
        controller.EditTrackedObjectMenuItem.gameObject.AddComponent<EventTrigger>();
        controller.EditTrackedObjectContainer = ObjectScene.List("Objects", controller.EditTrackedObjectMenuItem.transform);
        controller.DeleteTrackedObjectMenuItem = MainScene.Button("Delete Tracked Object", menu);
        controller.DeleteTrackedObjectMenuItem.gameObject.AddComponent<EventTrigger>();
        controller.DeleteTrackedObjectContainer = ObjectScene.List("Objects", controller.DeleteTrackedObjectMenuItem.transform);
        controller.ClearAllTrackedObjectsMenuItem = MainScene.Button("Clear All Tracked Objects", menu);
        Dim(controller.AddTrackedObjectMenuItem, controller.EditTrackedObjectMenuItem, controller.DeleteTrackedObjectMenuItem, controller.ClearAllTrackedObjectsMenuItem);
        controller.MenuItemPrefab = MainScene.Button("Menu Item", Panel("Menu Item", prefabs));
        menu.gameObject.SetActive(true);
        return controller;
    }
}

// Scene-building helpers of the tracked objects.
file static class ObjectScene
{
    public static RectTransform List(string name, Transform parent)
    {
        var list = MainScene.Panel(name, parent);
        list.gameObject.AddComponent<VerticalLayoutGroup>();
        return list;
    }

    // A transform tool: its button, with a mark the group's indicator shows while the tool is on.
    public static ServiceIndicator Tool(string name, Transform parent)
    {
        var button = MainScene.Button(name, parent);
        var indicator = button.gameObject.AddComponent<ServiceIndicator>();
        indicator.ActivateWhenOn = new[] { MainScene.Ui<Image>("Selected", button.transform).gameObject };
        return indicator;
    }

    public static CursorConfig Cursor(string name) => new CursorConfig { Texture = new Texture2D(32, 32) { name = "Cursor " + name }, Hotspot = new Vector2(16, 16) };

    // A row of the selected markers: its colour, its id and position, and the deselect button shown on hover.
    public static SelectedMarkerView SelectedMarkerView(Transform prefabs)
    {
        var row = MainScene.Panel("Selected Marker", prefabs);
        var view = row.gameObject.AddComponent<SelectedMarkerView>();
        view.ColorImage = MainScene.Ui<Image>("Color", row);
        view.Label = MainScene.Ui<Text>("Label", row);
        view.DeselectButton = MainScene.Button("Deselect", row);
        row.gameObject.AddComponent<HoverHandler>().Set("rect", row);
        return view;
    }
}
