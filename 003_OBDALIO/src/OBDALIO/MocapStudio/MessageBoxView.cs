/*
 * Shows one message box at a time and queues requests that arrive while a box is open. Show moves
 * the call onto the Unity thread, then either displays the request or enqueues it. Display fills
 * the widgets and marks the request as current. A button click goes to Answer, which builds the
 * answer, clears the current request, hides the box and calls the matching callback. It then shows
 * the next queued request, unless the callback already opened a box.
 */
using OBDALIO.Unity.SDK;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.MocapStudio
{
    /// <summary>
    /// The scene's message box: caption, message, icon, an optional input field, OK / Cancel / Apply
    /// buttons and a "don't show again" toggle. A button hides the box and then calls its callback. A
    /// box asked for while another is showing waits for it to close.
    /// </summary>
    public class MessageBoxView : MonoBehaviour
    {
        public Text CaptionText;
        public Text MessageText;
        public Image IconImage;
        public InputField InputField;
        public Button OkButton;
        public Button CancelButton;
        public Button ApplyButton;
        public Toggle TriggerToggle;

        internal class Request
        {
            public string Caption, Message, InputFieldText, OkText, CancelText, ApplyText, TriggerText;
            public bool ShowInputField;
            public Action<MessageBoxEventArgs> OnOk, OnCancel, OnApply;
            public Sprite Icon;
        }

        private static MessageBoxView _instance;

        private readonly Queue<Request> _pending = new Queue<Request>();
        private Request _current;

        private void Awake()
        {
            // When this check fails, _instance stays unset, so Show logs an error and drops every
            // request.
            if (!this.AreAllFieldsAssigned())
                return;

            _instance = this;
            OkButton.onClick.AddListener(() => Answer(OkButton));
            CancelButton.onClick.AddListener(() => Answer(CancelButton));
            ApplyButton.onClick.AddListener(() => Answer(ApplyButton));
            // The box stays hidden until the first request arrives.
            gameObject.SetActive(false);
        }

        internal static void Show(Request request)
        {
            // Widgets are touched only on the Unity thread; a call from any other thread re-runs
            // Show there.
            if (UnityThread.InvokeRequired)
            {
                UnityThread.Invoke(() => Show(request));
                return;
            }

            if (_instance == null)
            {
                typeof(MessageBox).LogError($"No message box in the scene to show: {request.Caption}");
                return;
            }

            // A non-null _current means a box is open, so the new request waits in first-in,
            // first-out order.
            if (_instance._current != null)
                _instance._pending.Enqueue(request);
            else
                _instance.Display(request);
        }

        private void Display(Request request)
        {
            _current = request;
            CaptionText.text = request.Caption;
            MessageText.text = request.Message;
            IconImage.sprite = request.Icon;
            IconImage.gameObject.SetActive(request.Icon != null);
            InputField.text = request.InputFieldText ?? "";
            InputField.gameObject.SetActive(request.ShowInputField);
            SetLabel(OkButton, request.OkText);
            SetLabel(CancelButton, request.CancelText);
            SetLabel(ApplyButton, request.ApplyText);
            // The toggle is reset for each box so that a tick from an earlier box does not carry
            // over.
            TriggerToggle.isOn = false;
            SetLabel(TriggerToggle, request.TriggerText);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows a button or toggle with its label only when the label has text.
        /// </summary>
        private static void SetLabel(Selectable selectable, string text)
        {
            selectable.gameObject.SetActive(!string.IsNullOrEmpty(text));
            // Passing true finds the label even when the control is inactive.
            var label = selectable.GetComponentInChildren<Text>(true);
            if (label)
                label.text = text;
        }

        private void Answer(Button button)
        {
            var request = _current;
            if (request == null)
                return;

            var args = new MessageBoxEventArgs
            {
                Ok = button == OkButton,
                InputFieldValue = InputField.text,
                IsTriggerChecked = TriggerToggle.isOn,
            };
            // The request is cleared and the box hidden before the callback, so a Show made inside
            // the callback displays at once instead of queueing.
            _current = null;
            gameObject.SetActive(false);
            try
            {
                // Any button that is neither OK nor Cancel is treated as Apply.
                var callback = button == OkButton ? request.OnOk : button == CancelButton ? request.OnCancel : request.OnApply;
                callback?.Invoke(args);
            }
            finally
            {
                // Running in finally keeps the queue moving even when a callback throws.
                if (_current == null && _pending.Count > 0)
                    Display(_pending.Dequeue());
            }
        }
    }
}
