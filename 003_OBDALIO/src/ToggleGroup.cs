using OBDALIO.Unity.SDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Keeps at most one ServiceIndicator on at a time and reports which one became selected.
/// </summary>
public class ToggleGroup : MonoBehaviour
{
    [Tooltip("All toggle buttons managed by this group.")]
    [SerializeField]
    private ServiceIndicator[] _toggles;

    public ServiceIndicator SelectedToggle { get; private set; }

    [Tooltip("Invoked when the selected toggle changes.")]
    public UnityEvent<ServiceIndicator> OnSelectedToggleChanged;

    public void OnEnable()
    {
        foreach (var toggle in _toggles)
        {
            var button = toggle.GetComponent<UnityEngine.UI.Button>();
            if (button != null)
            {
                // Se viene cliccato il bottone --> aggiorniamo il suo stato a true (attivo)
                button.onClick.AddListener(() => OnToggleButtonClick(toggle));

                // Listener per quando il toggle viene attivato
                toggle.OnActivated.AddListener(() => OnToggleActivated(toggle));
            }
            else
                this.LogError($"Missing Button on {toggle.name}");
        }

        // Imposta stato iniziale: tutti a OFF eccetto il primo
        // COme se fosse un Setup
        bool foundOn = false;
        // The first toggle already on wins; every later one is forced off, so duplicates in the
        // serialized state collapse to one.
        foreach (var toggle in _toggles)
        {
            if (!foundOn && toggle.IsOn)
            {
                SelectedToggle = toggle;
                foundOn = true;
            }
            else
                toggle.IsOn = false;
        }

        // Se nessuno è stato impostato (IsOn), imposta il primo
        if (!foundOn && _toggles.Length > 0)
        {
            // Turning the first toggle on is expected to raise OnActivated, which sets
            // SelectedToggle and notifies listeners.
            _toggles[0].IsOn = true;
        }
    }

    private void OnDisable()
    {
        // Rimuove tutti i listener
        foreach (var toggle in _toggles)
        {
            var button = toggle.GetComponent<UnityEngine.UI.Button>();
            if (button != null)
            {
                // Both the button listeners and the OnActivated listeners added in OnEnable are
                // removed here, so a re-enable does not add duplicates.
                button.onClick.RemoveAllListeners();
                toggle.OnActivated.RemoveAllListeners();
            }
        }
    }

    private void OnToggleButtonClick(ServiceIndicator toggle)
    {
        // Al click forziamo lo stato ON sul toggle e OFF sugli altri
        toggle.IsOn = true;
    }

    private void OnToggleActivated(ServiceIndicator clicked)
    {
        // Disattiva tutti i toggle tranne quello cliccato
        foreach (var toggle in _toggles)
        {
            // Setting IsOn on the clicked toggle again is harmless only if it does not re-raise
            // OnActivated for an unchanged value.
            toggle.IsOn = toggle == clicked;
        }

        // Aggiorna stato interno
        SelectedToggle = clicked;

        // Notifica evento
        OnSelectedToggleChanged?.Invoke(clicked);
    }

    private void Reset()
    {
        _toggles = GetComponentsInChildren<ServiceIndicator>(true);
    }
}
