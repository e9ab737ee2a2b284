/*
 * On Start, adds its own RectTransform as a tab to the root region of the assigned DockPanel,
 * using the configured icon, title and split type. It logs a warning and does nothing more if no
 * DockPanel is set. Every frame it also finds a RuntimeHandlesComponent in the scene and passes it
 * to InitializeIfRequired.
 */
using OBDALIO.Unity.SDK;
using Battlehub.RTHandles;
using Battlehub.UIControls.DockPanels;
using UnityEngine;

namespace OBDALIO.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class DockablePanel : MonoBehaviour
    {
        [Tooltip("The DockPanel this UI element should be docked into.")]
        [SerializeField] private DockPanel _dockPanel;

        [Tooltip("The icon to display in the tab header.")]
        [SerializeField] private Sprite _icon;

        [Tooltip("The title to display on the docked tab.")]
        [SerializeField] private string _title = "Docked Panel";

        [Tooltip("The region split type (Left, Right, Top, Bottom, or None).")]
        [SerializeField] private RegionSplitType _splitType = RegionSplitType.Left;

        public GameObject ManipulationObject;

        void Start()
        {
            Dock();
        }

        void Dock()
        {
            if (_dockPanel == null)
            {
                this.LogWarning("DockablePanel: No DockPanel assigned.");
                return;
            }

            // Add this UI element to the dock panel.
            _dockPanel.RootRegion.Add(
                    _icon,
                    _title,
                    this.GetComponent<RectTransform>(),
                    false,
                    _splitType,
                    0.3f,
                    true,
                    true,
		            true
                );

            this.Log($"DockablePanel: Successfully docked '{_title}'.");
        }

        void Update()
        {
            // The scene is searched every frame. The reference is passed by ref, so
            // InitializeIfRequired may replace it, including when none was found.
            var manipulator = FindObjectOfType<RuntimeHandlesComponent>();
            RuntimeHandlesComponent.InitializeIfRequired(ref manipulator);
        }
    }
}
