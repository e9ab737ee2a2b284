using OBDALIO.MocapUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job J60's Edit menu in the main scene: Undo and Redo show the names of the actions they would undo or redo.
public class EditingTests
{
    static string Label(Button item) => item.GetComponentInChildren<Text>().text;

    [Fact]
    public void TheEditMenuShowsTheActionsToUndoAndRedo()
    {
        World.Reset();
        UndoManager.Clear();
        MainScene.Build(new string[0]);
        World.Step(3);
        var menu = MainScene.EditMenu;
        var box = new GameObject("Box").transform;

        // Nothing done: both items are off and unnamed.
        menu.EditMenuItem.onClick.Invoke();
        Assert.Equal("Undo", Label(menu.UndoMenuItem));
        Assert.False(menu.UndoMenuItem.interactable);
        Assert.False(menu.RedoMenuItem.interactable);
        Assert.False(menu.CutMenuItem.interactable);

        UndoManager.Execute("Move Box", () => box.position = Vector3.one, () => box.position = Vector3.zero);
        menu.EditMenuItem.onClick.Invoke();
        Assert.Equal("Undo Move Box", Label(menu.UndoMenuItem));
        Assert.True(menu.UndoMenuItem.interactable);
        Assert.Equal("Redo", Label(menu.RedoMenuItem));

        menu.UndoMenuItem.onClick.Invoke();
        Assert.Equal(Vector3.zero, box.position);
        menu.EditMenuItem.onClick.Invoke();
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
}
