// Stand-in for the Unity engine (TMPro, UnityEngine.TextCore): text records that the save-load surrogates convert, only what 002_Meta uses.
namespace TMPro
{
    public partial struct VertexGradient
    {
        public UnityEngine.Color topLeft;
        public UnityEngine.Color topRight;
        public UnityEngine.Color bottomLeft;
        public UnityEngine.Color bottomRight;
    }

    public partial struct FontAssetCreationSettings
    {
    }
}

namespace UnityEngine.TextCore
{
    public partial struct FaceInfo
    {
    }
}
