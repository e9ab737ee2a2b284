using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Battlehub.RTHandles;
using OBDALIO.GRPC.CVS;
using OBDALIO.MocapUI;
using OBDALIO.Unity.SDK;
using OMS.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static World;

// The tracked-object menu over the object detection service of the in-process emulator (with the
// registration server run locally on a discovery port of each test's own) and the panel that registers or edits
// one tracked object, in the main scene.
public class ObjectsTests : IDisposable
{
    static ObjectDetectionRegistrationToolbarController Panel => MainScene.ObjectRegistration;

    public ObjectsTests()
    {
        World.UseOwnDiscoveryPort();
    }

    // The emulator and the registration server are stopped, so that none is left for the next test's world.
    public void Dispose()
    {
        World.StopEmulator();
        World.StopServices();
    }

    static void Confirm(string caption)
    {
        var box = MainScene.MessageBoxView;
        StepUntil(() => box.gameObject.activeInHierarchy);
        Assert.Equal(caption, box.CaptionText.text);
        box.OkButton.onClick.Invoke();
        World.Step();
    }

    static void Build()
    {
        World.Reset();
        UndoManager.Clear();
        foreach (var key in new[] { KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.Escape })
        {
            MediaHost.SetKey(key, false);
        }
        MediaHost.SetMouseButton(0, false);
        MainScene.Build(new string[0]);
        // The parts that show themselves in the property grid have done so.
        World.Step(10);
    }

    static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    // Markers the cameras see now, as the consumer gets them.
    static void See(params (string id, string type, Vector3 position)[] markers)
    {
        var reply = new ObjectDetectionReply { CaptureTime = 1 };
        foreach (var (id, type, position) in markers)
        {
            reply.Markers.Add(new TrackedMarker { Id = id, Type = type, Radius = 0.02f, Position = position.ToCore() });
        }
        MainScene.ObjectDetections.OnObjectDetected(reply);
    }

    static readonly (string, string, Vector3)[] Markers =
    {
        ("1", "red", new Vector3(0, 0.5f, 0)),
        ("2", "green", new Vector3(0.3f, 0.5f, 0)),
        ("3", "blue", new Vector3(0, 0.8f, 0)),
        ("4", "red", new Vector3(-2f, 0.5f, 0)),
    };

    static ObjectDetectionConsumer.TrackedInstance Marker(string id) => MainScene.ObjectDetections.TrackedMarkers.Single(m => m.Id == id);

    // The mouse over a world point of the 3D viewport, which the main camera renders.
    static void MouseAt(Vector3 world, bool pressed)
    {
        var corners = new Vector3[4];
        MainScene.Viewport.rectTransform.GetWorldCorners(corners);
        MediaHost.SetMousePosition(corners[0] + MainScene.MainCamera.WorldToScreenPoint(world));
        MediaHost.SetMouseButton(0, pressed);
        World.Step();
    }

    static void Open(ObjectDetectionRegistrationToolbarController.Modes mode, TrackedObjectDefinition definition)
    {
        Panel.Mode = mode;
        Panel.TrackedObjectDefinition = definition;
        Panel.enabled = true;
        World.Step();
    }

    static GameObject Model => Panel.transform.Cast<Transform>().Single().gameObject;

    static string[] SelectedRows => MainScene.PropertyGrid.Content.GetComponentsInChildren<SelectedMarkerView>().Select(v => v.Label.text).ToArray();

