/*
 * Serializable pairing of a notification icon kind with its sprite and background color, so that
 * Unity can store it in serialized fields.
 */
using System;
using UnityEngine;

namespace OBDALIO.MocapStudio
{
    [Serializable]
    public struct IconTexture
    {
        [Tooltip("The icon type represented by this texture.")]
        public NotificationIcon Icon;
        [Tooltip("The texture (sprite) associated with the icon.")]
        public Sprite Texture;
        [Tooltip("The background color associated with the icon.")]
        public Color BackgroundColor;
    }
}
