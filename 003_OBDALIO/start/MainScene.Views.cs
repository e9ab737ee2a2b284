using System;
using System.Reflection;
using OBDALIO.MocapUI;
using OBDALIO.MocapUI.Views;
using OBDALIO.Mocap;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PG = OBDALIO.PropertyGrid;

// The views: the screen layout (workspace, inspector, splitters, tabs, viewport layouts), the 3D viewport
// and its orbit camera, the property grid with its row prefabs, and the frame-rate overlay.
public static partial class MainScene
{
    /// <summary>The orbit camera of the 3D viewport (on the main camera).</summary>
    public static FreeCameraView ViewportCamera { get; private set; }

    /// <summary>The 3D viewport: the main camera renders into its texture.</summary>
    public static RawImage Viewport { get; private set; }

    /// <summary>The inspector's property grid; parts add the components it shows to its Components before Start.</summary>
    public static PG.PropertyGrid PropertyGrid { get; private set; }

    /// <summary>Panels that later parts fill: camera feeds beside the viewport, the curve graph layout, the timeline, the presets tab.</summary>
    public static RectTransform FeedPanel { get; private set; }
    public static RectTransform GraphPanel { get; private set; }
    public static RectTransform TimelinePanel { get; private set; }
    public static RectTransform PresetsPanel { get; private set; }

    static partial void BuildViews()
    {
        BuildViewportCamera();

        // Built inactive and woken at once, as a loaded scene is, so that each Awake finds its fields set.
        var main = MainScene.Stretch(Panel("Main"), 0, 0, 1, 1);
        main.gameObject.SetActive(false);

        var workspace = MainScene.Stretch(Panel("Workspace", main), 0, 0, 0.75f, 1);
        var splitter = MainScene.Stretch(Panel("Splitter", main), 0.75f, 0, 0.75f, 1);
        splitter.sizeDelta = new Vector2(6, 0);
        var inspector = MainScene.Stretch(Panel("Inspector", main), 0.75f, 0, 1, 1);
        var split = splitter.gameObject.AddComponent<SplitterControllerUI>();
        split.panel1 = workspace;
        split.panel2 = inspector;
        split.parent = main;
        split.Cursor = ViewScene.CursorImage("ResizeHorizontal");
        split.DefaultCursor = ViewScene.CursorImage("Arrow");

        var (stage, timelineSplitter) = BuildWorkspace(workspace);
        var viewsSplitter = BuildStage(stage);
        BuildInspector(inspector);

        // Shortcuts that fold the side panels: F3 the camera feeds, F4 the timeline.
        main.gameObject.AddComponent<KeyboardEventTrigger>().Events = new[]
        {
            ViewScene.Key(KeyCode.F3, viewsSplitter.ToggleSecondChild),
            ViewScene.Key(KeyCode.F4, timelineSplitter.ToggleSecondChild),
        };

        // The frame-rate overlay, a panel dragged within the canvas; it hides while the graph layout is shown.
        var stats = Panel("Stats");
        stats.anchorMin = stats.anchorMax = stats.pivot = new Vector2(0, 1);
        stats.sizeDelta = new Vector2(120, 30);
        stats.anchoredPosition = new Vector2(10, -40);
        stats.gameObject.AddComponent<Image>();
        stats.gameObject.AddComponent<DraggableUI>();
        stats.gameObject.AddComponent<CursorHoverHandler>()
            .Set("_hoverCursor", ViewScene.HoverCursor("Move"))
            .Set("_defaultCursor", ViewScene.HoverCursor("Arrow"));
        var fps = Ui<Text>("FPS", stats);
        MainScene.Stretch(fps.rectTransform, 0, 0, 1, 1);
        stats.gameObject.AddComponent<FrameRateView>().FrameRateLabel = fps;
        GraphPanel.gameObject.AddComponent<DisableOnEnable>().DisableOnEnabled = new[] { stats.gameObject };

        main.gameObject.SetActive(true);
    }

    static void BuildViewportCamera()
    {
        var camera = MainCamera.transform;
        camera.position = new Vector3(0, 2.5f, -6);
        camera.LookAt(Vector3.zero);
        ViewportCamera = camera.gameObject.AddComponent<FreeCameraView>();
        ViewportCamera.DefaultCursor = ViewScene.CursorImage("Arrow");
        ViewportCamera.TrackCursor = ViewScene.CursorImage("Track");
        ViewportCamera.DollyCursor = ViewScene.CursorImage("Dolly");
        ViewportCamera.TumbleCursor = ViewScene.CursorImage("Tumble");

        var filter = camera.gameObject.AddComponent<ColorBlindFilter>();
        filter.daltonizationMaterial = new Material(Shader.Find("Hidden/Daltonization")) { name = "Daltonization" };

        // A second camera draws the overlays into whatever texture the viewport camera renders to.
        var overlay = new GameObject("Overlay Camera");
        overlay.transform.SetParent(camera, false);
        overlay.AddComponent<CameraTargetTextureConstraint>().SourceCamera = MainCamera;
    }

