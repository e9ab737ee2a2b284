using OBDALIO.Mocap;
using UnityEngine;
using UnityEngine.UI;

// Editing: undo and redo from the keyboard (Ctrl+Z, Ctrl+Shift+Z), not while typing in a field, and the
// Edit menu, whose items open from its header, with Undo and Redo named by the actions they would undo or redo.
public static partial class MainScene
{
    public static EditMenuController EditMenu { get; private set; }

    static partial void BuildEditing()
    {
        new GameObject("Undo").AddComponent<UndoController>().IsDisabledWhenEditing = true;

        // Ctrl+Z is the undo controller's (above); the menu's own chord is set to no key, so one press undoes once.
        var menu = Panel("Edit Menu");
        EditMenu = menu.gameObject.AddComponent<EditMenuController>();
        EditMenu.UndoKeyCode = KeyCode.None;
        EditMenu.EditMenuItem = MainScene.Button("Edit", menu);
        var items = Panel("Items", menu);
        items.gameObject.AddComponent<VerticalLayoutGroup>();
        EditMenu.UndoMenuItem = MainScene.Button("Undo", items);
        EditMenu.RedoMenuItem = MainScene.Button("Redo", items);
        EditMenu.CutMenuItem = MainScene.Button("Cut", items);
        EditMenu.CopyMenuItem = MainScene.Button("Copy", items);
        EditMenu.PasteMenuItem = MainScene.Button("Paste", items);
        EditMenu.DeleteMenuItem = MainScene.Button("Delete", items);
        DropDown(EditMenu.EditMenuItem, items);
        Dim(EditMenu.UndoMenuItem, EditMenu.RedoMenuItem, EditMenu.CutMenuItem, EditMenu.CopyMenuItem, EditMenu.PasteMenuItem, EditMenu.DeleteMenuItem);
    }
}
