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
        EditMenu.EditMenuItem = MenuItem("Edit", menu);
        var items = Panel("Items", menu);
        items.gameObject.AddComponent<VerticalLayoutGroup>();
        EditMenu.UndoMenuItem = MenuItem("Undo", items);
        EditMenu.RedoMenuItem = MenuItem("Redo", items);
        EditMenu.CutMenuItem = MenuItem("Cut", items);
        EditMenu.CopyMenuItem = MenuItem("Copy", items);
        EditMenu.PasteMenuItem = MenuItem("Paste", items);
        EditMenu.DeleteMenuItem = MenuItem("Delete", items);
        DropDown(EditMenu.EditMenuItem, items);
        Dim(EditMenu.UndoMenuItem, EditMenu.RedoMenuItem, EditMenu.CutMenuItem, EditMenu.CopyMenuItem, EditMenu.PasteMenuItem, EditMenu.DeleteMenuItem);
    }

    // A menu item: a button with its label.
    static Button MenuItem(string name, Transform parent)
    {
        var button = Ui<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        Ui<Text>("Label", button.transform).text = name;
        return button;
    }
}
