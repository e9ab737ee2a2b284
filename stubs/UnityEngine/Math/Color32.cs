// Stand-in for the Unity engine (UnityEngine): 8-bit RGBA colours, only the members the project calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }
}
