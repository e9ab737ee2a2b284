/*
 * Shows one selected tracked instance as a row with a color swatch and a label of its id and
 * position to two decimals. A deselect button appears only while the pointer hovers over the row,
 * and clicking it raises OnDeselectButtonClick with this view, so the owner can remove the row.
 */
using OBDALIO.Unity.SDK;
using static OBDALIO.Unity.SDK.ObjectDetectionConsumer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace OBDALIO.MocapUI
{
    public class SelectedMarkerView : MonoBehaviour
    {
        public UnityEvent<SelectedMarkerView> OnDeselectButtonClick;
        
        public Image ColorImage;
        public Text Label;
        public Button DeselectButton;
        
        public TrackedInstance Marker { get; private set; }

        /// <summary>
        /// The label is a snapshot taken at this call and does not follow later changes to the
        /// marker's position.
        /// </summary>
        public void Initialize(TrackedInstance marker)
        {
            Marker = marker;

            ColorImage.color = marker.Color;
            Label.text = $"{marker.Id}: ({marker.Position.x:N2}, {marker.Position.y:N2}, {marker.Position.z:N2})";
        }
        
        # region Unity Lifecycle
        
        void Start ()
        {
            // If any field is unassigned, no handlers are wired, so the deselect button never
            // reacts.
            if (!this.AreAllFieldsAssigned())
            {
                return;
            }
            
            var hoverHandler = this.EnsureComponent<HoverHandler>();
            hoverHandler.OnEnter.AddListener(this.OnPointerEnter);
            hoverHandler.OnExit.AddListener(this.OnPointerExit);
            
            DeselectButton.onClick.AddListener(() => OnDeselectButtonClick?.Invoke(this));

            // The image and label no longer take raycasts, so they cannot be the target of pointer
            // events.
            ColorImage.raycastTarget = false;
            Label.raycastTarget = false;

            DeselectButton.SetGameObjectActive(false);
        }
        
        # endregion Unity Lifecycle

        # region Hover Interface

        public void OnPointerEnter()
        {
            DeselectButton.SetGameObjectActive(true);
        }

        public void OnPointerExit()
        {
            DeselectButton.SetGameObjectActive(false);
        }

        # endregion Hover Interface
    }
}
