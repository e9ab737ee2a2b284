/*
 * Saves and restores the values shown in a PropertyGrid as JSON preset files. The files live in
 * the user's application-data folder, or at any path the user picks in a file dialog. Start waits
 * for the grid to settle and merges its items, components and the skeleton consumer's nested
 * properties. It then writes the current values as "Default" and reads them back. Only after that
 * are the button listeners attached and the menu built. Presets are ordered by file creation time,
 * and the oldest one is treated specially: its menu button loses its EventTrigger, and
 * DeleteAllPresets keeps it.
 */
using OBDALIO;
using OBDALIO.MocapStudio;
using OBDALIO.PropertyGrid;
using OBDALIO.Unity.SDK;
using Battlehub.RTCommon;
using SFB;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class PropertyGridPresetsManager : MonoBehaviour {
    public PropertyGrid PropertyGrid;
    public Button PresetMenuItem;
    public Button PresetButtonPrefab;
    public RectTransform PresetPanel;
    public RectTransform PresetContainer;

    public Button SavePresetButton;
    public Button SavePresetToFileButton;
    public Button LoadPresetFromFileButton;
    public Button DeleteAllPresetsButton;

    public bool SaveCurrentSettings = true;

    static public readonly string PresetDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OBDALIO", "Presets", "Properties");

    static readonly ExtensionFilter[] ExtensionFilters = new ExtensionFilter[] {
        new ExtensionFilter("Preset", new string[] { "json" }),
        new ExtensionFilter("All files", new string[] { "*" }),
    };

    public string[] GetPresetNames() {
        // Directory.GetFiles throws if the folder is missing, which is why Start creates it first.
        // Ordering is oldest creation time first.
        return Directory
            .GetFiles(PresetDirectory, "*.json")
            .OrderBy(f => File.GetCreationTime(f))
            .ToArray()
            .Select(f => Path.GetFileNameWithoutExtension(f))
            .ToArray();
    }

    public IEnumerator Start() {
        if (!this.AreAllFieldsAssigned()) {
            yield break;
        }

        if (!Directory.Exists(PresetDirectory)) {
            Directory.CreateDirectory(PresetDirectory);
        }

        // The coroutine waits here until the grid reports it is no longer dirty.
        yield return new WaitUntil(() => !PropertyGrid.IsDirty);

        var items = PropertyGrid.Items.ToList();
        items.AddRange(PropertyGrid.Components);
        items.AddRange(SkeletonConsumer.Instance.GetNestedProperties());
        // Distinct removes objects that appear in more than one of the merged sources.
        PropertyGrid.Items = items.Distinct().ToArray();

        // This overwrites any earlier Default file with the current values, then loads it back
        // through the normal load path.
        SavePreset("Default");
        LoadPreset("Default");

        PresetMenuItem.onClick.AddListener(UpdatePresetMenu);
        // The method group binds to the parameterless SavePreset overload, because UnityAction
        // takes no arguments.
        SavePresetButton.onClick.AddListener(SavePreset);
        SavePresetToFileButton.onClick.AddListener(SavePresetToFile);
        LoadPresetFromFileButton.onClick.AddListener(LoadPresetFromFile);
        DeleteAllPresetsButton.onClick.AddListener(DeleteAllPresets);

        UpdatePresetMenu();
    }

    void OnPresetButton_Click(string presetName) {
        LoadPreset(presetName);
        PresetPanel.gameObject.SetActive(false);
    }

    void OnDeletePresetButton_Click(string presetName) {
        void OnAnswered(MessageBoxEventArgs e) {
            DeletePreset(presetName);
        }

        MessageBox.Show("Delete Preset", $"Are you sure you want to delete the preset \"{presetName}\"?\nThis action cannot be undone.", OnAnswered, null, "", false, "<b>Y</b>es", "<b>N</b>o", "", null, "", MessageBox.Icons.Warning);

        PresetPanel.gameObject.SetActive(false);
    }

    void UpdatePresetMenu() {
        PresetContainer.DestroyChildren();

        var presetNames = GetPresetNames();

        for (var i = 0; i < presetNames.Length; i++) {
            var preset = presetNames[i];
            var instance = Instantiate(PresetButtonPrefab, PresetContainer);
            // GetComponentsInChildren also returns the root's own Button at index 0, so index 1 is
            // the first descendant Button. Passing true includes inactive ones.
            var deleteButton = instance.GetComponentsInChildren<Button>(true)[1];

            foreach (var t in instance.GetComponentsInChildren<Text>()) {
                t.text = preset;
            }

            // The preset is a fresh local on every loop pass, so each lambda keeps its own name
            // rather than the last one.
            instance.onClick.AddListener(() => OnPresetButton_Click(preset));
            deleteButton.onClick.AddListener(() => OnDeletePresetButton_Click(preset));

            if (i == 0) {
                Destroy(instance.GetComponent<EventTrigger>());
            }
        }
    }

    public void SavePresetToFile(string fileName) {
        this.Log($"Saving preset to path: {Path.GetFullPath(fileName)}");

        var jsonObject = new JSONObject();

        // The JSON is laid out as { TypeName: { PropertyName: "value" } } with every value stored
        // as text. Two items of the same type with the same property write the same key, so the
        // later one overwrites the earlier.
        foreach (var i in PropertyGrid.PropertyUIByItemPropertyName) {
            var itemName = i.Key.Item1.GetType().Name;
            var key = i.Key.Item2;
            var value = i.Value.UIValue.ToString();

            if (!jsonObject.HasKey(itemName)) {
                jsonObject[itemName] = new JSONObject();
            }

            jsonObject[itemName][key] = value;
        }

        var sJson = jsonObject.ToString(4);

        File.WriteAllText(fileName, sJson);

        this.Log($"Preset saved to {Path.GetFullPath(fileName)}");
    }

    public void SavePreset(string presetName) {
        var fileName = Path.Combine(PresetDirectory, $"{presetName}.json");
        SavePresetToFile(fileName);
    }

    public void LoadPresetFromFile(string fileName) {
        var presetName = Path.GetFileNameWithoutExtension(fileName);

        this.Log($"Loading preset named: {presetName} from path: {Path.GetFullPath(fileName)}");

        var sJson = File.ReadAllText(fileName);

        LoadPresetFromJson(sJson);

        this.Log($"Preset: {presetName} loaded successfully.");
    }

    public void LoadPresetFromJson(string sJson) {
        var itemPropertyNameValue = JSON.Parse(sJson);

        var allowUndo = PropertyGrid.IsAllowUndo;
        // Undo is switched off while values are applied, so a whole preset load does not record
        // undo steps, and the caller's setting is restored afterwards.
        PropertyGrid.IsAllowUndo = false;

        // Keys are converted to type name and property name to match the saved JSON; items of the
        // same type that expose the same property share one key and all receive its value.
        var uiByTypeNameAndPropertyName = PropertyGrid.PropertyUIByItemPropertyName.ToLookup(i => new Tuple<string, string>(i.Key.Item1.GetType().Name, i.Key.Item2), i => i.Value);

        foreach (var typeKeyPair in itemPropertyNameValue.AsObject) {
            string typeName = typeKeyPair.Key;

            foreach (var propertyKeyPair in typeKeyPair.Value.AsObject) {
                string propertyName = propertyKeyPair.Key;
                var key = new Tuple<string, string>(typeName, propertyName);
                string value = propertyKeyPair.Value.Value;

                // Keys in the file with no matching UI are only logged. Grid properties the file
                // does not mention keep their current values.
                if (uiByTypeNameAndPropertyName.Contains(key)) {
                    foreach (var ui in uiByTypeNameAndPropertyName[key]) {
                        ui.UIValue = value;
                        // ViewToModel pushes the text value from the UI into the underlying item.
                        ui.ViewToModel();
                    }
                }
                else {
                    this.LogWarning($"Could not find item {typeName} with property name {propertyName}.");
                }
            }
        }

        PropertyGrid.IsAllowUndo = allowUndo;
    }

    public void LoadPreset(string presetName) {
        var fileName = Path.Combine(PresetDirectory, $"{presetName}.json");
        LoadPresetFromFile(fileName);
    }

    public void SavePreset() {
        void OnAnswered(MessageBoxEventArgs e) {
            // The typed text is used directly as the file name inside PresetDirectory. An existing
            // preset with that name is overwritten.
            SavePreset(e.InputFieldValue);
        }

        MessageBox.Show("Save Preset...", "Save layout name:", OnAnswered, null, "Preset", true, "<b>S</b>ave", "<b>C</b>ancel", "", null, "", null);
    }

    public void SavePresetToFile() {
        void OnAnswered(string url) {
            // An empty path comes back when the save dialog is dismissed, and nothing is written.
            if (string.IsNullOrEmpty(url)) {
                return;
            }
            SavePresetToFile(url);
        }

        StandaloneFileBrowser.SaveFilePanelAsync("Save Preset to File", "", "PresetName", ExtensionFilters, OnAnswered);
    }

    public void LoadPresetFromFile() {
        void OnAnswered(string[] paths) {
            // Multiselect is off, so only the first returned path is loaded.
            if (paths == null || paths.Length == 0) {
                return;
            }
            LoadPresetFromFile(paths.First());
        }

        StandaloneFileBrowser.OpenFilePanelAsync("Load Preset from File", "", ExtensionFilters, false, OnAnswered);
    }

    public void DeletePreset(string presetName) {
        // File.Delete does not throw when the file is already gone.
        File.Delete(Path.Combine(PresetDirectory, $"{presetName}.json"));
    }

    public void DeleteAllPresets() {
        void OnAnswered(MessageBoxEventArgs e) {
            var presetNames = GetPresetNames();
            // The loop starts at 1 so that the oldest preset by creation time is kept.
            for (var i = 1; i < presetNames.Length; i++) {
                DeletePreset(presetNames[i]);
            }
        }

        MessageBox.Show("Delete All Presets", "This will permanently delete all presets except the first one. This action cannot be undone. Are you sure?", OnAnswered, null, "", false, "<b>O</b>k", "<b>C</b>ancel", "", null, "", MessageBox.Icons.Warning);
    }
}
