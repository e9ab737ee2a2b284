/*
 * Base for viewport context menus. Unity's Start and Update forward to the virtual OnStart and
 * OnUpdate, so subclasses can extend them. Each frame, an unmodified right-click raycasts through
 * Viewport and calls Show when the subclass's IsShouldShow accepts the hit. A click or Escape
 * outside the menu hides it.
 */
using System.Linq;
using OBDALIO;
using UnityEngine;

public class ContextMenuController : MonoBehaviour
{
    /// <summary>
    /// Static, so every controller shares it. Whichever Show ran last sets it, and Hide never
    /// clears it. While it is set, each controller closes its own menu on outside input.
    /// </summary>
    protected static ContextMenuController _activeMenu;

    public RectTransform ContextMenu;
    public Camera ViewportCamera;
    public RectTransform Viewport;

    protected virtual void OnStart()
    {
        if (!ViewportCamera)
        {
            ViewportCamera = Camera.main;
        }
        // A controller with unassigned fields disables itself, which stops Unity from calling its
        // Update. A valid one starts with its menu hidden.
        enabled = this.AreAllFieldsAssigned();

        if (enabled)
            Hide();
    }

    public virtual void Show()
    {
        ContextMenu.gameObject.SetActive(true);
        _activeMenu = this;
        // Places the menu's pivot at the mouse's screen position.
        ContextMenu.position = Input.mousePosition;
    }

    public virtual void Hide()
    {
        ContextMenu.gameObject.SetActive(false);
    }

    protected virtual void OnUpdate()
    {
        if (_activeMenu)
        {
            // True when the mouse is over any part of the menu; clicks outside close the menu.
            var isMouseOverMenu = ContextMenu.GetComponentsInChildren<RectTransform>().Any(r =>
            {
                return RectTransformUtility.RectangleContainsScreenPoint(r, Input.mousePosition);
            });

            if (!isMouseOverMenu)
            {
                // Any mouse button or Escape counts, so the same right-click can close one menu
                // and, further down, open another.
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.Escape))
                    Hide();
            }
        }

        if (Input.GetMouseButtonDown(1) && !OBDALIO.MocapStudio.InputEx.GetModifierKeys())
        {
            RaycastHit hitTest;
            if (Raycast(out hitTest) && IsShouldShow(hitTest))
            {
                Show();
            }
        }
    }

    protected bool Raycast(out RaycastHit hitTest)
    {
        hitTest = default(RaycastHit);
        // Returns false without casting when the viewport is missing or inactive in the hierarchy.
        return Viewport && Viewport.gameObject.activeInHierarchy && OBDALIO.MocapStudio.Extension.Raycast(Viewport, ViewportCamera, out hitTest);
    }

    public virtual bool IsShouldShow(RaycastHit hitTest)
    {
        return false;
    }

    void Start()
    {
        OnStart();
    }

    void Update()
    {
        OnUpdate();
    }
}
