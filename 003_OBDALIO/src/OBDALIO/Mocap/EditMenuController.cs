/*
 * Connects the Edit menu buttons to their handlers in Start and runs undo and redo through
 * UndoManager, both from the menu and from a keyboard shortcut checked every frame in Update. Each
 * click on the Edit item reads UndoManager's last undo and redo names to set the Undo and Redo
 * captions and whether they can be clicked. UndoManager holds the undo and redo stacks; this
 * component keeps no state beyond its serialized fields.
 */
using OBDALIO.MocapStudio;
using OBDALIO.MocapUI;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.Mocap
{
    public class EditMenuController : MonoBehaviour
    {
        #region Editor Accessible Properties
        /// <summary>
        /// Pressed with Ctrl, this key undoes; with Ctrl and Shift, it redoes; with neither,
        /// nothing happens. With the default Z, Ctrl+Shift+Z redoes.
        /// </summary>
        public KeyCode UndoKeyCode = KeyCode.Z;
        #endregion
        #region Editor Accessible Variables
        public Button EditMenuItem;
        public Button UndoMenuItem;
        public Button RedoMenuItem;
        public Button CutMenuItem;
        public Button CopyMenuItem;
        public Button PasteMenuItem;
        public Button DeleteMenuItem;
        #endregion

        private void Start()
        {
            // If any serialized field is unassigned, no listeners are attached and every menu item
            // stays inert, but the shortcut in Update still works because it never touches the
            // buttons.
            if (!this.AreAllFieldsAssigned())
                return;

            this.EditMenuItem.onClick.AddListener(OnEditMenuItem_Click);
            this.UndoMenuItem.onClick.AddListener(OnUndoMenuItem_Click);
            this.RedoMenuItem.onClick.AddListener(OnRedoMenuItem_Click);
            this.CutMenuItem.onClick.AddListener(OnCutMenuItem_Click);
            this.CopyMenuItem.onClick.AddListener(OnCopyMenuItem_Click);
            this.PasteMenuItem.onClick.AddListener(OnPasteMenuItem_Click);
            this.DeleteMenuItem.onClick.AddListener(OnDeleteMenuItem_Click);
        }

        private void OnEditMenuItem_Click()
        {
            // Runs when the Edit menu opens, so the captions and enabled state reflect the undo
            // stacks at that moment; a click that closes the menu sets nothing.
            if (!this.UndoMenuItem.gameObject.activeInHierarchy)
                return;
            // A null or empty name means there is nothing to undo, so the item is disabled and
            // shows plain "Undo". A name such as "Move" gives "Undo Move".
            if (string.IsNullOrEmpty(UndoManager.LastUndoName))
            {
                this.UndoMenuItem.interactable = false;
                this.UndoMenuItem.GetComponentInChildren<Text>().text = "Undo";
            }
            else
            {
                this.UndoMenuItem.interactable = true;
                this.UndoMenuItem.GetComponentInChildren<Text>().text = "Undo " + UndoManager.LastUndoName;
            }

            if (string.IsNullOrEmpty(UndoManager.LastRedoName))
            {
                this.RedoMenuItem.interactable = false;
                this.RedoMenuItem.GetComponentInChildren<Text>().text = "Redo";
            }
            else
            {
                this.RedoMenuItem.interactable = true;
                this.RedoMenuItem.GetComponentInChildren<Text>().text = "Redo " + UndoManager.LastRedoName;
            }

            // These four items are disabled every time the menu opens, whatever the undo state.
            this.CutMenuItem.interactable = false;
            this.CopyMenuItem.interactable = false;
            this.PasteMenuItem.interactable = false;
            this.DeleteMenuItem.interactable = false;
        }

        private void OnUndoMenuItem_Click()
        {
            // The menu and the shortcut both reach this method. An empty stack only shows a
            // warning, and Undo is not called.
            if (UndoManager.IsUndoEmpty)
            {
                NotificationController.Show("Undo", "There are no actions to undo.", NotificationIcon.Warning);
            }
            else
            {
                // LastUndoName is read before Undo runs, so the message names the action about to
                // be reversed.
                NotificationController.Show("Undo", "Undo: " + UndoManager.LastUndoName, NotificationIcon.Info);
                UndoManager.Undo();
            }
        }

        private void OnRedoMenuItem_Click()
        {
            if (UndoManager.IsRedoEmpty)
            {
                NotificationController.Show("Redo", "There are no actions to redo.", NotificationIcon.Warning);
            }
            else
            {
                // As with undo, the name is read before Redo runs.
                NotificationController.Show("Redo", "Redo: " + UndoManager.LastRedoName, NotificationIcon.Info);
                UndoManager.Redo();
            }
        }

        private void OnCutMenuItem_Click()
        {
        }

        private void OnCopyMenuItem_Click()
        {
        }

        private void OnPasteMenuItem_Click()
        {
        }

        private void OnDeleteMenuItem_Click()
        {
        }

        private void Update()
        {
            if (Input.GetKeyDown(this.UndoKeyCode))
            {
                // Modifiers are checked only on the frame the key goes down. Ctrl+Shift is tested
                // first, so it wins over Ctrl alone.
                var ctrlKeysDown = InputEx.GetControlKeys();
                var shiftKeysDown = InputEx.GetShiftKeys();
                if (ctrlKeysDown && shiftKeysDown)
                {
                    this.OnRedoMenuItem_Click();
                }
                else if (ctrlKeysDown)
                {
                    this.OnUndoMenuItem_Click();
                }
            }
        }
    }
}
