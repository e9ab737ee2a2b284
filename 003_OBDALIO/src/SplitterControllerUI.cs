/*
 * Lets the user drag a splitter to resize two sibling panels inside a shared parent by moving
 * their anchors. Reset fills in the parent and the two neighbouring siblings when they are unset.
 * OnDrag turns the pointer position into a fraction of the parent and writes it to panel1's upper
 * anchor and panel2's lower anchor, so the two panels meet at the splitter. The enter, exit and
 * drag handlers each set a flag and then call SetCursor, which reads both flags to pick the
 * cursor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SplitterControllerUI : MonoBehaviour, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// Only the Horizontal value is tested; any other value moves the vertical anchors instead.
    /// </summary>
    public UnityEngine.UIElements.ScrollViewMode Mode = UnityEngine.UIElements.ScrollViewMode.Horizontal;
    public RectTransform panel1;
    public RectTransform panel2;
    public RectTransform parent;

    public Texture2D Cursor;
    public Vector2 cursorHotspot = new Vector2(16, 16);

    public Texture2D DefaultCursor;
    CursorMode cursorMode = CursorMode.ForceSoftware;

    bool _isEntered;
    bool _isDragging;

    // Quando aggiungi lo splitter agli oggetti, riassegna automaticamente i panel e il parent --> chiamare l'onReset di Unity
    private void Reset()
    {
        // Puntiamo all'indice dello splitter attuale per trovare i panel e il parent
        int splitterIndex = this.transform.GetSiblingIndex();

        // Neighbours are chosen by sibling order: a splitter at index 2 takes child 1 as panel1
        // and child 3 as panel2, and fields already assigned are kept.
        int index1 = splitterIndex - 1;
        int index2 = splitterIndex + 1;

        // Prendiamo il RectTransform attuale
        if (!parent)
        {
            parent = this.transform.parent as RectTransform;
        }

        // Assegnamento del pannello 1 e 2
        if (!panel1 && index1 >= 0)
        {
            panel1 = parent.GetChild(index1) as RectTransform;
        }

        if (!panel2 && index2 < parent.childCount)
        {
            panel2 = parent.GetChild(index2) as RectTransform;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!parent || !panel1 || !panel2)
        {
            Debug.LogError("Cannot drag, some of the fields are null.");
            return;
        }

        // Local point of the parent
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, eventData.position, eventData.pressEventCamera, out localPoint);

        // Converts the parent-local point to a 0..1 fraction of the parent: with width 800, pivot
        // 0.5 and local x 200, 200/800 + 0.5 = 0.75.
        float localX = localPoint.x / parent.rect.width + parent.pivot.x;
        float localY = localPoint.y / parent.rect.height + parent.pivot.y;

        // Clamping keeps each panel at least a tenth of the parent; dragging to local x -400 gives
        // 0, which is raised to 0.1.
        localX = Mathf.Clamp(localX, 0.1f, 0.9f);
        localY = Mathf.Clamp(localY, 0.1f, 0.9f);

        if (Mode == UnityEngine.UIElements.ScrollViewMode.Horizontal)
        {
            // Anchor Max (0, 0) -> (1, 1)
            panel1.anchorMax = new Vector2(localX, panel1.anchorMax.y);
            panel2.anchorMin = new Vector2(localX, panel2.anchorMin.y);
        }
        else
        {
            panel1.anchorMax = new Vector2(panel1.anchorMax.x, localY);
            panel2.anchorMin = new Vector2(panel2.anchorMin.x, localY);
        }
    }

    private void SetCursor()
    {
        // The custom cursor stays while either flag is set, so it persists during a drag even
        // after the pointer leaves the splitter.
        if (!_isDragging && !_isEntered)
        {
            UnityEngine.Cursor.SetCursor(DefaultCursor, Vector2.zero, cursorMode);
            return;
        }

        UnityEngine.Cursor.SetCursor(Cursor, cursorHotspot, cursorMode);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isEntered = true;
        SetCursor();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isEntered = false;
        SetCursor();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _isDragging = true;
        SetCursor();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _isDragging = false;
        SetCursor();
    }
}
