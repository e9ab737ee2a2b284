/*
 * Ties each configured toggle to one item, so that checking a toggle shows only that item in the
 * property grid. Start checks that the grid field is assigned and then registers one listener per
 * toggle.
 */
using OBDALIO;
using OBDALIO.PropertyGrid;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PropertyGridController : MonoBehaviour
{
    public OBDALIO.PropertyGrid.PropertyGrid PropertyGrid;
    public ToggleItem[] ToggleItems;

    void Start()
    {
        this.AreFieldsAssigned(nameof(PropertyGrid));
        foreach (var toggleItem in ToggleItems)
        {
            AddToggleListener(toggleItem);
        }
    }

    private void AddToggleListener(ToggleItem toggle)
    {
        toggle.Toggle.onValueChanged.AddListener(delegate (bool isChecked)
        {
            // Unchecking does nothing, so the grid keeps showing the last checked item.
            if (isChecked)
            {
                PropertyGrid.Items = new MonoBehaviour[] { toggle.Item };
            }
        });
    }

    [Serializable]
    public class ToggleItem
    {
        public Toggle? Toggle = null;
        public MonoBehaviour? Item = null;
    }
}
