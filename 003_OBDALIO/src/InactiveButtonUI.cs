/*
 * Polls a Button each frame and, when its interactable flag changes, recolors every listed Image
 * and Text with EnabledColor or DisabledColor. It also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  Utility for updating the colors of UI button widgets when their interactable state changes
/// </summary>
[RequireComponent(typeof(Button))]
[ExecuteInEditMode]
public class InactiveButtonUI : MonoBehaviour
{
    public Color EnabledColor = Color.white;
    public Color DisabledColor = Color.white;
    private Button _button;
    private bool _isInteractable;
    public Image[] Images;
    public Text[] Texts;

    private void Reset()
    {
        // Reset fills both arrays from this object and its children. That includes the Button's
        // own Image if it has one.
        Texts = GetComponentsInChildren<Text>();
        Images = GetComponentsInChildren<Image>();
    }

    private void SetColor(Color color)
    {
        if(Images != null)
        {
            for(int i = 0;i < Images.Length;i++)
            {
                Images[i].color = color;
            }
        }

        if(Texts != null)
        {
            for (int i = 0; i < Texts.Length; i++)
            {
                Texts[i].color = color;
            }
        }
    }

    private void Init()
    {
        _button = GetComponent<Button>();
        // Storing the opposite of the current state makes the first Update see a change and apply
        // the matching color at once.
        _isInteractable = !_button.interactable;
    }

    void Start()
    {
        Init();
    }

    void Update()
    {
        if (_isInteractable != _button.interactable)
        {
            _isInteractable = _button.interactable;
            SetColor(_button.interactable ? EnabledColor : DisabledColor);
        }
    }
}
