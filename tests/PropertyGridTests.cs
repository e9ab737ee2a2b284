/*
 * Builds a PropertyGrid by hand, points it at one component and checks that the grid's rows show
 * and write back that component's fields. Grid resets World and UndoManager, so each test starts
 * with an empty undo history and no errors. It then steps two frames so the rows exist. Rows are
 * found through PropertyUIByItemPropertyName, keyed by the item and the property name. Type
 * imitates an edit by selecting a field, setting its text and deselecting it. Each test then
 * checks the item's field, the row's text and name, the undo history and World.Errors.
 */
using System;
using System.Reflection;
using OBDALIO.MocapUI;
using OBDALIO.PropertyGrid;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The runtime property grid shows an object's properties, and an edit in it writes back, undoably.
public class PropertyGridTests
{
    /// <summary>
    /// The tests read Speed's and Label's rows as InputFields and Visible's row as a Toggle.
    /// </summary>
    public class GridItem : MonoBehaviour
    {
        /// <summary>
        /// The start value 2 is what the tests expect to see as the text "2" and to get back after
        /// an undo.
        /// </summary>
        public float Speed = 2f;
        public bool Visible = true;
        public string Label = "arm";
    }

    public class TintItem : MonoBehaviour
    {
        /// <summary>
        /// The alpha is not 1, so the colour test can tell whether an edit of the RGB part of the
        /// text kept it.
        /// </summary>
        public Color Tint = new Color(1f, 0f, 0f, 0.4f);
    }

    /// <summary>
    /// The RectTransform is added before T, so every UI component sits on one. Passing false to
    /// SetParent keeps local values, and a null parent leaves the object at the scene root.
    /// </summary>
    static T Ui<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>().SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// GetField returns null for a name that doesn't match, so a misspelt field makes SetValue
    /// throw at once.
    /// </summary>
    static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// The bool editor gets a Toggle and every other editor gets an InputField. The cast to
    /// RectTransform holds because Ui always adds one.
    /// </summary>
    static T Editor<T>(Transform prefabs, string name) where T : PropertyInfoUI
    {
        var editor = Ui<T>(name, prefabs);
        editor.PropertyNameText = Ui<Text>("Name", editor.transform);
        editor.InputField = (RectTransform)(typeof(T) == typeof(BoolPropertyInfoUI)
            ? Ui<Toggle>("Input", editor.transform).transform
            : Ui<InputField>("Input", editor.transform).transform);
        return editor;
    }

    // The grid as the scene holds it: content, search bar, and the category and editor prefabs (kept under an
    // inactive holder, as assets are not live in the scene).
    static PropertyGrid Grid(Component item)
    {
        World.Reset();
        UndoManager.Clear();
        // Type and the pointer click in the toggle test read EventSystem.current, so one must
        // exist.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        var category = Ui<PropertyGridCategory>("Category", prefabs.transform);
        category.Content = Ui<RectTransform>("Content", category.transform);
        SetPrivate(category, "_titleText", Ui<Text>("Title", category.transform));
        SetPrivate(category, "_collapseExpandIcon", Ui<Image>("Icon", category.transform));
        SetPrivate(category, "_toggleButton", Ui<Button>("Toggle", category.transform));

        var grid = Ui<PropertyGrid>("PropertyGrid", null);
        grid.Content = Ui<RectTransform>("Content", grid.transform);
        grid.SearchBar = Ui<InputField>("Search", grid.transform);
        grid.CategoryPrefab = category;
        grid.StringField = Editor<StringPropertyInfoUI>(prefabs.transform, "StringField");
        grid.BoolField = Editor<BoolPropertyInfoUI>(prefabs.transform, "BoolField");
        grid.ColorField = Editor<ColorPropertyInfoUI>(prefabs.transform, "ColorField");
        // Components is set after every prefab field is filled. The two steps give the grid frames
        // to build its categories and rows.
        grid.Components = new[] { item };

        World.Step(2);
        return grid;
    }

    /// <summary>
    /// Tuple equality compares the item and the name, so a property without a row throws
    /// KeyNotFoundException.
    /// </summary>
    static PropertyInfoUI Row(PropertyGrid grid, object item, string name) =>
        grid.PropertyUIByItemPropertyName[Tuple.Create(item, name)];

    static InputField Input(PropertyInfoUI row) => row.InputField.GetComponent<InputField>();

    static void Type(InputField field, string text)
    {
        field.Select();
        field.text = text;
        // Deselecting is the point where the typed text is expected to reach the item. The colour
        // test and the undo test both rely on it.
        EventSystem.current.SetSelectedGameObject(null);
    }

