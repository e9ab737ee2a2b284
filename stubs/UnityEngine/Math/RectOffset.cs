// Stand-in for the Unity engine (UnityEngine): rectangle paddings, only the members the project calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public override string ToString() => "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
    }
}
