/*
 * Holds a cursor texture and hotspot that UI components apply with SetCursor, with value equality
 * so two configs can be compared.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace OBDALIO.MocapUI
{
    [System.Serializable]
    public struct CursorConfig : System.IEquatable<CursorConfig>
    {
        public Texture2D Texture;
        public Vector2 Hotspot;
        public CursorMode Mode;
        
        /// <summary>
        /// Logs the calling member's name, filled in by CallerMemberName, and the texture name or
        /// "None". It then applies the texture and hotspot as a software cursor.
        /// </summary>
        public void SetCursor([CallerMemberName] string caller = "")
        {
            var textureName = Texture != null ? Texture.name : "None";
            Debug.Log($"SetCursor called by {caller}. Cursor: {textureName}");
            Cursor.SetCursor(Texture, Hotspot, CursorMode.ForceSoftware);
        }
        
        /// <summary>
        /// Textures match only when they are the same object reference; Hotspot and Mode must also
        /// be equal.
        /// </summary>
        public bool Equals(CursorConfig other)
        {
            return ReferenceEquals(Texture, other.Texture) && Hotspot == other.Hotspot && Mode == other.Mode;
        }

        public static bool operator ==(CursorConfig lhs, CursorConfig rhs)
        {
            return lhs.Equals(rhs);
        }
        
        public static bool operator !=(CursorConfig lhs, CursorConfig rhs)
        {
            return !lhs.Equals(rhs);
        }
        
        public override bool Equals(object obj)
        {
            return obj is CursorConfig other && Equals(other);
        }
        
        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the three field hashes with a multiplier of 31 in an unchecked block,
                // so overflow wraps. A null texture contributes 0.
                var hashCode = 527 + (Texture != null ? Texture.GetHashCode() : 0);
                hashCode = hashCode * 31 + Hotspot.GetHashCode();
                hashCode = hashCode * 31 + Mode.GetHashCode();
                return hashCode;
            }
        }
    }
}
