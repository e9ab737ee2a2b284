// Stand-in for the Unity engine (UnityEngine): integer ranges (start, length), only the members the project calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct RangeInt
    {
        public int start;
        public int length;

        public RangeInt(int start, int length)
        {
            this.start = start;
            this.length = length;
        }

        public int end => start + length;
    }
}
