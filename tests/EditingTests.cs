using OBDALIO.Mocap;
using OBDALIO.MocapUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The Edit menu in the main scene: its header opens the items, and Undo and Redo show the names of the
// actions they would undo or redo.
public class EditingTests
{
    static string Label(Button item) => item.GetComponentInChildren<Text>().text;

    // The main scene with nothing to undo; its Edit menu.
    static EditMenuController Build()
    {
        World.Reset();
        UndoManager.Clear();
        MainScene.Build(new string[0]);
        World.Step(3);
        return MainScene.EditMenu;
    }

    // The header closes the open items and opens them again, which sets what they show.
    static void Reopen(EditMenuController menu)
    {
        menu.EditMenuItem.onClick.Invoke();
        menu.EditMenuItem.onClick.Invoke();
    }

    [Fact]
    public void TheEditMenuShowsTheActionsToUndoAndRedo()
    {
        var menu = Build();
        var box = new GameObject("Box").transform;

        // Nothing done: both items are off and unnamed.
        menu.EditMenuItem.onClick.Invoke();
        Assert.Equal("Undo", Label(menu.UndoMenuItem));
        Assert.False(menu.UndoMenuItem.interactable);
        Assert.False(menu.RedoMenuItem.interactable);
        Assert.False(menu.CutMenuItem.interactable);

        UndoManager.Execute("Move Box", () => box.position = Vector3.one, () => box.position = Vector3.zero);
        Reopen(menu);
        Assert.Equal("Undo Move Box", Label(menu.UndoMenuItem));
        Assert.True(menu.UndoMenuItem.interactable);
        Assert.Equal("Redo", Label(menu.RedoMenuItem));

        menu.UndoMenuItem.onClick.Invoke();
        Assert.Equal(Vector3.zero, box.position);
        Reopen(menu);
        Assert.Equal("Undo", Label(menu.UndoMenuItem));
        Assert.Equal("Redo Move Box", Label(menu.RedoMenuItem));

        menu.RedoMenuItem.onClick.Invoke();
        Assert.Equal(Vector3.one, box.position);

        // Redo with nothing to redo only warns.
        menu.RedoMenuItem.onClick.Invoke();
        Assert.Equal(Vector3.one, box.position);
        World.Step();
        Assert.Empty(World.Errors);
    }

    // The items start closed; opened by the header after Ctrl+Z, they offer to redo what was undone.
    [Fact]
    public void TheEditItemsOpenedAfterCtrlZOfferTheRedo()
    {
        var menu = Build();
        var box = new GameObject("Box").transform;
        Assert.False(menu.RedoMenuItem.gameObject.activeInHierarchy);

        UndoManager.Execute("Move Box", () => box.position = Vector3.one, () => box.position = Vector3.zero);
        Cvs.Press(KeyCode.Z, KeyCode.LeftControl);
        Assert.Equal(Vector3.zero, box.position);
        menu.EditMenuItem.onClick.Invoke();
        Assert.True(menu.RedoMenuItem.gameObject.activeInHierarchy);
        Assert.True(menu.RedoMenuItem.interactable);
        Assert.Equal("Redo Move Box", Label(menu.RedoMenuItem));

        menu.EditMenuItem.onClick.Invoke();
        Assert.False(menu.RedoMenuItem.gameObject.activeInHierarchy);
    }
}
