using System;

namespace OBDALIO.MocapStudio
{
    /// <summary>
    /// The answer of a message box: which button closed it, the input field's text and the state of
    /// the "don't show again" toggle.
    /// </summary>
    public class MessageBoxEventArgs : EventArgs
    {
        public bool Ok { get; set; }
        public string InputFieldValue { get; set; }
        public bool IsTriggerChecked { get; set; }
    }
}
