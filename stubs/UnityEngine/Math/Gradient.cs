// Stand-in for the Unity engine (UnityEngine): colour gradients, only the members the project calls.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0
    }

    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;
    }

    [Serializable]
    public partial class Gradient
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        // Colour keys blended linearly; the alpha keys keep the engine's default of fully opaque.
        public Color Evaluate(float time)
        {
            if (m_ColorKeys.Length == 0) return Color.white;
            Color c = m_ColorKeys[m_ColorKeys.Length - 1].color;
            if (time <= m_ColorKeys[0].time)
            {
                c = m_ColorKeys[0].color;
            }
            else
            {
                for (int i = 1; i < m_ColorKeys.Length; i++)
                {
                    GradientColorKey k0 = m_ColorKeys[i - 1], k1 = m_ColorKeys[i];
                    if (time <= k1.time)
                    {
                        float s = k1.time > k0.time ? (time - k0.time) / (k1.time - k0.time) : 1f;
                        c = Color.Lerp(k0.color, k1.color, s);
                        break;
                    }
                }
            }
            c.a = 1f;
            return c;
        }
    }
}
