/*
 * Forwards pointer clicks to public EventHandler delegates. Every click goes to OnAnyClick. A
 * click whose clickCount is exactly 2 then goes to OnMouseDoubleClick and to the handler for its
 * left, right or middle button, in that order.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
///  UI utility for handling pointer click events
/// </summary>
public class PointerClickHandler : MonoBehaviour, IPointerClickHandler
{   
    public EventHandler<PointerEventData> OnAnyClick;
    public EventHandler<PointerEventData> OnMouseDoubleClick;
    public EventHandler<PointerEventData> OnLeftMouseDoubleClick;
    public EventHandler<PointerEventData> OnRightMouseDoubleClick;
    public EventHandler<PointerEventData> OnMiddleMouseDoubleClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        // any click
        OnAnyClick?.Invoke(this, eventData);

        // A third click in a row has clickCount 3, so it raises only OnAnyClick.
        if (eventData.clickCount == 2)
        {
            OnMouseDoubleClick?.Invoke(this, eventData);

            // any button (left, right, middle)
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    OnLeftMouseDoubleClick?.Invoke(this, eventData);
                    break;

                case PointerEventData.InputButton.Right:
                    OnRightMouseDoubleClick?.Invoke(this, eventData);
                    break;

                case PointerEventData.InputButton.Middle:
                    OnMiddleMouseDoubleClick?.Invoke(this, eventData);
                    break;
            }
        }
    }
}
