/*
 * Shows one panel at a time and switches on the ServiceIndicator of the matching button, pairing
 * buttons and panels by array position. Awake wires each button to SwitchTab and applies the
 * serialized starting index, and the context menu entry reapplies that index.
 */
using System.Linq;
using OBDALIO.Unity.SDK;
using UnityEngine;

public class TabController : MonoBehaviour
{
    [Header("Tab Buttons")]
    [Tooltip("Buttons representing each tab.")]
    [SerializeField] private UnityEngine.UI.Button[] _tabButtons;

    [Header("Tab Panels")]
    [Tooltip("Panels corresponding to each tab.")]
    [SerializeField] private GameObject[] _tabPanels;

    [Header("Active Tab")]
    [Tooltip("Currently active tab index.")]
    [Range(0, 10)]
    [SerializeField] private int _activeTabIndex = 0;

    private ServiceIndicator[] _serviceIndicators;

    private void Awake()
    {
        for (int i = 0; i < _tabButtons.Length; i++)
        {
            // A per-iteration copy, so each listener passes its own index instead of the loop
            // variable's final value.
            int index = i;
            _tabButtons[i].onClick.AddListener(() => SwitchTab(index));
        }

        SwitchTab(_activeTabIndex);
    }

    [ContextMenu("SwitchTab")]
    public void SwitchTabContextMenu()
    {
        SwitchTab(_activeTabIndex);
    }

    public void SwitchTab(int index)
    {
        if (_serviceIndicators == null)
        {
            // Built lazily on the first call and cached, one indicator per button.
            _serviceIndicators = _tabButtons.Select(t => t.EnsureComponent<ServiceIndicator>()).ToArray();
        }
        // Out-of-range requests snap to the nearest tab: index 7 with three panels becomes 2.
        _activeTabIndex = Mathf.Clamp(index, 0, _tabPanels.Length - 1);

        for (int i = 0; i < _tabPanels.Length; i++)
        {
            bool isActive = i == _activeTabIndex;
            _tabPanels[i].SetActive(isActive);
        }

        for (int i = 0; i < _serviceIndicators.Length; i++)
        {
            bool isActive = i == _activeTabIndex;
            _serviceIndicators[i].IsOn = isActive;
        }
    }
}
