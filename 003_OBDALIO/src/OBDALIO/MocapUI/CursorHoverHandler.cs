/*
 * Sets the hover cursor when the pointer enters this element and the default cursor when it
 * leaves, using the event system's enter and exit callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace OBDALIO.MocapUI
{
    public class CursorHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Tooltip("Cursor to apply when pointer enters.")]
        [SerializeField] 
        private CursorConfig _hoverCursor;
        
        [Tooltip("Cursor to revert to when pointer exits.")]
        [SerializeField] 
        private CursorConfig _defaultCursor;

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hoverCursor.SetCursor();
        }

        /// <summary>
        /// Exit always applies _defaultCursor, not whatever cursor was active before the pointer
        /// entered.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            _defaultCursor.SetCursor();
        }
    }
}
