/*
 * Holds a dialog's OK and Cancel buttons and name field, filled from child components on reset.
 */
using System.Linq;
using OBDALIO;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using UnityEngine;
using UnityEngine.UI;

public class AddTrackedObjectDialog : MonoBehaviour
{
    public Button OkButton;
    public Button CancelButton;

    /// <summary>
    /// The NameInput on the UI
    /// </summary>
    public InputField NameInput;

    private void Reset()
    {
        var buttons = GetComponentsInChildren<Button>();
        OkButton = buttons.FirstOrDefault();
        // The second child button becomes Cancel; with only one button, Cancel stays null.
        CancelButton = buttons.Length > 1 ? buttons[1] : null;
        NameInput = GetComponentInChildren<InputField>();
    }
}