    // Register or edit one tracked object.
    [Fact]
    public void ANewObjectGetsItsNameModelPlaceAndMarkers()
    {
        Build();
        See(Markers);
        TrackedObjectDefinition value = null;
        Panel.OnEndEdit.AddListener(() => value = Panel.GetValue());
        Open(ObjectDetectionRegistrationToolbarController.Modes.Add, new TrackedObjectDefinition { Name = "Untitled", ModelName = "Torch", Enabled = true });
        Assert.True(Panel.Toolbar.gameObject.activeSelf);
        Assert.Equal("Torch(Clone)", Model.name);
        Assert.False(Panel.OkButton.interactable);

        Panel.NameInputField.text = "Racket";
        Panel.NameInputField.onEndEdit.Invoke("Racket");
        Assert.Equal("Racket", Panel.NameButton.GetComponentInChildren<Text>().text);
        Panel.EnabledToggle.isOn = false;
        Panel.ModelDropdown.value = 1;
        World.Step();
        Assert.Equal("guitar(Clone)", Model.name);

        // W picks the move tool; its handle moves the model, and the grid shows the new place.
        Cvs.Press(KeyCode.W);
        var handle = Model.GetComponent<PositionHandle>();
        Assert.True(handle.enabled && !Model.GetComponent<RotationHandle>().enabled);
        handle.HostBeginDrag(EHitTest.X);
        handle.HostDragBy(new Vector3(0.1f, 0, 0));
        handle.HostEndDrag();
        Near(new Vector3(0.1f, 0, 0), Model.transform.position);

        // Q picks the select tool; a box dragged over the three markers near the middle selects them.
        Cvs.Press(KeyCode.Q);
        MouseAt(new Vector3(-0.2f, 0.3f, 0), true);
        MouseAt(new Vector3(0.5f, 1f, 0), true);
        MouseAt(new Vector3(0.5f, 1f, 0), false);
        Assert.Equal(3, SelectedRows.Length);
        Assert.Contains("2: (0.30, 0.50, 0.00)", SelectedRows);
        Assert.True(Panel.OkButton.interactable);

        // OK ends the edit, and the menu sends the new object to the service, which is not online here.
        Panel.OkButton.onClick.Invoke();
        Assert.False(Panel.enabled);
        Assert.Equal("Racket", value.Name);
        Assert.Equal("guitar", value.ModelName);
        Assert.False(value.Enabled);
        // The markers are kept relative to the model.
        Assert.Equal(new[] { "blue", "green", "red" }, value.Markers.Select(m => m.Type).OrderBy(t => t));
        Near(new Vector3(0.2f, 0.5f, 0), value.Markers.Single(m => m.Type == "green").Position.ToUnity());
        World.Step();
        Assert.Equal(new[] { "ObjectDetectionClient: 6DofService is not online." }, World.Errors);
    }

    [Fact]
    public void TheMarkersAreKeptRelativeToTheModelWhoseMoveWasUndone()
    {
        Build();
        See(Markers);
        TrackedObjectDefinition value = null;
        Panel.OnEndEdit.AddListener(() => value = Panel.GetValue());
        Open(ObjectDetectionRegistrationToolbarController.Modes.Add, new TrackedObjectDefinition { Name = "Untitled", ModelName = "Torch", Enabled = true });
        Cvs.Press(KeyCode.W);
        var handle = Model.GetComponent<PositionHandle>();
        handle.HostBeginDrag(EHitTest.X);
        handle.HostDragBy(new Vector3(0.1f, 0, 0));
        handle.HostEndDrag();
        UndoManager.Undo();
        Near(Vector3.zero, Model.transform.position);

        Cvs.Press(KeyCode.Q);
        MouseAt(new Vector3(-0.2f, 0.3f, 0), true);
        MouseAt(new Vector3(0.5f, 1f, 0), true);
        MouseAt(new Vector3(0.5f, 1f, 0), false);
        Panel.OkButton.onClick.Invoke();
        Near(new Vector3(0.3f, 0.5f, 0), value.Markers.Single(m => m.Type == "green").Position.ToUnity());
    }

