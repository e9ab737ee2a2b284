/*
 * Moves UI focus through the Selectables array when Tab is released, backwards when InputEx
 * reports shift, wrapping at both ends.
 */
using System;
using OBDALIO.MocapStudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabNavigator : MonoBehaviour
{
    [SerializeField] public Selectable[] Selectables;

    private void Navigate(int direction)
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        Selectable current = selected ? selected.GetComponent<Selectable>() : null;

        int index = Array.IndexOf(Selectables, current);
        // If the focused object is not in the array, nothing is selected.
        if (index >= 0)
        {
            // Adding the length keeps the result non-negative: going back from 0 with 4 entries
            // gives (0 - 1 + 4) % 4 = 3.
            int next = (index + direction + Selectables.Length) % Selectables.Length;
            Selectables[next].Select();
        }
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Tab))
        {
            int direction = InputEx.GetShiftKeys() ? -1 : 1;
            Navigate(direction);
        }
    }
}
