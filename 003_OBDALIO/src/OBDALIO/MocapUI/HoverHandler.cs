/*
 * Raises OnEnter when the pointer enters. A coroutine then checks each frame whether the mouse is
 * still inside rect, and raises OnExit once it is not.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace OBDALIO.MocapUI
{
    public class HoverHandler : MonoBehaviour, IPointerEnterHandler
    {
        [SerializeField] private RectTransform rect;
        [SerializeField] private Camera uiCamera; // null for Screen Space - Overlay

        public UnityEvent OnEnter = new UnityEvent();
        public UnityEvent OnExit = new UnityEvent();

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnEnter.Invoke();
            // Stopping earlier watchers means a re-entry restarts the watch, and only one watcher
            // can raise OnExit when the pointer leaves.
            StopAllCoroutines();
            StartCoroutine(WatchPointerExit());
        }

        private System.Collections.IEnumerator WatchPointerExit()
        {
            while (RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, uiCamera))
            {
                yield return null;
            }

            OnExit.Invoke();
        }
    }
}
