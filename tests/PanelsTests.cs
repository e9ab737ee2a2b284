using System.Linq;
using System.Reflection;
using Battlehub.RTHandles;
using Battlehub.UIControls.DockPanels;
using OBDALIO.GRPC.CVS;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Panel resize, split, dock and drag, and the colour-blind filter, in the main scene, whose
// canvas covers the default 1920x1080 screen.
public class PanelsTests
{
    static void Build()
    {
        World.Reset();
        MediaHost.SetMouseButton(0, false);
        MediaHost.SetMousePosition(Vector3.zero);
        MainScene.Build(new string[0]);
        World.Step(3);
    }

    static RectTransform Find(string path) => (RectTransform)MainScene.Canvas.transform.Find(path);

    static PointerEventData Pointer(float x, float y) => new PointerEventData(EventSystem.current) { position = new Vector2(x, y) };

    static void Mouse(float x, float y, bool pressed)
    {
        MediaHost.SetMousePosition(new Vector3(x, y, 0));
        MediaHost.SetMouseButton(0, pressed);
        World.Step();
    }

    static string CursorName => MediaHost.CursorTexture?.name;

    [Fact]
    public void PanelsResizeFoldDragAndDock()
    {
        Build();

        // The splitter beside the inspector moves the edge the workspace and the inspector share, never
        // closer than a tenth to the side; its cursor shows while it is hovered or dragged.
        var splitter = Find("Main/Splitter").gameObject;
        var workspace = Find("Main/Workspace");
        var inspector = Find("Main/Inspector");
        ExecuteEvents.Execute(splitter, Pointer(1440, 500), ExecuteEvents.pointerEnterHandler);
        Assert.Equal("Cursor ResizeHorizontal", CursorName);
        ExecuteEvents.Execute(splitter, Pointer(1440, 500), ExecuteEvents.beginDragHandler);
        ExecuteEvents.Execute(splitter, Pointer(960, 500), ExecuteEvents.dragHandler);
        Assert.Equal(0.5f, workspace.anchorMax.x, 4);
        Assert.Equal(0.5f, inspector.anchorMin.x, 4);
        ExecuteEvents.Execute(splitter, Pointer(1919, 500), ExecuteEvents.dragHandler);
        Assert.Equal(0.9f, workspace.anchorMax.x, 4);
        ExecuteEvents.Execute(splitter, Pointer(1919, 500), ExecuteEvents.pointerExitHandler);
        Assert.Equal("Cursor ResizeHorizontal", CursorName);
        ExecuteEvents.Execute(splitter, Pointer(1919, 500), ExecuteEvents.endDragHandler);
        Assert.Equal("Cursor Arrow", CursorName);
        ExecuteEvents.Execute(splitter, Pointer(1440, 500), ExecuteEvents.dragHandler);

        // The line between the 3D viewport (70%) and the camera feeds, at x 1008 of the 1440-wide views, is
        // grabbed and dragged to the middle.
        var viewport = MainScene.Viewport.GetComponent<LayoutElement>();
        var feeds = MainScene.FeedPanel.GetComponent<LayoutElement>();
        Mouse(1008, 600, false);
        Assert.Equal("Cursor ResizeHorizontal", CursorName);
        Mouse(1008, 600, true);
        Mouse(720, 600, true);
        Mouse(720, 600, false);
        Assert.Equal(50f, viewport.flexibleWidth, 3);
        Assert.Equal(50f, feeds.flexibleWidth, 3);
        Assert.Equal(720f, MainScene.Viewport.rectTransform.rect.width, 3);

        // The line above the timeline (20% of the 1080-high workspace) is dragged up to 30%.
        Mouse(500, 216, false);
        Mouse(500, 216, true);
        Mouse(500, 324, true);
        Mouse(500, 324, false);
        Assert.Equal(324f, MainScene.TimelinePanel.rect.height, 3);

        // F3 folds the camera feeds away and brings them back at their last width.
        MediaHost.SetKey(KeyCode.F3, true);
        World.Step();
        MediaHost.SetKey(KeyCode.F3, false);
        World.Step(20);
        Assert.False(MainScene.FeedPanel.gameObject.activeSelf);
        Assert.Equal(0f, feeds.flexibleWidth);
        MediaHost.SetKey(KeyCode.F3, true);
        World.Step();
        MediaHost.SetKey(KeyCode.F3, false);
        World.Step(20);
        Assert.True(MainScene.FeedPanel.gameObject.activeSelf);
        Assert.Equal(50f, feeds.flexibleWidth, 3);

        // The frame-rate overlay follows the pointer and stays inside the canvas.
        var stats = Find("Stats");
        ExecuteEvents.Execute(stats.gameObject, Pointer(50, 1050), ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(stats.gameObject, Pointer(150, 1000), ExecuteEvents.dragHandler);
        Assert.Equal(new Vector2(110, -90), stats.anchoredPosition);
        ExecuteEvents.Execute(stats.gameObject, Pointer(-500, 2000), ExecuteEvents.dragHandler);
        Assert.Equal(new Vector2(0, 0), stats.anchoredPosition);
        ExecuteEvents.Execute(stats.gameObject, Pointer(5000, -5000), ExecuteEvents.dragHandler);
        Assert.Equal(new Vector2(1800, -1050), stats.anchoredPosition);

        // The tracked-object panel docks beside the viewport, in a region of its own, the first time it
        // shows, and the runtime handles get their settings.
        var registration = MainScene.ObjectRegistration;
        Assert.Empty(MainScene.DockPanel.RootRegion.Children);
        registration.TrackedObjectDefinition = new TrackedObjectDefinition { Name = "Box", Enabled = true };
        registration.enabled = true;
        World.Step(2);
        var region = MainScene.DockPanel.RootRegion.Children.Single();
        Assert.Equal(RegionSplitType.Left, region.SplitType);
        Assert.Equal(0.3f, region.FlexibleSize);
        Assert.Equal("Tracked Object", region.Tabs.Single().Header);
        Assert.Same(registration.Toolbar, region.Tabs.Single().Content);
        Assert.NotNull(Object.FindObjectOfType<RuntimeHandlesComponent>());
        registration.enabled = false;
        registration.enabled = true;
        World.Step();
        Assert.Single(MainScene.DockPanel.RootRegion.Children);
        Takes.NoErrors();
    }

    [Fact]
    public void TheColourBlindFilterBlitsEachFrameThroughItsMaterial()
    {
        Build();
        var filter = MainScene.MainCamera.GetComponent<ColorBlindFilter>();
        Assert.True(filter.enabled);
        Assert.Equal("Hidden/Daltonization", filter.daltonizationMaterial.shader.name);

        // The stand-in's renderer draws nothing, so the camera's image is what the viewport's texture holds; each
        // frame the filter blits it back into that texture through its material (no shader runs), a new copy.
        var target = MainScene.MainCamera.targetTexture;
        var image = new Texture2D(4, 2);
        image.SetPixel(1, 1, Color.red);
        image.Apply();
        Graphics.Blit(image, target);
        var drawn = Pixels(target);
        World.Step();
        Assert.NotSame(drawn, Pixels(target));
        Assert.Equal(drawn, Pixels(target));
        Takes.NoErrors();
    }

    static byte[] Pixels(Texture texture) => (byte[])typeof(Texture).GetField("Pixels", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(texture);
}