    [Fact]
    public void EditingAPropertyWritesItBackUndoably()
    {
        var item = new GameObject("Item").AddComponent<GridItem>();
        var grid = Grid(item);
        var speed = Row(grid, item, "Speed");
        Assert.Equal("2", Input(speed).text);
        Assert.Equal("Grid Item", grid.Content.GetComponentInChildren<PropertyGridCategory>().Title);

        Type(Input(speed), "3.5");

        Assert.Equal(3.5f, item.Speed);
        // The asterisk marks a row whose value was edited, and an undo removes it again.
        Assert.Equal("Speed*", speed.PropertyNameText.text);
        Assert.Equal("Edit Speed 2 >> 3.5", UndoManager.LastUndoName);

        UndoManager.Undo();
        Assert.Equal(2f, item.Speed);
        Assert.Equal("2", Input(speed).text);
        Assert.Equal("Speed", speed.PropertyNameText.text);

        UndoManager.Redo();
        Assert.Equal(3.5f, item.Speed);
        Assert.Equal("3.5", Input(speed).text);
        Assert.Empty(World.Errors);
    }

    [Fact]
    public void TextThatIsNotANumberIsRejected()
    {
        var item = new GameObject("Item").AddComponent<GridItem>();
        var grid = Grid(item);
        var speed = Row(grid, item, "Speed");

        // "fast" does not parse as a float. The item keeps 2, the text is restored, no undo entry
        // is made and an error is logged.
        Type(Input(speed), "fast");

        Assert.Equal(2f, item.Speed);
        Assert.Equal("2", Input(speed).text);
        Assert.True(UndoManager.IsUndoEmpty);
        Assert.Contains(World.Errors, e => e.Contains("Cannot convert: fast"));
    }

    [Fact]
    public void ARowShowsAChangeMadeElsewhereButNotWhileItIsTypedIn()
    {
        var item = new GameObject("Item").AddComponent<GridItem>();
        var grid = Grid(item);
        var field = Input(Row(grid, item, "Speed"));

        item.Speed = 7f;
        // A frame with the field unselected picks up the outside change to 7.
        World.Step();
        Assert.Equal("7", field.text);

        field.Select();
        field.text = "3.5";
        // This frame runs while the field is selected and must not overwrite the typed "3.5" with
        // 7. The final assert shows the typed value won.
        World.Step();
        EventSystem.current.SetSelectedGameObject(null);
        Assert.Equal(3.5f, item.Speed);
    }

    [Fact]
    public void EditingAColourKeepsItsAlpha()
    {
        var item = new GameObject("Item").AddComponent<TintItem>();
        var field = Input(Row(Grid(item), item, "Tint"));

        // The row's text contains "FF0000" for red, and swapping that for "00FF00" makes the
        // colour green.
        Type(field, field.text.Replace("FF0000", "00FF00"));

        Assert.Equal(1f, item.Tint.g);
        Assert.Equal(0.4f, item.Tint.a, 3);
    }

    [Fact]
    public void ClickingTheToggleEditsABoolAndUndoLeavesRedo()
    {
        var item = new GameObject("Item").AddComponent<GridItem>();
        var grid = Grid(item);
        var toggle = Row(grid, item, "Visible").InputField.GetComponent<Toggle>();
        Assert.True(toggle.isOn);

        // A pointer click sent straight to the Toggle flips it the way a user click would.
        ExecuteEvents.Execute(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        Assert.False(item.Visible);
        UndoManager.Undo();
        Assert.True(item.Visible);
        Assert.True(toggle.isOn);
        // Showing the old value again is no new edit, so the redo history stays.
        Assert.True(UndoManager.IsUndoEmpty);
        Assert.Equal("Edit Visible True >> False", UndoManager.LastRedoName);
    }

    [Fact]
    public void SearchShowsOnlyMatchingPropertiesAndHidesEmptyCategories()
    {
        var item = new GameObject("Item").AddComponent<GridItem>();
        var grid = Grid(item);
        var category = grid.Content.GetComponentInChildren<PropertyGridCategory>();

        // "vis" matches only Visible, so Speed's row is hidden while the category stays shown.
        grid.SearchBar.text = "vis";

        Assert.False(Row(grid, item, "Speed").gameObject.activeSelf);
        Assert.True(Row(grid, item, "Visible").gameObject.activeSelf);
        Assert.True(category.gameObject.activeSelf);

        // The asterisk matches any run. "Label" has an L at both ends, but "Visible" has only one
        // l, so only Label is shown. The uppercase L matching shows the search ignores case.
        grid.SearchBar.text = "l*l";
        Assert.True(Row(grid, item, "Label").gameObject.activeSelf);
        Assert.False(Row(grid, item, "Visible").gameObject.activeSelf);

        grid.SearchBar.text = "nothing";
        Assert.False(category.gameObject.activeSelf);
    }
}
