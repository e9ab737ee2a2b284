// Stand-in for the Unity engine (UnityEngine): terrain detail and tree records that the save-load surrogates convert, only what 002_Meta uses.
namespace UnityEngine
{
    public enum DetailRenderMode
    {
        GrassBillboard = 0,
        VertexLit = 1,
        Grass = 2,
    }

    public partial class DetailPrototype
    {
        public float minWidth = 1f;
        public float maxWidth = 2f;
        public float minHeight = 1f;
        public float maxHeight = 2f;
        public float noiseSpread = 0.1f;
        public Color healthyColor = new Color(67f / 255f, 249f / 255f, 42f / 255f, 1f);
        public Color dryColor = new Color(205f / 255f, 188f / 255f, 26f / 255f, 1f);
        public DetailRenderMode renderMode = DetailRenderMode.Grass;
        public bool usePrototypeMesh;
    }

    public partial struct TreeInstance
    {
    }

    public partial class TreePrototype
    {
    }
}
