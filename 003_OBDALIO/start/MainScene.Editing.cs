using UnityEngine;

// Editing: undo and redo from the keyboard (Ctrl+Z, Ctrl+Shift+Z), not while typing in a field.
public static partial class MainScene
{
    static partial void BuildEditing()
    {
        new GameObject("Undo").AddComponent<UndoController>().IsDisabledWhenEditing = true;
    }
}
