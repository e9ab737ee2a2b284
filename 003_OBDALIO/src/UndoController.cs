/*
 * Each frame, Ctrl with the undo key undoes and Ctrl+Shift with it redoes; the key can be ignored
 * while an input field is being edited.
 */
using UnityEngine;
using OBDALIO.MocapUI;
using OBDALIO.MocapStudio;

public class UndoController : MonoBehaviour
{
    public KeyCode UndoKeyCode = KeyCode.Z;
    public bool IsDisabledWhenEditing;

    private void Update()
    {
        if (IsDisabledWhenEditing && InputEx.IsEditingInputField())
        {
            return;
        }

        if (Input.GetKeyDown(UndoKeyCode))
        {
            bool ctrl = InputEx.GetControlKeys();
            bool shift = InputEx.GetShiftKeys();

            // Checked before the Ctrl-only case because Ctrl is also down during Ctrl+Shift;
            // swapping the order would turn every redo into an undo.
            if (ctrl && shift)
            {
                UndoManager.Redo();
                return;
            }
            if (ctrl)
            {
                UndoManager.Undo();
                return;
            }
        }
    }
}
