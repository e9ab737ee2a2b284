/*
 * Value structs describing one world-space text label and one line segment to draw, each with a
 * color and a valid flag.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    public struct LabelSpec
    {
        public Vector3 worldPos;
        public string text;
        public Color color;
        public bool billboard;
        public float size;
        public bool valid;
    }

    public struct LineSpec
    {
        public Vector3 from;
        public Vector3 to;
        public Color color;
        public bool valid;
    }
}
