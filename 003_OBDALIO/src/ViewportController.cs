/*
 * Switches between viewport layouts, each a set of GameObjects shown together, chosen by a
 * keyboard shortcut or by one of the layout's buttons. Start shows the first layout and wires the
 * button clicks. Update checks the shortcuts each frame and applies the first one that fires.
 */
using System.Linq;
using OBDALIO.MocapStudio;
using UnityEngine;
using UnityEngine.UI;

public class ViewportController : MonoBehaviour
{
    [System.Serializable]
    public class ViewportShortcut
    {
        public KeyCode[] KeyCodes;
        public bool IsAlt;
        public bool IsCtrl;
        public bool IsShift;
        public GameObject[] ViewportItems;
        public Button[] Buttons;

        /// <summary>
        /// True only on the frame a listed key goes down with exactly the configured Alt, Shift and
        /// Ctrl state and no input field being edited; for example, with IsCtrl false the shortcut
        /// does not fire while Ctrl is held.
        /// </summary>
        public bool IsTriggered()
        {
            return !InputEx.IsEditingInputField()
                && IsAlt == InputEx.GetAltKeys()
                && IsShift == InputEx.GetShiftKeys()
                && IsCtrl == InputEx.GetControlKeys()
                && KeyCodes.Any(Input.GetKeyDown);
        }
    }

    public ViewportShortcut[] ViewportShortcuts;

    void Start()
    {
        var viewportShortcut = ViewportShortcuts?.FirstOrDefault();
        if(viewportShortcut != null)
        {
            SetViewport(viewportShortcut);
        }

        foreach (var viewport in ViewportShortcuts)
        {
            foreach (var button in viewport.Buttons)
            {
                // In C# 5 and later, foreach gives each iteration its own variable, so each button
                // captures and selects its own layout.
                button.onClick.AddListener(() => SetViewport(viewport));
            }
        }
    }

    void SetViewport(ViewportShortcut selectedViewport)
    {
        foreach (var viewport in ViewportShortcuts)
        {
            foreach (var item in viewport.ViewportItems)
            {
                // Every item of every layout is set, so only the selected layout's items stay
                // active.
                item.SetActive(viewport == selectedViewport);
                // Indicators are refreshed inside the item loop, so a layout with no items leaves
                // its buttons' indicators unchanged.
                foreach (var button in viewport.Buttons)
                {
                    var serviceIndicator = button.GetComponent<ServiceIndicator>();
                    if (serviceIndicator)
                    {
                        serviceIndicator.IsOn = viewport == selectedViewport;
                    }
                }
            }
        }
    }

    void Update()
    {
        var viewportShortcut = ViewportShortcuts?.FirstOrDefault((v) => v.IsTriggered());
        if (viewportShortcut != null)
        {
            SetViewport(viewportShortcut);
        }
    }
}
