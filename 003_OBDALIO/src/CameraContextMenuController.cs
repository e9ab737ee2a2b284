/*
 * Drives the right-click menu for camera gizmos in the viewport. IsShouldShow matches the clicked
 * collider, or its parent, against the gizmo-to-view map and remembers that camera view. Show then
 * builds one look-through button per camera and labels the recording buttons for the remembered
 * camera. The button handlers change IsVideoRecordingEnabled on camera views and mostly close the
 * menu. IsShouldShow must run before Show and before any button click, since those paths read the
 * remembered view without a null check.
 */
using System.Collections.Generic;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using UnityEngine;
using UnityEngine.UI;

public class CameraContextMenuController : ContextMenuController
{
    /// <summary>
    /// The view whose gizmo was right-clicked. It is set by IsShouldShow, and Show and the OnStart
    /// listeners read it.
    /// </summary>
    CameraView _selectedCameraView;

    public CameraVisulizationContorller CameraVisController;

    /// <summary>
    /// A live view of the dictionary's values, so cameras added to or removed from the controller
    /// show up on the next Show.
    /// </summary>
    public ICollection<CameraView> CameraViews => CameraVisController.CameraViewByCameraId.Values;

    public Button LookThroughButton;
    public Button LookThroughButtonPrefab;
    public RectTransform LookThroughContainer;
    public Button ToggleIsVideoRecordingEnabledButton;
    public Button IncludeAllButton;
    public Button ExcludeAllButton;
    public Button ExcludeAllButThisButton;
    public Button InverseButton;

    public override bool IsShouldShow(RaycastHit hitTest)
    {
        _selectedCameraView = null;

        // Gizmos can be built from child colliders, so the parent object is tried when the hit
        // object itself is not a key. The `&&` binds tighter than `||`, so the parent lookup runs
        // only when the first lookup fails and a parent exists.
        return CameraVisController.CameraViewByGizmo.TryGetValue(hitTest.collider.gameObject, out _selectedCameraView) ||
               hitTest.collider.transform.parent && CameraVisController.CameraViewByGizmo.TryGetValue(hitTest.collider.transform.parent.gameObject, out _selectedCameraView);
    }

    void SetLookThroughButton(Button button, string cameraId, string prefix = "")
    {
        button.SetAllTexts(prefix + cameraId);
        // Clearing first stops listeners from piling up, since Show reuses the same buttons. This
        // also drops the listener OnStart added to LookThroughButton, so each click runs
        // LookThrough once, for the id captured here.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            this.Log($"Button {button.name} clicked.");
            LookThrough(cameraId);
        });
    }

    public override void Show()
    {
        var cameraId = _selectedCameraView.Camera.Id;
        SetLookThroughButton(LookThroughButton, cameraId, "Look Through ");

        // The list is rebuilt on every Show, and the old buttons are destroyed, so it always
        // matches the current set of cameras.
        LookThroughContainer.DestroyChildren();
        foreach (var cameraView in CameraViews)
        {
            var button = Instantiate(LookThroughButtonPrefab, LookThroughContainer);
            button.name = "LookThrough" + cameraView.Camera.Id + "Button";
            SetLookThroughButton(button, cameraView.Camera.Id);
        }
        // The camera list starts collapsed and stays hidden until something else activates the
        // container.
        LookThroughContainer.gameObject.SetActive(false);

        // The label describes what a click will do, so it names the opposite of the current state.
        if (_selectedCameraView.IsVideoRecordingEnabled)
            ToggleIsVideoRecordingEnabledButton.SetAllTexts("Exclude " + cameraId + " from Recording");
        else
            ToggleIsVideoRecordingEnabledButton.SetAllTexts("Include " + cameraId + " in Recording");

        ExcludeAllButThisButton.SetAllTexts("Include only " + cameraId + " in Recording");
        base.Show();
    }

    protected override void OnStart()
    {
        base.OnStart();

        LookThroughButton.onClick.AddListener(() => LookThrough(_selectedCameraView.Camera.Id));
        ToggleIsVideoRecordingEnabledButton.onClick.AddListener(() => ToggleIsVideoRecordingEnabled(_selectedCameraView.Camera.Id));
        IncludeAllButton.onClick.AddListener(IncludeAll);
        ExcludeAllButton.onClick.AddListener(ExcludeAll);
        ExcludeAllButThisButton.onClick.AddListener(() => ExcludeAllButThis(_selectedCameraView.Camera.Id));
        InverseButton.onClick.AddListener(Inverse);
    }

    private void CheckIfVideoRecordingIsOn()
    {
        // This only prompts the user. The calling action goes on to apply its selection change
        // whether or not the prompt was shown.
        if (!CameraVisController.RecordingIndicator.IsOn)
        {
            MessageBox.Show("Enable Video Recording?", "You are adjusting the camera selection for video recording, but recording is currently turned off.\n\nWould you like to enable video recording now?", e =>
            {
                CameraVisController.RecordingIndicator.IsOn = true;
            });
        }
    }

    public void Inverse()
    {
        CheckIfVideoRecordingIsOn();

        // Flips each view's flag. For example, A on, B off and C on becomes A off, B on and C off.
        // Unlike the other selection actions, this one leaves the menu open.
        foreach (var cameraView in CameraViews)
        {
            cameraView.IsVideoRecordingEnabled = !cameraView.IsVideoRecordingEnabled;
        }
    }

    public void LookThrough(string cameraId)
    {
        CameraVisController.LookThrough(cameraId);
        Hide();
    }

    public void ToggleIsVideoRecordingEnabled(string cameraId)
    {
        CheckIfVideoRecordingIsOn();

        CameraView cameraView;
        // An unknown id is logged and leaves every view unchanged. The menu still closes.
        if (CameraVisController.CameraViewByCameraId.TryGetValue(cameraId, out cameraView))
        {
            cameraView.IsVideoRecordingEnabled = !cameraView.IsVideoRecordingEnabled;
        }
        else
        {
            this.LogError($"Could not find camera: {cameraId}");
        }

        Hide();
    }

    public void ExcludeAllButThis(string cameraId)
    {
        CheckIfVideoRecordingIsOn();

        foreach (var cameraView in CameraViews)
        {
            // Ids are compared with exact string equality, so only the matching view is left on
            // and every other view is turned off.
            cameraView.IsVideoRecordingEnabled = cameraView.Camera.Id == cameraId;
        }

        Hide();
    }

    public void IncludeAll()
    {
        CheckIfVideoRecordingIsOn();

        foreach (var cameraView in CameraViews)
        {
            cameraView.IsVideoRecordingEnabled = true;
        }

        Hide();
    }

    public void ExcludeAll()
    {
        CheckIfVideoRecordingIsOn();

        foreach (var cameraView in CameraViews)
        {
            cameraView.IsVideoRecordingEnabled = false;
        }

        Hide();
    }
}
