/*
 * Keeps a two-state indicator in which IsOn turns one set of GameObjects on and the other off,
 * then raises events. The setter ignores assignments that don't change the value. A bound button
 * flips the state, and OnValidate reapplies it after inspector edits to _isOn, which bypass the
 * setter.
 */
using System.Net.NetworkInformation;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ServiceIndicator : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent OnToggled;
    public UnityEngine.Events.UnityEvent OnActivated;
    public UnityEngine.Events.UnityEvent OnDeactivated;
    public GameObject[] ActivateWhenOn;
    public GameObject[] ActivateWhenOff;

    [SerializeField]
    private bool _isOn;
    public bool IsOn
    {
        get => _isOn;
        set
        {
            if (_isOn == value)
                return;

            _isOn = value;
            RefreshIsOn();
        }
    }

    public Button ToggleButton;

    private void RefreshIsOn()
    {
        // Null arrays count as empty, and unassigned or destroyed entries are skipped.
        foreach (var go in ActivateWhenOn ?? new GameObject[0])
        {
            if (go)
                go.SetActive(IsOn);
        }

        foreach (var go in ActivateWhenOff ?? new GameObject[0])
        {
            if (go)
                go.SetActive(!IsOn);
        }

        // Objects switch first, then OnActivated or OnDeactivated fires, then OnToggled, so
        // listeners see the new object states.
        if (IsOn)
        {
            OnActivated?.Invoke();
        }
        else
        {
            OnDeactivated?.Invoke();
        }

        OnToggled?.Invoke();
    }

    private void OnEnable()
    {
        // The listener is added on enable and removed on disable, so re-enabling never registers
        // it twice.
        if (ToggleButton)
            ToggleButton.onClick.AddListener(OnToggleButtonClicked);
    }

    private void OnDisable()
    {
        if (ToggleButton)
            ToggleButton.onClick.RemoveListener(OnToggleButtonClicked);
    }

    public void OnToggleButtonClicked()
    {
        IsOn = !IsOn;
    }

    private void OnValidate()
    {
        RefreshIsOn();
    }
}