    // The stage above the timeline, split by a draggable line.
    static (RectTransform stage, VerticalLayoutSplitter splitter) BuildWorkspace(RectTransform workspace)
    {
        var stage = MainScene.Stretch(Panel("Stage", workspace), 0, 0.2f, 1, 1);
        TimelinePanel = MainScene.Stretch(Panel("Timeline", workspace), 0, 0, 1, 0.2f);
        stage.gameObject.AddComponent<LayoutElement>().flexibleHeight = 80;
        TimelinePanel.gameObject.AddComponent<LayoutElement>().flexibleHeight = 20;
        workspace.gameObject.AddComponent<VerticalLayoutGroup>();
        var splitter = workspace.gameObject.AddComponent<VerticalLayoutSplitter>()
            .Set("_firstChild", stage)
            .Set("_secondChild", TimelinePanel)
            .Set("_hoverCursor", ViewScene.HoverCursor("ResizeVertical"))
            .Set("_defaultCursor", ViewScene.HoverCursor("Arrow"));
        return (stage, splitter);
    }

    // The layouts of the stage: the 3D viewport beside the camera feeds (Alt+1), or the curve graph (Alt+2).
    static HorizontalLayoutSplitter BuildStage(RectTransform stage)
    {
        var bar = MainScene.Stretch(Panel("Layout Bar", stage), 0, 0.95f, 1, 1);
        var views = MainScene.Stretch(Panel("Views", stage), 0, 0, 1, 0.95f);
        GraphPanel = MainScene.Stretch(Panel("Graph", stage), 0, 0, 1, 0.95f);

        Viewport = Ui<RawImage>("Viewport", views);
        MainScene.Stretch(Viewport.rectTransform, 0, 0, 0.7f, 1);
        FeedPanel = MainScene.Stretch(Panel("Camera Feeds", views), 0.7f, 0, 1, 1);
        Viewport.gameObject.AddComponent<LayoutElement>().flexibleWidth = 70;
        FeedPanel.gameObject.AddComponent<LayoutElement>().flexibleWidth = 30;
        views.gameObject.AddComponent<HorizontalLayoutGroup>();
        var resizer = Viewport.gameObject.AddComponent<ViewportResolutionResizer>();
        resizer.Camera = MainCamera;
        resizer.Viewport = Viewport;
        var splitter = views.gameObject.AddComponent<HorizontalLayoutSplitter>()
            .Set("_firstChild", Viewport.rectTransform)
            .Set("_secondChild", FeedPanel)
            .Set("_hoverCursor", ViewScene.HoverCursor("ResizeHorizontal"))
            .Set("_defaultCursor", ViewScene.HoverCursor("Arrow"));

        stage.gameObject.AddComponent<ViewportController>().ViewportShortcuts = new[]
        {
            ViewScene.Layout("3D", KeyCode.Alpha1, bar, 0, views.gameObject),
            ViewScene.Layout("Graph", KeyCode.Alpha2, bar, 1, GraphPanel.gameObject),
        };
        return splitter;
    }

    // The inspector: a tab for the property grid and one for its presets.
    static void BuildInspector(RectTransform inspector)
    {
        var bar = MainScene.Stretch(Panel("Tab Bar", inspector), 0, 0.95f, 1, 1);
        var properties = MainScene.Stretch(Panel("Properties", inspector), 0, 0, 1, 0.95f);
        PresetsPanel = MainScene.Stretch(Panel("Presets", inspector), 0, 0, 1, 0.95f);
        var tabs = new[] { ViewScene.TabButton("Properties", bar, 0), ViewScene.TabButton("Presets", bar, 1) };
        inspector.gameObject.AddComponent<TabController>()
            .Set("_tabButtons", tabs)
            .Set("_tabPanels", new[] { properties.gameObject, PresetsPanel.gameObject });

        // The search field: a clear button while there is a term, the search icon while there is none.
        var search = MainScene.Stretch(Panel("Search", properties), 0, 0.93f, 1, 1);
        var field = search.gameObject.AddComponent<InputField>();
        var searchBar = search.gameObject.AddComponent<SearchBar>();
        searchBar.InputField = field;
        searchBar.ClearButton = Ui<Button>("Clear", search);
        searchBar.SearchIcon = Ui<Image>("Search Icon", search);
        search.gameObject.AddComponent<InputFieldExt>();
        inspector.gameObject.AddComponent<TabNavigator>().Selectables = new Selectable[] { field, tabs[0], tabs[1] };

        var scroll = MainScene.Stretch(Panel("Scroll View", properties), 0, 0, 1, 0.93f);
        var scrollRect = scroll.gameObject.AddComponent<ScrollRect>();
        scrollRect.viewport = MainScene.Stretch(Panel("Viewport", scroll), 0, 0, 1, 1);
        scrollRect.content = MainScene.Stretch(Panel("Content", scrollRect.viewport), 0, 1, 1, 1);
        scrollRect.content.pivot = new Vector2(0.5f, 1);
        scrollRect.content.gameObject.AddComponent<VerticalLayoutGroup>();

        PropertyGrid = properties.gameObject.AddComponent<PG.PropertyGrid>();
        PropertyGrid.Content = scrollRect.content;
        PropertyGrid.SearchBar = field;
        PropertyGrid.CategoryPrefab = ViewScene.CategoryPrefab();
        PropertyGrid.StringField = ViewScene.Row<PG.StringPropertyInfoUI>("String Field", typeof(InputField));
        PropertyGrid.IntField = PropertyGrid.FloatField = PropertyGrid.DoubleField = PropertyGrid.StringField;
        PropertyGrid.BoolField = ViewScene.Row<PG.BoolPropertyInfoUI>("Bool Field", typeof(Toggle));
        PropertyGrid.EnumField = ViewScene.Row<PG.EnumPropertyInfoUI>("Enum Field", typeof(Dropdown));
        PropertyGrid.ColorField = ViewScene.Row<PG.ColorPropertyInfoUI>("Color Field", typeof(InputField));
        PropertyGrid.Vector3Field = ViewScene.Row<PG.Vector3ProeprtyInfoUI>("Vector3 Field", null, "X", "Y", "Z");
        PropertyGrid.BoundsField = ViewScene.Row<PG.BoundsProeprtyInfoUI>("Bounds Field", null, "Center X", "Center Y", "Center Z", "Size X", "Size Y", "Size Z");
        PropertyGrid.Components = new Component[] { ViewportCamera };
    }
}

