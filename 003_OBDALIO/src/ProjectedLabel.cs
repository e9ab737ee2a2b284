/*
 * Keeps a UI text element under Container positioned over this object's screen projection. Update
 * creates the element on first use through Init, copies the text and style each frame, and
 * converts the projected point plus Offset into Container's local space. OnDisable destroys the
 * element, so enabling the component again makes a new one.
 */
using OBDALIO;
using OBDALIO.Unity.SDK;
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class ProjectedLabel : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI _text;
    
    public Camera Camera;
    public RectTransform Container;
    
    public string Text;
    public Color Color = Color.white;
    public float FontSize = 22f;
    public Vector2 Offset = new(0, 0);
    public FontStyles FontStyle = FontStyles.Normal;
    
    void OnDisable()
    {
        if (_text)
        {
            // Destroy isn't allowed outside play mode, so the immediate form is used whenever the
            // code runs inside the editor.
            if(Application.isEditor)
                DestroyImmediate(_text.gameObject);
            else 
                Destroy(_text.gameObject);
        }
    }

    void Init()
    {
        // Init runs only when every field is assigned; otherwise _text stays unset and Update
        // returns.
        if (!this.AreAllFieldsAssigned())
        {
            this.LogError("Container is not set.");
            return;
        }

        var go = new GameObject("ProjectedLabel", typeof(TextMeshProUGUI));
        _text = go.GetComponent<TextMeshProUGUI>();
        _text.alignment = TextAlignmentOptions.MidlineLeft;
        _text.horizontalAlignment = HorizontalAlignmentOptions.Left;
        go.transform.SetParent(Container.transform, false);
    }
    
    void Update()
    {
        if (!Container || !Camera)
        {
            return;
        }

        if (!_text)
        {
            Init();
            if (!_text)
            {
                return;
            }
        }

        _text.text = Text;
        _text.color = Color;
        _text.fontStyle = FontStyle;
        _text.fontSize = FontSize;
        
        Vector3 screenPoint = Camera.WorldToScreenPoint(transform.position);
        // Offset is in screen pixels and shifts only x and y, since the cast gives z as 0. An
        // offset of (10,-5) moves the label 10 px right and 5 px down.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Container, screenPoint + (Vector3)Offset, Camera, out var uiPosition);

        _text.rectTransform.localPosition = uiPosition;
    }
}
