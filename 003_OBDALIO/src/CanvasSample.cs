// Simple file browser sample
// Just drag any object and attach this script. That's all :)


using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Button is required because Start subscribes to its onClick, so GetComponent there finds one.
/// </summary>
[RequireComponent( typeof( Button ) )]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
{
    public Text output;
    public void OnPointerDown( PointerEventData eventData )
    { }
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener( OnClick );
    }

    private void OnClick() {
        // Opens a single-selection dialog filtered to the txt extension; an empty result loads
        // nothing.
        var paths = StandaloneFileBrowser.OpenFilePanel( "Title", "", "txt", false );
        if ( paths.Length > 0 ) {
            // Uri turns the absolute local path into a file URI, the form WWW loads from disk.
            StartCoroutine( OutputRoutine( new Uri( paths[ 0 ] ).AbsoluteUri ) );
        }
    }

    /// <summary>
    /// Yielding the WWW resumes the coroutine only after the load finishes, so text is read
    /// complete.
    /// </summary>
    private IEnumerator OutputRoutine( string url )
    {
        var loader = new WWW( url );
        yield return loader;
        output.text = loader.text;
    }
}

[RequireComponent( typeof( Button ) )]
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    public void OnPointerDown( PointerEventData eventData )
    { }
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener( OnClick );
    }

    private void OnClick() {
        // An empty extension filter with multiselect true allows several files of any type.
        var paths = StandaloneFileBrowser.OpenFilePanel( "Open File", "", "", true );
        if ( paths.Length > 0 ) {
            var uri = new List<string>( paths.Length );
            for ( int i = 0; i < paths.Length; ++i ) {
                uri.Add( new Uri( paths[ i ] ).AbsoluteUri );
            }
            StartCoroutine( OutputRoutine( uri.ToArray() ) );
        }
    }

    private IEnumerator OutputRoutine( string[] urlArr )
    {
        string outputText = "";

        // Files load one after another, each awaited before the next; texts are joined with no
        // separator and output is set once, after all of them.
        foreach ( var url in urlArr ) {
            var loader = new WWW( url );
            yield return loader;
            outputText += loader.text;
        }

        output.text = outputText;
    }
}

[RequireComponent( typeof( Button ) )]
public class CanvasSampleOpenFileImage : MonoBehaviour, IPointerDownHandler
{
    public RawImage output;

    public void OnPointerDown( PointerEventData eventData )
    { }
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener( OnClick );
    }

    private void OnClick() {
        // Same flow as the text loader, filtered to png, assigning the downloaded texture instead
        // of text.
        var paths = StandaloneFileBrowser.OpenFilePanel( "Title", "", "png", false );
        if ( paths.Length > 0 ) {
            StartCoroutine( OutputRoutine( new Uri( paths[ 0 ] ).AbsoluteUri ) );
        }
    }

    private IEnumerator OutputRoutine( string url )
    {
        var loader = new WWW( url );
        yield return loader;
        output.texture = loader.texture;
    }
}

[RequireComponent( typeof( Button ) )]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
    public Text output;
    /// <summary>
    /// Fixed content written to whatever path the save dialog returns.
    /// </summary>
    private string _data = "Example text created by StandaloneFileBrowser";
    public void OnPointerDown( PointerEventData eventData )
    { }
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener( OnClick );
    }

    public void OnClick()
    {
        // Suggests the name sample with the txt extension; a null or empty path writes nothing.
        var path = StandaloneFileBrowser.SaveFilePanel( "Title", "", "sample", "txt" );
        if ( !String.IsNullOrEmpty( path ) )
        {
            File.WriteAllText( path, _data );
        }
    }

}

[RequireComponent( typeof( Button ) )]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    private byte[] _textureBytes;

    /// <summary>
    /// Builds a 100 by 100 solid red PNG once, keeps only its bytes, and destroys the texture,
    /// since later saves need only the bytes.
    /// </summary>
    void Awake()
    {
        const int w = 100;
        const int h = 100;
        var tex = new Texture2D( w, h, TextureFormat.RGB24, false );
        for ( int x = 0; x < w; x++ )
        {
            for ( int y = 0; y < h; y++ )
            {
                tex.SetPixel( x, y, Color.red );
            }
        }
        tex.Apply();
        _textureBytes = tex.EncodeToPNG();
        Destroy( tex );
    }

    public void OnPointerDown( PointerEventData eventData ) { }

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener( OnClick );
    }

    public void OnClick()
    {
        var path = StandaloneFileBrowser.SaveFilePanel( "Title", "", "sample", "png" );
        if ( !String.IsNullOrEmpty( path ) )
        {
            // Every save writes the same image prepared in Awake.
            File.WriteAllBytes( path, _textureBytes );
        }
    }
}
