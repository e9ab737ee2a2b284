using System;
using UnityEngine;

namespace OBDALIO.MocapStudio
{
    /// <summary>
    /// Shows a message box in the scene's <see cref="MessageBoxView"/>. A button is shown only when
    /// its text is not empty; OK calls onOk, Cancel calls onCancel and Apply calls onApply, each with
    /// the box's answer.
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// Icons for message boxes (blank placeholder art).
        /// </summary>
        public static class Icons
        {
            public static readonly Sprite Info = new Sprite { name = "Info" };
            public static readonly Sprite Warning = new Sprite { name = "Warning" };
            public static readonly Sprite AR51Logo = new Sprite { name = "Logo" };
        }

        /// <summary>
        /// Callers name the OK button's text <paramref name="title"/>.
        /// </summary>
        public static void Show(string caption, string message, Action<MessageBoxEventArgs> onOk = null, Action<MessageBoxEventArgs> onCancel = null,
            string inputFieldText = "", bool showInputField = false, string title = "OK", string cancelText = "Cancel",
            string applyText = "", Action<MessageBoxEventArgs> onApply = null, string triggerText = "", Sprite icon = null)
        {
            MessageBoxView.Show(new MessageBoxView.Request
            {
                Caption = caption,
                Message = message,
                OnOk = onOk,
                OnCancel = onCancel,
                InputFieldText = inputFieldText,
                ShowInputField = showInputField,
                OkText = title,
                CancelText = cancelText,
                ApplyText = applyText,
                OnApply = onApply,
                TriggerText = triggerText,
                Icon = icon,
            });
        }

        public static void ShowInfo(string title, string message)
        {
            Show(title, message, cancelText: "", icon: Icons.Info);
        }

        public static void ShowWarning(string title, string message)
        {
            Show(title, message, cancelText: "", icon: Icons.Warning);
        }

        public static void ShowError(string title, string message)
        {
            Show(title, message, cancelText: "", icon: Icons.Warning);
        }
    }
}