// Scene-building helpers of the views.
file static class ViewScene
{
    // A placeholder cursor image.
    public static Texture2D CursorImage(string name) => new Texture2D(32, 32) { name = "Cursor " + name };

    public static CursorConfig HoverCursor(string name) => new CursorConfig { Texture = CursorImage(name), Hotspot = new Vector2(16, 16) };

    public static KeyboardEventTrigger.KeyboardEvent Key(KeyCode key, UnityAction action)
    {
        var e = new KeyboardEventTrigger.KeyboardEvent { Keys = new[] { key }, OnTriggered = new UnityEvent() };
        e.OnTriggered.AddListener(action);
        return e;
    }

    // A button in a bar, with a "Selected" mark that its indicator shows while it is on.
    public static Button TabButton(string name, RectTransform bar, int index)
    {
        var button = MainScene.Ui<Button>(name, bar);
        MainScene.Stretch(button.GetComponent<RectTransform>(), index * 0.2f, 0, index * 0.2f + 0.2f, 1);
        button.gameObject.AddComponent<Image>();
        MainScene.Ui<Text>("Label", button.transform).text = name;
        var selected = MainScene.Ui<Image>("Selected", button.transform).gameObject;
        button.gameObject.AddComponent<ServiceIndicator>().ActivateWhenOn = new[] { selected };
        return button;
    }

    // A viewport layout: its button (dimmed while not interactable) and Alt+key show the given items.
    public static ViewportController.ViewportShortcut Layout(string name, KeyCode key, RectTransform bar, int index, params GameObject[] items)
    {
        var button = TabButton(name, bar, index);
        MainScene.Dim(button);
        return new ViewportController.ViewportShortcut { KeyCodes = new[] { key }, IsAlt = true, ViewportItems = items, Buttons = new[] { button } };
    }


    public static PG.PropertyGridCategory CategoryPrefab()
    {
        var prefab = MainScene.Prefab("Category");
        var header = MainScene.Ui<Button>("Header", prefab);
        var content = MainScene.Panel("Content", prefab);
        content.gameObject.AddComponent<VerticalLayoutGroup>();
        return prefab.gameObject.AddComponent<PG.PropertyGridCategory>()
            .Set("_titleText", MainScene.Ui<Text>("Title", header.transform))
            .Set("_collapseExpandIcon", MainScene.Ui<Image>("Icon", header.transform))
            .Set("_toggleButton", header)
            .Set("Content", content);
    }

    // A property row: the name label and an input of the given type, or a group of named input fields.
    public static T Row<T>(string name, Type input, params string[] inputFields) where T : PG.PropertyInfoUI
    {
        var prefab = MainScene.Prefab(name);
        var row = prefab.gameObject.AddComponent<T>();
        row.PropertyNameText = MainScene.Ui<Text>("Name", prefab);
        row.InputField = MainScene.Panel("Input", prefab);
        if (input != null)
        {
            row.InputField.gameObject.AddComponent(input);
        }
        if (inputFields.Length > 0)
        {
            row.Set("_inputs", Array.ConvertAll(inputFields, n => MainScene.Ui<InputField>(n, row.InputField)));
        }
        return row;
    }
}
