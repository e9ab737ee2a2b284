/*
 * Tests for the mocap UI's small editor tools, each run in a freshly reset simulated world driven
 * one frame at a time through World.Step. Keys and axes are set through MediaHost. Clicks and
 * pointer presses are sent straight to components through ExecuteEvents. Private fields are set by
 * reflection where a component has no public setter. Most tests call Fresh first, so no key,
 * selection or undo entry carries over from an earlier test.
 */
using System;
using System.Reflection;
using OBDALIO.MocapUI;
using OBDALIO.MocapUI.Views;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Undo and redo, viewport layouts and tabs, keyboard and input-field utilities, the floor grid and ruler,
// frame rate and time scale, and the slider/input pair SliderInput.
public class UiUtilitiesTests
{
    // A fresh world with an event system, nothing pressed and an empty undo stack.
    static void Fresh()
    {
        World.Reset();
        // Releases every key code so that no key held at the end of an earlier test counts as
        // pressed here.
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
        {
            MediaHost.SetKey(key, false);
        }
        // One frame after the releases lets them register before the test presses anything.
        World.Step();
        UndoManager.Clear();
        // The event system is made after the reset so that EventSystem.current, which the
        // selection and click helpers use, refers to this one.
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    // Presses the keys in one frame, then lets them go last first, a frame each, as fingers do on a chord.
    static void Press(params KeyCode[] keys)
    {
        // Every key goes down in the same frame, so the last key counts as pressed while the
        // earlier ones, usually modifiers, are already held.
        foreach (var key in keys) MediaHost.SetKey(key, true);
        World.Step();
        // Walking backwards lifts the final key first and the modifiers last, with a frame between
        // each release.
        for (int i = keys.Length - 1; i >= 0; i--)
        {
            MediaHost.SetKey(keys[i], false);
            World.Step();
        }
    }

    static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        // The RectTransform is added first so the UI component sits on a rect, and passing false
        // to SetParent keeps local values rather than world position when a parent is given.
        go.AddComponent<RectTransform>().SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The click goes straight to the target's handlers, with no raycast, so the target needs no
    /// canvas or position on screen.
    /// </summary>
    static void Click(Component target) =>
        ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

    /// <summary>
    /// GetField returns null for a missing or renamed field, so a wrong name fails here with a
    /// NullReferenceException.
    /// </summary>
    static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    // ---- undo and redo ----

    [Fact]
    public void CtrlZUndoesAndCtrlShiftZRedoes()
    {
        Fresh();
        new GameObject("Undo").AddComponent<UndoController>();
        var box = new GameObject("Box").transform;
        // Execute runs the do action at once, which the next assertion checks before any undo.
        UndoManager.Execute("Move Box", () => box.position = Vector3.one, () => box.position = Vector3.zero);
        Assert.Equal(Vector3.one, box.position);

        Press(KeyCode.LeftControl, KeyCode.Z);
        Assert.Equal(Vector3.zero, box.position);
        Assert.Equal("Move Box", UndoManager.LastRedoName);

        // Right Control with Shift is accepted for redo, not only the left key.
        Press(KeyCode.RightControl, KeyCode.LeftShift, KeyCode.Z);
        Assert.Equal(Vector3.one, box.position);
        Assert.Equal("Move Box", UndoManager.LastUndoName);

        // Z with no modifier is ignored, so the box stays where the redo put it.
        Press(KeyCode.Z);
        Assert.Equal(Vector3.one, box.position);
    }

    [Fact]
    public void UndoKeysWaitWhileTypingAndANewActionDropsRedo()
    {
        Fresh();
        // With this flag set, the undo keys are ignored while an input field has the focus.
        new GameObject("Undo").AddComponent<UndoController>().IsDisabledWhenEditing = true;
        int value = 0;
        UndoManager.Execute("One", () => value = 1, () => value = 0);
        var field = Ui<InputField>("Field");
        field.Select();

        // The field is focused, so Ctrl+Z is ignored and value stays 1.
        Press(KeyCode.LeftControl, KeyCode.Z);
        Assert.Equal(1, value);

        EventSystem.current.SetSelectedGameObject(null);
        Press(KeyCode.LeftControl, KeyCode.Z);
        Assert.Equal(0, value);

        // A new action clears the redo stack, so the "One" undo cannot be redone after it.
        UndoManager.Execute("Two", () => value = 2, () => value = 0);
        Assert.True(UndoManager.IsRedoEmpty);
        // Redo with an empty stack does nothing, and value stays at the 2 set by "Two".
        UndoManager.Redo();
        Assert.Equal(2, value);
    }

    // ---- viewport layouts and tabs ----

    [Fact]
    public void ViewportLayoutsSwitchByKeyAndButton()
    {
        Fresh();
        var single = new GameObject("Single");
        var quad = new GameObject("Quad");
        var singleButton = Ui<Button>("SingleButton");
        var indicator = singleButton.gameObject.AddComponent<ServiceIndicator>();
        var controller = new GameObject("Viewports").AddComponent<ViewportController>();
        controller.ViewportShortcuts = new[]
        {
            new ViewportController.ViewportShortcut { KeyCodes = new[] { KeyCode.Alpha1 }, ViewportItems = new[] { single }, Buttons = new[] { singleButton } },
            new ViewportController.ViewportShortcut { KeyCodes = new[] { KeyCode.Alpha4 }, ViewportItems = new[] { quad }, Buttons = new Button[0] },
        };
        // On the first frame the first shortcut's layout is shown, and its button's indicator is
        // on.
        World.Step();
        Assert.True(single.activeSelf);
        Assert.False(quad.activeSelf);
        Assert.True(indicator.IsOn);

        Press(KeyCode.Alpha4);
        Assert.False(single.activeSelf);
        Assert.True(quad.activeSelf);
        // The single layout's button shows off once another layout is active, even though the quad
        // shortcut has no buttons of its own.
        Assert.False(indicator.IsOn);

        // The modifiers must match: Ctrl+1 is not the plain-1 shortcut.
        Press(KeyCode.LeftControl, KeyCode.Alpha1);
        Assert.True(quad.activeSelf);

        // A button of a shortcut switches to that layout the same way its key does.
        Click(singleButton);
        Assert.True(single.activeSelf);
        Assert.False(quad.activeSelf);
    }

    [Fact]
    public void TabStripShowsOnePanelPerTab()
    {
        Fresh();
        var buttons = new[] { Ui<Button>("Cameras"), Ui<Button>("Persons") };
        var panels = new[] { new GameObject("CamerasPanel"), new GameObject("PersonsPanel") };
        var tabs = new GameObject("Tabs");
        // The object is kept inactive while the private fields are filled, because Unity holds
        // back a component's start-up callbacks until its object is active, so the controller
        // first runs with the buttons, panels and index 1 in place.
        tabs.SetActive(false);
        var controller = tabs.AddComponent<TabController>();
        SetPrivate(controller, "_tabButtons", buttons);
        SetPrivate(controller, "_tabPanels", panels);
        SetPrivate(controller, "_activeTabIndex", 1);
        tabs.SetActive(true);
        Assert.False(panels[0].activeSelf);
        Assert.True(panels[1].activeSelf);

        Click(buttons[0]);
        Assert.True(panels[0].activeSelf);
        Assert.False(panels[1].activeSelf);
        // Each tab button gets a ServiceIndicator that is on only for the active tab.
        Assert.True(buttons[0].GetComponent<ServiceIndicator>().IsOn);
        Assert.False(buttons[1].GetComponent<ServiceIndicator>().IsOn);

        // With two tabs, an index of 7 ends with the second panel shown, as asserted next.
        controller.SwitchTab(7);
        Assert.True(panels[1].activeSelf);
    }

    // ---- keyboard and input-field utilities ----

    [Fact]
    public void KeyboardEventFiresOnItsChordOnly()
    {
        Fresh();
        int saved = 0;
        var trigger = new GameObject("Keys").AddComponent<KeyboardEventTrigger>();
        // Ctr marks Control as part of the chord, so only Ctrl+S fires the event.
        trigger.Events = new[] { new KeyboardEventTrigger.KeyboardEvent { Ctr = true, Keys = new[] { KeyCode.S }, OnTriggered = new UnityEvent() } };
        trigger.Events[0].OnTriggered.AddListener(() => saved++);
        World.Step();

        Press(KeyCode.S);
        Assert.Equal(0, saved);

        Press(KeyCode.LeftControl, KeyCode.S);
        Assert.Equal(1, saved);

        // Selecting a text field suppresses the shortcut, so the count stays at 1.
        Ui<InputField>("Field").Select();
        Press(KeyCode.LeftControl, KeyCode.S);
        Assert.Equal(1, saved);
    }

    [Fact]
    public void TabAndShiftTabMoveFocusRound()
    {
        Fresh();
        var fields = new Selectable[] { Ui<InputField>("First"), Ui<InputField>("Second"), Ui<InputField>("Third") };
        new GameObject("Tabs").AddComponent<TabNavigator>().Selectables = fields;
        fields[0].Select();

        Press(KeyCode.Tab);
        Assert.Same(fields[1].gameObject, EventSystem.current.currentSelectedGameObject);

        // The first Shift+Tab moves from Second back to First, and the second wraps round to
        // Third, the last in the list.
        Press(KeyCode.LeftShift, KeyCode.Tab);
        Press(KeyCode.LeftShift, KeyCode.Tab);
        Assert.Same(fields[2].gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void CtrlBackspaceDeletesTheWordBeforeTheCaret()
    {
        Fresh();
        var ext = Ui<InputFieldExt>("Name");
        // The extension is pointed at the InputField on its own object, which is the field it
        // edits.
        var field = ext.InputField = ext.GetComponent<InputField>();
        field.text = "move the arm";
        field.Select();

        // Ctrl+Backspace removes "arm" with the space before it, so "move the arm" becomes "move
        // the", with the caret at 8, the end of the remaining text.
        Press(KeyCode.LeftControl, KeyCode.Backspace);
        Assert.Equal("move the", field.text);
        Assert.Equal(8, field.caretPosition);

        // A plain Backspace is not handled by the extension, and the text stays "move the".
        Press(KeyCode.Backspace);
        Assert.Equal("move the", field.text);
    }

    [Fact]
    public void SearchBarShowsItsClearButtonOnlyWithATerm()
    {
        Fresh();
        var bar = Ui<SearchBar>("Search");
        bar.InputField = bar.GetComponent<InputField>();
        bar.ClearButton = Ui<Button>("Clear", bar.transform);
        bar.SearchIcon = Ui<Image>("SearchIcon", bar.transform);
        World.Step();
        Assert.False(bar.ClearButton.gameObject.activeSelf);
        Assert.True(bar.SearchIcon.gameObject.activeSelf);

        // A term of only spaces counts as empty, so the clear button stays hidden.
        bar.InputField.text = "  ";
        Assert.False(bar.ClearButton.gameObject.activeSelf);
        bar.InputField.text = "arm";
        Assert.True(bar.ClearButton.gameObject.activeSelf);
        Assert.False(bar.SearchIcon.gameObject.activeSelf);

        // Clearing empties the text, brings the search icon back and gives the focus back to the
        // bar's own object.
        Click(bar.ClearButton);
        Assert.Equal("", bar.InputField.text);
        Assert.False(bar.ClearButton.gameObject.activeSelf);
        Assert.True(bar.SearchIcon.gameObject.activeSelf);
        Assert.Same(bar.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void TheEditMenusUndoIsGreyWhileThereIsNothingToUndo()
    {
        World.Reset();
        UndoManager.Clear();
        // The whole main scene is built with no arguments, and three frames let it finish setting
        // up before the menu is read.
        MainScene.Build(new string[0]);
        World.Step(3);
        var menu = MainScene.EditMenu;
        var image = menu.UndoMenuItem.GetComponent<Image>();
        // Invoking the edit menu's button opens the menu. The label is looked up only after that,
        // because GetComponentInChildren skips inactive children when includeInactive is not
        // given.
        menu.EditMenuItem.onClick.Invoke();
        var label = menu.UndoMenuItem.GetComponentInChildren<Text>();
        World.Step();
        Assert.Equal(Color.gray, image.color);
        Assert.Equal(Color.gray, label.color);

        UndoManager.Execute("Move", () => { }, () => { });
        // Closed and opened again.
        menu.EditMenuItem.onClick.Invoke();
        menu.EditMenuItem.onClick.Invoke();
        World.Step();
        Assert.Equal(Color.white, image.color);
        Assert.Equal(Color.white, label.color);
    }

    // ---- floor grid and ruler ----

    static LineGrid Grid(params Material[] materials)
    {
        var go = new GameObject("Floor");
        // The grid takes the first material for the cell lines and the second for the centre
        // cross, matching submeshes 0 and 1.
        go.AddComponent<MeshRenderer>().sharedMaterials = materials;
        return go.AddComponent<LineGrid>();
    }

    [Fact]
    public void FloorGridDrawsItsCellsAndCentreCross()
    {
        Fresh();
        var lines = new Material(Shader.Find("Unlit/Color"));
        var cross = new Material(Shader.Find("Unlit/Color"));
        var grid = Grid(lines, cross);
        grid.BaseColor = Color.gray;
        grid.HighlightColor = Color.red;
        World.Step();

        var mesh = grid.GetComponent<MeshFilter>().sharedMesh;
        // 25 lines each way, less the two centre lines that the cross draws.
        Assert.Equal(100, mesh.vertexCount);
        // 48 lines of 2 vertices give 96 line indices, and the cross adds 4 more vertices, making
        // 100 in all.
        Assert.Equal(96, mesh.GetIndices(0).Length);
        // The cross is the second submesh, using the last four vertices. The third of them, index
        // 98, sits at x = 6.
        Assert.Equal(new[] { 96, 97, 98, 99 }, mesh.GetIndices(1));
        Assert.Equal(new Vector3(6f, 0f, 0f), mesh.vertices[98]);
        Assert.Equal(Color.gray, lines.color);
        Assert.Equal(Color.red, cross.color);

        grid.Size = 4f;
        // An odd count of 7 is turned into 6, as asserted below.
        grid.WidthSubdevisions = 7;
        World.Step();
        mesh = grid.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(6, grid.WidthSubdevisions);
        // The cross's third vertex sits at x = 2, half of Size 4.
        Assert.Equal(new Vector3(2f, 0f, 0f), mesh.vertices[mesh.vertexCount - 2]);
        // 24 and 6 lines, at 2 vertices each, plus the 4 cross vertices give 64.
        Assert.Equal(24 * 2 + 6 * 2 + 4, mesh.vertexCount);
    }

    [Fact]
    public void FloorGridFollowsItsScaleAndNeedsAMaterial()
    {
        Fresh();
        var grid = Grid();
        // With MatchDimensions the cell counts follow the object's scale. A scale of 5.4 by 3
        // gives 4 and 2 subdivisions, and 2×2 + 4×2 + 4 = 16 vertices.
        grid.MatchDimensions = true;
        grid.transform.localScale = new Vector3(5.4f, 1f, 3f);
        World.Step();

        Assert.Equal(4, grid.WidthSubdevisions);
        Assert.Equal(2, grid.HeightSubdevisions);
        Assert.Equal(2 * 2 + 4 * 2 + 4, grid.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        // The grid is built even with no materials, and the renderer logs an error for the missing
        // material at index 0.
        Assert.Contains(World.Errors, e => e.Contains("Shared material at index 0 is null"));
    }

    [Fact]
    public void RulerReadsCentimetresAndMetres()
    {
        Fresh();
        var ruler = new GameObject("Ruler").AddComponent<MeasurementTool>();
        ruler.transform.position = new Vector3(1f, 0f, 0f);
        World.Step();
        // The ruler makes its own children: the end point first, then the label.
        var to = ruler.transform.GetChild(0);
        var label = ruler.transform.GetChild(1);

        to.position = new Vector3(1.4f, 0f, 0f);
        World.Step();
        // The ends are 0.4 apart, which reads as "40cm". The label sits at the midpoint, x = 1.2.
        Assert.Equal("40cm", label.name);
        Assert.Equal(new Vector3(1.2f, 0f, 0f), label.position);

        to.position = new Vector3(1f, 1.25f, 0f);
        World.Step();
        // A length of 1.25 reads in metres as "1.25m".
        Assert.Equal("1.25m", label.name);
    }

    // ---- frame rate and time scale ----

    [Fact]
    public void FrameRateIsSetAndShown()
    {
        Fresh();
        new GameObject("FrameRate").AddComponent<FrameRateController>().targetFrameRate = 90;
        var view = new GameObject("FrameRateView").AddComponent<FrameRateView>();
        view.FrameRateLabel = Ui<Text>("Fps");

        // After 60 frames the view reports 60 frames a second and writes it as "fps: " followed by
        // the whole number.
        World.Step(60);

        Assert.Equal(90, Application.targetFrameRate);
        Assert.Equal(60f, view.FrameRate, 1);
        Assert.Equal("fps: 60", view.FrameRateLabel.text);
    }

    [Fact]
    public void MouseWheelScalesTimeBetweenATenthAndOne()
    {
        Fresh();
        var text = Ui<TextMeshProUGUI>("TimeScale");
        text.gameObject.AddComponent<AdjustTimeScale>();
        World.Step();

        // A scroll of -0.1 lowers the time scale from 1 to 0.9. The fixed step moves with it:
        // 0.018 is 0.02 × 0.9.
        MediaHost.SetAxis("Mouse ScrollWheel", -0.1f);
        World.Step();
        Assert.Equal(0.9f, Time.timeScale, 4);
        Assert.Equal(0.018f, Time.fixedDeltaTime, 4);
        Assert.Equal("Time Scale : 0.9", text.text);

        for (int i = 0; i < 20; i++)
        {
            MediaHost.SetAxis("Mouse ScrollWheel", -0.1f);
            World.Step();
        }
        // Twenty more steps down would pass zero, but the scale stops at 0.1.
        Assert.Equal(0.1f, Time.timeScale, 2);

        for (int i = 0; i < 20; i++)
        {
            MediaHost.SetAxis("Mouse ScrollWheel", 0.1f);
            World.Step();
        }
        // Twenty steps up stop at 1.0 rather than going past it.
        Assert.Equal(1f, Time.timeScale, 2);
    }

    // ---- SliderInput ----

    static SliderInput SliderPair(float value)
    {
        var go = new GameObject("Gain");
        // The object is inactive while the label, slider and field are attached, so the pair first
        // runs with them all set.
        go.SetActive(false);
        var input = go.AddComponent<SliderInput>();
        input.Label = Ui<Text>("Label", go.transform);
        input.Slider = Ui<Slider>("Slider", go.transform);
        input.InputField = Ui<InputField>("Input", go.transform);
        // Unity's Slider clamps to its range, which runs from 0 to 1 by default, so the maximum is
        // raised first or the value 10 would become 1.
        input.Slider.maxValue = 100f;
        input.Slider.value = value;
        go.SetActive(true);
        return input;
    }

    static void Pointer(Component target, ExecuteEvents.EventFunction<IPointerDownHandler> down, ExecuteEvents.EventFunction<IPointerUpHandler> up)
    {
        // One PointerEventData is shared by the down and the up, so they form a single press.
        var data = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(target.gameObject, data, down);
        ExecuteEvents.Execute(target.gameObject, data, up);
    }

    [Fact]
    public void SliderAndInputFieldStayInStep()
    {
        Fresh();
        var pair = SliderPair(10f);
        var changes = new System.Collections.Generic.List<float>();
        SliderInput.SliderInputEventArgs ended = null;
        pair.ValueChanged += (s, e) => changes.Add(e.NewValue);
        pair.OnEndEdit += (s, e) => ended = e;
        // The field shows the slider's value with two decimals.
        Assert.Equal("10.00", pair.InputField.text);

        pair.InputField.Select();
        pair.InputField.text = "42.123";
        // Taking the focus away ends the edit. The text "42.123" is rounded to 42.12, which goes
        // to the slider and back into the field.
        EventSystem.current.SetSelectedGameObject(null);
        Assert.Equal(42.12f, pair.GetValue());
        Assert.Equal(42.12f, pair.Slider.value);
        Assert.Equal("42.12", pair.InputField.text);
        Assert.Equal(10f, ended.OldValue);

        // A drag shows each value at once, commits it after the delay, and ends the edit on release.
        pair.Slider.value = 55.555f;
        // The field follows the slider at once, with 55.555 shown as "55.56".
        Assert.Equal("55.56", pair.InputField.text);
        World.Step(15);
        // After 15 frames the rounded value has been sent through ValueChanged, after the earlier
        // typed value.
        Assert.Equal(new[] { 42.12f, 55.56f }, changes);
        Pointer(pair.Slider, ExecuteEvents.pointerDownHandler, ExecuteEvents.pointerUpHandler);
        // Releasing the slider ends the edit, from the last committed 42.12 to 55.56.
        Assert.Equal(42.12f, ended.OldValue);
        Assert.Equal(55.56f, ended.NewValue);
        Assert.Empty(World.Errors);
    }

    [Fact]
    public void SliderClickWithoutDragAndBadTextChangeNothing()
    {
        Fresh();
        var pair = SliderPair(10f);
        int ended = 0;
        pair.OnEndEdit += (s, e) => ended++;

        // A press and release with no value change between them does not end an edit.
        Pointer(pair.Slider, ExecuteEvents.pointerDownHandler, ExecuteEvents.pointerUpHandler);

        pair.InputField.Select();
        pair.InputField.text = "bright";
        EventSystem.current.SetSelectedGameObject(null);

        Assert.Equal(0, ended);
        // Text that is not a number puts the previous "10.00" back, and the value stays at 10.
        Assert.Equal("10.00", pair.InputField.text);
        Assert.Equal(10f, pair.GetValue());
        Assert.Empty(World.Errors);
    }
}
