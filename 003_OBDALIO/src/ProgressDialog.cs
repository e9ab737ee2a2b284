using System;
using System.Linq;
using OBDALIO;
using OBDALIO.Unity.SDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton based Progress Dialog.
/// </summary>
[ExecuteInEditMode]
public class ProgressDialog : MonoBehaviour
{
    /// <summary>
    /// Holds the last instance constructed. Show, Hide and OnProgress all go through this instance
    /// and fail if it was never set.
    /// </summary>
    private static ProgressDialog _instance;

    [SerializeField] private RectTransform _progresDialogWindow;
    [SerializeField] private RectTransform _progres;
    [SerializeField] private Text _titleText;
    [SerializeField] private Text _messageText;
    [SerializeField] private Button _cancelButton;

    [SerializeField] public string Title;
    [SerializeField] public string Message;
    [SerializeField] public float Progress;
    [SerializeField] public bool ShowCancelButton = true;
    [SerializeField] public bool ShowProgressBar = true;
    [SerializeField] public bool IsVisible;

    public static ProgressDialog Instance() => _instance;

    public event EventHandler OnCancelClicked;

    /// <summary>
    /// Constructor. Sets the static instance field.
    /// </summary>
    public ProgressDialog()
    {
        _instance = this;
    }

    /// <summary>
    /// MonoBehaviour reset hook. Called when this script is added to a game object
    /// via the inspector.
    /// 
    /// This method finds controls that need to be assigned.
    /// </summary>
    private void Reset()
    {
        var rectTransforms = GetComponentsInChildren<RectTransform>(true);
        var texts = GetComponentsInChildren<Text>(true);
        _progresDialogWindow = rectTransforms.FirstOrDefault(t => t.name == "ProgressDialogPanel");
        _progres = rectTransforms.FirstOrDefault(t => t.name == "Progress");
        _titleText = texts.FirstOrDefault(t => t.name == "TitleText");
        _messageText = texts.FirstOrDefault(t => t.name == "MessageText");
        _cancelButton = GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.name == "CancelButton");
    }

    /// <summary>
    /// Mono Behaviour started event
    /// 
    /// This method verifies that all input controls are assigned, and enables
    /// itself if everything is ok. Otherwise, it will log an error and remain disabled.
    /// </summary>
    private void Start()
    {
        // The dialog disables itself when any control is missing, so Update never touches a null
        // reference.
        enabled = _cancelButton && _progres && _titleText && _messageText && _progresDialogWindow;
        if (!enabled)
        {
            Debug.LogError($"{GetType().Name}: One or more fields are set to null."); ;
            return;
        }

        _cancelButton.onClick.AddListener(() => { OnCancelClicked?.Invoke(this, EventArgs.Empty); });

        // Starts hidden whatever IsVisible was serialised as.
        Hide();
    }

    /// <summary>
    /// MonoBehaviour update function.
    ///
    /// This method updates the UI controls with the current state.
    /// </summary>
    private void Update()
    {
        // All state is applied in Update, so callers only need to set fields and the display
        // updates on the next frame.
        if (_progresDialogWindow.gameObject.activeInHierarchy != IsVisible)
            _progresDialogWindow.gameObject.SetActive(IsVisible);
        if (!IsVisible)
            return;
        _cancelButton.gameObject.SetActive(ShowCancelButton);
        // Hides the whole progress bar by switching off the fill's parent.
        _progres.transform.parent.gameObject.SetActive(ShowProgressBar);
        _titleText.text = Title;
        _messageText.text = Message;
        // The fill width comes from anchorMax.x. For example, a progress of 0.25 fills a quarter
        // of the bar.
        var anchorMax = _progres.anchorMax;
        anchorMax.x = Mathf.Clamp01(Progress);
        _progres.anchorMax = anchorMax;
    }

    /// <summary>
    /// Instantly show this dialog
    /// </summary>
    /// <param name="title">Dialog title</param>
    /// <param name="message">Dialog message</param>
    /// <param name="progress">[Optional] Progress initial value (0.0f through 1.0f) </param>
    /// <param name="showCancelButton">[Optional] Whether to show the Cancel button</param>
    /// <returns>this</returns>
    public static ProgressDialog Show(string title, string message, float progress = 0, bool showCancelButton = true)
    {
        _instance.Title = title;
        _instance.Message = message;
        _instance.Progress = Mathf.Clamp01(progress);
        _instance.ShowCancelButton = showCancelButton;
        _instance.IsVisible = true;
        return _instance;
    }

    /// <summary>
    /// Instantly hide this dialog
    /// </summary>
    public static void Hide()
    {
        _instance.IsVisible = false;
    }

    /// <summary>
    /// Main function for updating progress, can be called in a thread and safely
    /// marshals the call to the main thread.
    /// </summary>
    /// <param name="message">Progress message</param>
    /// <param name="progress">Progress value (0.0f through 1.0f)</param>
    public static void OnProgress(string message, float progress)
    {
        // Calls from another thread are posted to the main thread, because the instance fields are
        // read by Update on the main thread.
        if (UnityThread.InvokeRequired)
            UnityThread.Invoke(() => OnProgress(message, progress));
        else
        {
            _instance.Message = message;
            // Unlike Show, this value is not clamped here. It is clamped only when Update applies
            // it.
            _instance.Progress = progress;
        }
    }
}
