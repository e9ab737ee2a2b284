using UnityEngine;

/// <summary>
///  Color blindness filter applied to the rendered image
/// </summary>
[ExecuteInEditMode]
public class ColorBlindFilter : MonoBehaviour 
{
    public Material daltonizationMaterial;
    /// <summary>
    /// Without a material the image is copied through unchanged, so the filter can stay on the
    /// camera.
    /// </summary>
    void OnRenderImage (RenderTexture source, RenderTexture destination){
        if(daltonizationMaterial != null)
            Graphics.Blit (source, destination, daltonizationMaterial);
        else
            Graphics.Blit(source, destination);
    }
}
