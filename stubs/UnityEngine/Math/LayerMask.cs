// Stand-in for the Unity engine (UnityEngine): layer masks and the built-in layer names, only the members the project calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct LayerMask
    {
        private static readonly string[] s_LayerNames = BuiltinLayers();
        private int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(s_LayerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }

        private static string[] BuiltinLayers()
        {
            string[] names = new string[32];
            for (int i = 0; i < names.Length; i++) names[i] = "";
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            // The user layer the project's settings add (the 2D pose overlays draw on it).
            names[8] = "Pose2D";
            return names;
        }
    }
}
