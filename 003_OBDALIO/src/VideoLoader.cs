/*
 * Plays the video at Url into a RawImage and lets keys and a slider control it. Start loads the
 * video, and once preparation finishes OnVideoPrepared creates a RenderTexture matching the video
 * size, routes the player into it and starts playback. Space toggles play and pause, the arrow
 * keys step one frame, and the slider seeks. The RenderTexture is released in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Init reads both components from this GameObject, and the attribute guarantees they exist.
/// </summary>
[RequireComponent(typeof(VideoPlayer), typeof(RawImage))]
public class VideoLoader : MonoBehaviour
{
    [SerializeField] private VideoPlayer player;
    [SerializeField] private RawImage image;

    public Slider Slider;
    public string Url;

    private RenderTexture _renderTexture;

    private void Init()
    {
        player = GetComponent<VideoPlayer>();

        image = GetComponent<RawImage>();
    }

    private void Reset()
    {
        Init();
    }
    
    private void Start()
    {
        // Init runs again at Start so the references are set even if Reset never ran in the
        // editor.
        Init();
        
        LoadVideo();

        player.seekCompleted += Player_seekCompleted;
        
        Slider.onValueChanged.AddListener(OnSliderChanged);
    }

    private void LoadVideo()
    {
        player.url = Url;

        // Preparation is asynchronous; the video's width and height used for the texture are only
        // read once this callback fires.
        player.prepareCompleted += OnVideoPrepared;

        player.Prepare();
    }

    private void OnVideoPrepared(VideoPlayer vp)
    {
        // Sized from the prepared video; 24 is the depth-buffer bit count.
        _renderTexture = new RenderTexture((int)vp.width, (int)vp.height, 24);

        vp.targetTexture = _renderTexture;

        image.texture = _renderTexture;

        vp.Play();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (player.isPlaying)
                Pause();
            else
                Play();
        }

        if (Input.GetKeyDown(KeyCode.RightArrow))
            NextFrame();
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
            PreviousFrame();
    }

    public void Seek(float time)
    {
        player.time = time;
    }

    public void NextFrame()
    {
        Debug.Log($"Before Next frame Time: {player.time}, Frame: {player.frame}");

        // Advances by frame index; the log lines around it record time and frame before and after
        // the change.
        player.frame += 1;

        Debug.Log($"After Next frame Time: {player.time}, Frame: {player.frame}");
    }

    private System.Collections.IEnumerator PrevFrameCoroutine()
    {
        Debug.Log($"Before PreviousFrame Time: {player.time}, Frame: {player.frame}");

        var isCompleted = false;

        VideoPlayer.EventHandler onSeekCompleted = (p) => isCompleted = true;
        player.seekCompleted += onSeekCompleted;

        player.frame--;

        yield return new WaitUntil(() => isCompleted);

        isCompleted = false;
        player.frame--;

        yield return new WaitUntil(() => isCompleted);

        isCompleted = false;
        player.frame--;

        yield return new WaitUntil(() => isCompleted);

        isCompleted = false;
        player.frame--;
        
        yield return new WaitUntil(() => isCompleted);

        isCompleted = false;
        player.frame--;

        yield return new WaitUntil(() => isCompleted);

        isCompleted = false;
        player.frame--;

        yield return new WaitUntil(() => isCompleted);

        Debug.Log($"After WaitUntil Time: {player.time}, Frame: {player.frame}");

        player.seekCompleted -= onSeekCompleted;

        player.frame++;

        Debug.Log($"After PreviousFrame Time: {player.time}, Frame: {player.frame}");
    }

    public void PreviousFrame()
    {
        Debug.Log($"--PreviousFrame Time: {player.time}, Frame: {player.frame}");

        // Steps back by one frame's duration in seconds rather than by frame index, for example
        // 1/30 ≈ 0.033 s at 30 fps.
        player.time -= (1f / player.frameRate);

        Debug.Log($"++PreviousFrame Time: {player.time}, Frame: {player.frame}");
    }

    private void Player_seekCompleted(VideoPlayer source)
    {
        Debug.Log($"Player_seekCompleted Time: {player.time}, Frame: {player.frame}");
    }

    public void Pause()
    {
        player.Pause();

        Debug.Log($"Pause Time: {player.time}, Frame: {player.frame}");
    }

    public void Play()
    {
        player.Play();

        Debug.Log($"Pause Time: {player.time}, Frame: {player.frame}");
    }

    private void OnSliderChanged(float value)
    {
        // Treats the slider value as a fraction of the clip: 0.5 on a 120-second video seeks to 60
        // s.
        player.time = player.length * value;
    }

    private void OnDestroy()
    {
        // Detaches the preparation handler that LoadVideo added.
        if (player)
            player.prepareCompleted -= OnVideoPrepared;

        if (_renderTexture)
            _renderTexture.Release();
    }
}
