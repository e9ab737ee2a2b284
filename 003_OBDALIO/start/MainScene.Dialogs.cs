using System;
using System.Reflection;
using OBDALIO.Mocap;
using OBDALIO.Mocap.Menus;
using OBDALIO.MocapStudio;
using UnityEngine;
using UnityEngine.UI;

// The dialogs: the message box, the notification toasts (every error logged becomes one), the Help menu's
// About box, the update check with its download bar, the small file menu with Ctrl+O/S/Q, and the presets
// of the property grid's values.
public static partial class MainScene
{
    /// <summary>The setting that gives the update check its blob listing URL; without it no check runs.</summary>
    public const string UpdateListingUrlSetting = "UPDATE_LISTING_URL";

    public static MessageBoxView MessageBoxView { get; private set; }
    public static NotificationController Notifications { get; private set; }
    public static HelpMenuController HelpMenu { get; private set; }
    public static UpdateChecker UpdateChecker { get; private set; }
    public static PropertyGridPresetsManager Presets { get; private set; }

    static partial void BuildDialogs()
    {
        // Built inactive and woken at once, as a loaded scene is, so that each Awake finds its fields set.
        var dialogs = MainScene.Stretch(Panel("Dialogs"), 0, 0, 1, 1);
        dialogs.gameObject.SetActive(false);

        MessageBoxView = BuildMessageBox(dialogs);
        Notifications = BuildNotifications(dialogs);

        HelpMenu = Panel("Help Menu", dialogs).gameObject.AddComponent<HelpMenuController>();
        HelpMenu.AboutButton = MainScene.Button("About", HelpMenu.transform);

        UpdateChecker = BuildUpdateChecker(dialogs);

        var fileMenu = Panel("File Menu", dialogs).gameObject;
        fileMenu.AddComponent<FileMenuView>();
        fileMenu.AddComponent<ShortcutsHandler>();

        Presets = BuildPresets(dialogs);

        dialogs.gameObject.SetActive(true);
    }

    static MessageBoxView BuildMessageBox(RectTransform parent)
    {
        var box = MainScene.Stretch(Panel("Message Box", parent), 0.3f, 0.35f, 0.7f, 0.65f);
        box.gameObject.AddComponent<Image>();
        var view = box.gameObject.AddComponent<MessageBoxView>();
        view.CaptionText = Ui<Text>("Caption", box);
        view.MessageText = Ui<Text>("Message", box);
        view.IconImage = Ui<Image>("Icon", box);
        view.InputField = Ui<InputField>("Input", box);
        view.OkButton = MainScene.Button("OK", box);
        view.CancelButton = MainScene.Button("Cancel", box);
        view.ApplyButton = MainScene.Button("Apply", box);
        view.TriggerToggle = Ui<Toggle>("Don't Show Again", box);
        Ui<Text>("Label", view.TriggerToggle.transform);
        return view;
    }

    static NotificationController BuildNotifications(RectTransform parent)
    {
        var container = Panel("Notifications", parent);
        container.anchorMin = container.anchorMax = new Vector2(1, 0);
        container.pivot = new Vector2(1, 0);
        container.sizeDelta = new Vector2(400, 600);

        var popup = MainScene.Prefab("Notification");
        popup.sizeDelta = new Vector2(380, 80);
        popup.gameObject.AddComponent<Image>();
        var view = popup.gameObject.AddComponent<NotificationPopup>()
            .Set("_iconImage", Ui<Image>("Icon", popup))
            .Set("_titleText", Ui<Text>("Title", popup))
            .Set("_messageText", Ui<Text>("Message", popup))
            .Set("_closeButton", MainScene.Button("Close", popup))
            .Set("_canvasGroup", popup.gameObject.AddComponent<CanvasGroup>())
            .Set("_rectTransform", popup);
        var action = MainScene.Button("Action", popup);
        view.Set("_actionButton", action).Set("_actionButtonText", action.GetComponentInChildren<Text>(true));
        var repeats = Panel("Repeats", popup);
        Ui<Text>("Count", repeats);
        view.Set("_repeatsRectTransform", repeats);

        var controller = container.gameObject.AddComponent<NotificationController>()
            .Set("_notificationContainer", container)
            .Set("_notificationPrefab", view)
            .Set("_iconTextures", new[]
            {
                DialogScene.Icon(NotificationIcon.Info, new Color(0.2f, 0.4f, 0.8f)),
                DialogScene.Icon(NotificationIcon.Warning, new Color(0.9f, 0.6f, 0.1f)),
                DialogScene.Icon(NotificationIcon.Error, new Color(0.8f, 0.2f, 0.2f)),
                DialogScene.Icon(NotificationIcon.Question, new Color(0.3f, 0.6f, 0.3f)),
            });
        return controller;
    }