    [Fact]
    public void AClickSelectsOneMarkerCtrlClickDeselectsItAndOkNeedsThree()
    {
        Build();
        See(Markers);
        Open(ObjectDetectionRegistrationToolbarController.Modes.Add, new TrackedObjectDefinition { Name = "Untitled", ModelName = "Torch" });

        void Click(string id)
        {
            MouseAt(Marker(id).transform.position, true);
            MouseAt(Marker(id).transform.position, false);
        }

        foreach (var id in new[] { "1", "2", "4" })
        {
            Click(id);
        }
        Assert.Equal(3, SelectedRows.Length);
        Assert.True(Panel.OkButton.interactable);
        Assert.Contains(Panel.MarkerSelectedMaterial, Marker("4").Renderer.sharedMaterials);

        // A second click on a selected marker only warns.
        Click("4");
        Assert.Equal(3, SelectedRows.Length);

        MediaHost.SetKey(KeyCode.LeftControl, true);
        Click("4");
        MediaHost.SetKey(KeyCode.LeftControl, false);
        World.Step();
        Assert.Equal(2, SelectedRows.Length);
        Assert.False(Panel.OkButton.interactable);
        Assert.DoesNotContain(Panel.MarkerSelectedMaterial, Marker("4").Renderer.sharedMaterials);

        // Undo brings the marker back; Escape held while dragging cancels the box.
        UndoManager.Undo();
        World.Step();
        Assert.Equal(3, SelectedRows.Length);
        MouseAt(new Vector3(-0.2f, 0.3f, 0), true);
        MediaHost.SetKey(KeyCode.Escape, true);
        MouseAt(new Vector3(0.5f, 1f, 0), true);
        MediaHost.SetKey(KeyCode.Escape, false);
        MouseAt(new Vector3(0.5f, 1f, 0), false);
        Assert.False(Panel.SelectionBox.gameObject.activeSelf);
        Assert.Equal(3, SelectedRows.Length);

        // Closing the panel takes the model and the marks away and gives the grid its items back.
        Panel.enabled = false;
        World.Step();
        Assert.Empty(Panel.transform.Cast<Transform>());
        Assert.DoesNotContain(Panel.MarkerSelectedMaterial, Marker("1").Renderer.sharedMaterials);
        Assert.Contains(MainScene.ViewportCamera, MainScene.PropertyGrid.Items);
        Assert.False(Panel.Toolbar.gameObject.activeSelf);
    }

    [Fact]
    public void EditingKeepsTheNameAndFindsTheModelByNameElseTakesTheFirst()
    {
        Build();
        var definition = new TrackedObjectDefinition { Name = "Shield", ModelName = "Shield", Enabled = true };
        definition.Markers.Add(new MarkerInfo { Position = new Vector3(0.1f, 0, 0).ToCore(), Type = "red" });
        Open(ObjectDetectionRegistrationToolbarController.Modes.Edit, definition);
        Assert.False(Panel.NameButton.interactable);
        Assert.False(Panel.SelectToggle.gameObject.activeSelf);
        Assert.Equal("Shield(Clone)", Model.name);
        Assert.Equal(new[] { "(0.10, 0.00, 0.00)" }, SelectedRows);
        var value = Panel.GetValue();
        Assert.Equal("Shield", value.Name);
        Near(new Vector3(0.1f, 0, 0), value.Markers.Single().Position.ToUnity());
        Takes.NoErrors();

        Panel.enabled = false;
        Open(ObjectDetectionRegistrationToolbarController.Modes.Edit, new TrackedObjectDefinition { Name = "Bat", ModelName = "Bat" });
        Assert.Equal("Torch(Clone)", Model.name);
        Assert.Contains(World.Errors, e => e.Contains("Could not find model name: Bat"));
    }

    // The objects the emulator's object detection service holds.
    static TrackedObjectDefinition[] ServiceObjects() =>
        ServiceManager.FindComponentByService("6DofService").CreateClient<ObjectDetectionService.ObjectDetectionServiceClient>()
            .GetObjects(new OBDALIO.Core.Empty()).Objects.ToArray();

    static string[] ServiceNames() => ServiceObjects().Select(o => o.Name).OrderBy(n => n).ToArray();

    // Opens the menu and waits for its Edit submenu to list the service's objects.
    static string[] OpenMenu(int count)
    {
        var menu = MainScene.ObjectsMenu;
        menu.ObjectDetectionMenuItem.onClick.Invoke();
        StepUntil(() => menu.EditTrackedObjectContainer.Cast<Transform>().Count(t => t.gameObject.activeSelf) == count && !menu.EditTrackedObjectContainer.Cast<Transform>().Any(t => !t));
        World.Step();
        return menu.EditTrackedObjectContainer.Cast<Transform>().Select(t => t.name).ToArray();
    }

    static Button Item(RectTransform container, string name) => container.Find(name).GetComponent<Button>();

