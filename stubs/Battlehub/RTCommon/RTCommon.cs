// Stand-in for Battlehub's runtime editor common parts (Battlehub.RTCommon): the scene component interface and the camera ray extension; only what the project uses.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public partial interface IRuntimeSceneComponent
    {
    }

    public static partial class CameraExtensions
    {
        public static Ray ScreenPointToRayEx(this Camera camera, Vector3 position) => camera.ScreenPointToRay(position);
    }
}

namespace Battlehub.RTCommon.EditorIcons
{
    // Only imported by the project; a namespace needs a type to exist.
    internal static class NamespacePlaceholder
    {
    }
}

namespace Battlehub.SL2
{
    // Only imported by the project; a namespace needs a type to exist.
    internal static class NamespacePlaceholder
    {
    }
}