    // The presets of the property grid's values: their buttons are on the inspector's Presets tab, the manager
    // runs from the start, so the "Default" preset is saved whether or not the tab is shown.
    static PropertyGridPresetsManager BuildPresets(RectTransform parent)
    {
        var presets = Panel("Presets Manager", parent).gameObject.AddComponent<PropertyGridPresetsManager>();
        presets.PropertyGrid = PropertyGrid;
        presets.PresetMenuItem = MainScene.Button("Load Preset", PresetsPanel);
        presets.SavePresetButton = MainScene.Button("Save Preset", PresetsPanel);
        presets.SavePresetToFileButton = MainScene.Button("Save to File", PresetsPanel);
        presets.LoadPresetFromFileButton = MainScene.Button("Load from File", PresetsPanel);
        presets.DeleteAllPresetsButton = MainScene.Button("Delete All", PresetsPanel);
        presets.PresetPanel = Panel("Preset List", PresetsPanel);
        presets.PresetContainer = Panel("Content", presets.PresetPanel);
        presets.PresetPanel.gameObject.SetActive(false);
        presets.PresetMenuItem.onClick.AddListener(() => presets.PresetPanel.gameObject.SetActive(true));

        // A preset's button: its name, and the delete button as its first child button. The hover trigger
        // that shows the delete button is a placeholder, so the delete button always shows.
        var button = MainScene.Prefab("Preset").gameObject.AddComponent<Button>();
        button.gameObject.AddComponent<Image>();
        Ui<Text>("Label", button.transform);
        button.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        Ui<Button>("Delete", button.transform).gameObject.AddComponent<Image>();
        presets.PresetButtonPrefab = button;
        return presets;
    }

    static UpdateChecker BuildUpdateChecker(RectTransform parent)
    {
        // The checker hides its download panel, so it lives beside it.
        var checker = Panel("Update Checker", parent).gameObject.AddComponent<UpdateChecker>();
        var panel = MainScene.Stretch(Panel("Download", parent), 0.3f, 0, 0.7f, 0.1f);
        checker.DownloadPanel = panel;
        checker.DownloadStatusText = Ui<Text>("Status", panel);
        checker.DownloadProgressBar = Ui<ProgressBarView>("Progress", panel);
        checker.DownloadProgressBar.ProgressBar = MainScene.Stretch(Panel("Bar", checker.DownloadProgressBar.transform), 0, 0, 0, 1);
        checker.CancelDownloadButton = MainScene.Button("Cancel Download", panel);

        // The listing comes from the host's setting (a server on this machine); without one there is nothing to check.
        var url = Environment.GetEnvironmentVariable(UpdateListingUrlSetting);
        if (string.IsNullOrEmpty(url))
            checker.enabled = false;
        else
            checker.DownloadPageUrl = url;
        return checker;
    }
}

// Scene-building helpers of the dialogs.
file static class DialogScene
{
    // A notification icon with blank placeholder art.
    public static IconTexture Icon(NotificationIcon icon, Color background) =>
        new IconTexture { Icon = icon, Texture = new Sprite { name = icon.ToString() }, BackgroundColor = background };

}
