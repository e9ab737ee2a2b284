/*
 * Swaps a search field's clear button and search icon depending on whether the text holds anything
 * besides spaces. Start hooks the field and button, then syncs once with the current text.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  UI utilitiy for handling Search Bar functionality
///  Toggles a clear search term button and search icon based on text input
/// </summary>
[RequireComponent(typeof(InputField))]
public class SearchBar : MonoBehaviour
{    
    public InputField InputField;
    public Button ClearButton;
    public Image SearchIcon;

    void Reset()
    {
        InputField = GetComponent<InputField>();
        ClearButton = GetComponentInChildren<Button>();
        // Picks the first child Image whose name contains "search", in any case, skipping this
        // object's own Image.
        SearchIcon = GetComponentsInChildren<Image>().FirstOrDefault(i => 
            i.name.ToLower().Contains("search") && 
            i.gameObject != this.gameObject);
    }

    void Start()
    {
        InputField.onValueChanged.AddListener(OnInputField_ValueChanged);

        // Setting the text to empty raises onValueChanged, which hides the button. Reselecting
        // keeps focus in the field so typing can continue.
        ClearButton.onClick.AddListener(() => {
            Clear();
            InputField.Select();
        });

        OnInputField_ValueChanged(InputField.text);
    }

    public void Clear()
    {
        InputField.text = string.Empty;
    }

    private void OnInputField_ValueChanged(string value)
    {
        // isEmptyTerm is true when the text contains something other than spaces. Only spaces are
        // stripped, so tabs still count as content.
        bool isEmptyTerm = !string.IsNullOrEmpty(value?.Replace(" ", ""));

        ClearButton.gameObject.SetActive(isEmptyTerm);
        SearchIcon.gameObject.SetActive(!isEmptyTerm);
    }
}
