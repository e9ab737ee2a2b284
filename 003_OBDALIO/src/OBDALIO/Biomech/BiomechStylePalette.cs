/*
 * Holds the colors, alphas and label formatting used to draw joint angles. It can be created as an
 * asset from the editor menu, and the visualizer makes an in-memory instance with these defaults
 * when none is assigned.
 */
using UnityEngine;

namespace OBDALIO.Biomech
{
    [CreateAssetMenu(menuName = "OBDALIO/Biomech Style Palette", fileName = "BiomechStylePalette")]
    public sealed class BiomechStylePalette : ScriptableObject
    {
        public Color abduction = new Color(1f, 0.85f, 0.20f, 1f);
        public Color adduction = new Color(1f, 0.60f, 0.20f, 1f);
        public Color flexion   = new Color(0f, 1f, 1f, 1f);
        public Color extension = new Color(0f, 0.6f, 1f, 1f);

        public Color intRotation = new Color(0.8f, 0.2f, 0.8f, 1f);
        public Color extRotation = new Color(0.6f, 0.2f, 1f, 1f);

        public bool showLegend = false;
        public Color Label = Color.white;

        public Color secondary        = new Color(0.7f, 0.7f, 0.7f, 1f);
        public Color undefined        = new Color(0.5f, 0.5f, 0.5f, 0.6f);
        public Color lowConfidence    = new Color(1f, 1f, 0.2f, 0.8f);

        public Color axes  = Color.white;
        public Color origins = new Color(1f, 1f, 1f, 0.5f);

        public float primaryAlpha   = 1.0f;
        public float secondaryAlpha = 0.7f;
        public float undefinedAlpha = 0.5f;

        /// <summary>
        /// Composite format with one argument, so "{0:0}" rounds to whole degrees and 37.6 becomes
        /// "38°".
        /// </summary>
        public string  angleFormat    = "{0:0}°";
        public bool    compactLabels  = true;
    }
}