    // The tracked-object menu.
    [Fact]
    public void TheMenuAddsEditsDeletesAndClearsTheServicesObjectsUndoably()
    {
        Build();
        var menu = MainScene.ObjectsMenu;

        // With no service every item is off.
        menu.ObjectDetectionMenuItem.onClick.Invoke();
        World.Step();
        Assert.False(menu.AddTrackedObjectMenuItem.interactable || menu.EditTrackedObjectMenuItem.interactable || menu.ClearAllTrackedObjectsMenuItem.interactable);

        // The emulator, run from the services bar, serves its three objects and shows its registration markers.
        MainScene.ServicesBar.GetComponent<EmulatorSettings>().EmulateObjectDetectionRegistration = true;
        World.DoubleClick(MainScene.ServicesBar.CvsIndicator);
        Confirm("Run Local CVS");
        StepUntil(() => ServiceManager.FindComponentByService("6DofService") != null);
        Assert.Equal(new[] { "Edit EmulatorItem0", "Edit EmulatorItem1", "Edit EmulatorItem2" }, OpenMenu(3));
        Assert.True(menu.AddTrackedObjectMenuItem.interactable && menu.DeleteTrackedObjectMenuItem.interactable);
        Assert.Equal(3, menu.DeleteTrackedObjectContainer.childCount);

        // Add: the panel opens on an untitled object of the first model; four markers boxed, OK sends it.
        StepUntil(() => MainScene.ObjectDetections.TrackedMarkers.Count() == 4);
        menu.AddTrackedObjectMenuItem.onClick.Invoke();
        World.Step();
        Assert.Equal(ObjectDetectionRegistrationToolbarController.Modes.Add, Panel.Mode);
        Assert.Equal("Untitled", Panel.NameInputField.text);
        MouseAt(new Vector3(-0.5f, -0.3f, 0), true);
        MouseAt(new Vector3(0.5f, 0.3f, 0), true);
        MouseAt(new Vector3(0.5f, 0.3f, 0), false);
        Panel.OkButton.onClick.Invoke();
        StepUntil(() => ServiceNames().Contains("Untitled"));
        var added = ServiceObjects().Single(o => o.Name == "Untitled");
        Assert.Equal("Torch", added.ModelName);
        Assert.Equal(4, added.Markers.Count);
        Assert.False(Panel.enabled);

        // Edit: the object's panel opens in edit mode; switched off, OK updates it on the service.
        OpenMenu(4);
        Item(menu.EditTrackedObjectContainer, "Edit Untitled").onClick.Invoke();
        World.Step();
        Assert.Equal(ObjectDetectionRegistrationToolbarController.Modes.Edit, Panel.Mode);
        menu.ObjectDetectionMenuItem.onClick.Invoke();
        World.Step();
        Assert.False(menu.AddTrackedObjectMenuItem.interactable || menu.EditTrackedObjectMenuItem.interactable);
        Panel.EnabledToggle.isOn = false;
        Panel.OkButton.onClick.Invoke();
        StepUntil(() => !ServiceObjects().Single(o => o.Name == "Untitled").Enabled);
        Assert.Equal(4, ServiceObjects().Single(o => o.Name == "Untitled").Markers.Count);

        // Delete, confirmed, and undone.
        OpenMenu(4);
        Item(menu.DeleteTrackedObjectContainer, "Delete EmulatorItem0").onClick.Invoke();
        Confirm("Delete EmulatorItem0");
        StepUntil(() => !ServiceNames().Contains("EmulatorItem0"));
        Assert.Equal("Delete EmulatorItem0", UndoManager.LastUndoName);
        UndoManager.Undo();
        StepUntil(() => ServiceNames().Contains("EmulatorItem0"));

        // Clear, confirmed: the submenus stay off while the service has no object; undo puts all four back.
        menu.ClearAllTrackedObjectsMenuItem.onClick.Invoke();
        Confirm("Clear Tracked Objects");
        StepUntil(() => ServiceObjects().Length == 0);
        menu.ObjectDetectionMenuItem.onClick.Invoke();
        World.Step(3);
        Assert.True(menu.AddTrackedObjectMenuItem.interactable);
        Assert.False(menu.EditTrackedObjectMenuItem.interactable || menu.DeleteTrackedObjectMenuItem.interactable);
        UndoManager.Undo();
        StepUntil(() => ServiceObjects().Length == 4);
        Assert.Equal(new[] { "EmulatorItem0", "EmulatorItem1", "EmulatorItem2", "Untitled" }, ServiceNames());
        // The emulator names four cameras but sends its markers with no rays, which the ray view reports once.
        Assert.All(World.Errors, e => Assert.StartsWith("MarkerVisualizationController: Rays and cameras count mismatch", e));
    }
}
