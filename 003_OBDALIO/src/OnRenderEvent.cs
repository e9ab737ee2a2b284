/*
 * Lets other code react to rendering stages of the Camera that this component must sit beside.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class OnRenderEvent : MonoBehaviour
{
    public class RenderImageEventArgs : EventArgs
    {
        public readonly RenderTexture Source;
        public readonly RenderTexture Destination;
        public RenderImageEventArgs(RenderTexture source, RenderTexture destination)
        {
            Source = source;
            Destination = destination;
        }
    }

    public event EventHandler OnPostRenderEvent;
    /// <summary>
    /// Unity calls this after the attached camera finishes rendering. The null check skips raising
    /// the event when nothing is subscribed.
    /// </summary>
    void OnPostRender()
    {
        if (OnPostRenderEvent != null)
        {
            OnPostRenderEvent(this, EventArgs.Empty);
        }
    }

    public event EventHandler OnPreRenderEvent;

    public event EventHandler<RenderImageEventArgs> OnRenderImageEvent;
}
