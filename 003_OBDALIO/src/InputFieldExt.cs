using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  Text input utility for improved character deletion 
/// </summary>
[RequireComponent(typeof(InputField))]
public class InputFieldExt : MonoBehaviour
{
    public InputField InputField;

    void Reset()
    {
        GetField();
    }

    // Start is called before the first frame update
    void Start()
    {
        GetField();
    }

    private void GetField()
    {
        InputField = GetComponent<InputField>();
    }

    // Update is called once per frame
    void Update()
    {
        if (InputField.isFocused)
        {
            // Detect backspace pressed
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                // Check if Ctrl is pressed
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    // Ctrl+Backspace removes back to the last space; the field's own Backspace
                    // handling may also act on the same key press.
                    DeleteWordBeforeCaret();
                }
            }
        }
    }

    private void DeleteWordBeforeCaret()
    {
        int caretPos = InputField.caretPosition; // Get caret position
        int startPos = caretPos; // Default value for text start

        if (caretPos > 0)
        {
            // The space itself is removed as well because startPos is the space's index; "ab cd|"
            // becomes "ab".
            int lastSpace = InputField.text.Substring(0, caretPos).LastIndexOf(' '); // Get last space char

            if (lastSpace >= 0) // Check the space char is found
            {
                startPos = lastSpace;
            }
            else
            {
                startPos = 0;
            }
        }

        // With the caret at 0, startPos equals caretPos and the text is unchanged.
        InputField.text = InputField.text.Substring(0, startPos) + InputField.text.Substring(caretPos);
        InputField.caretPosition = startPos;
    }
}
