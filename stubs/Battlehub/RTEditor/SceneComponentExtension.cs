// Stand-in for Battlehub's runtime editor (Battlehub.RTEditor): the base of scene window extensions; there are no scene windows here, so nothing activates one.
using Battlehub.RTCommon;
using UnityEngine;

namespace Battlehub.RTEditor
{
    public partial class SceneComponentExtension : MonoBehaviour
    {
        protected virtual void OnSceneActivated(IRuntimeSceneComponent sceneComponent)
        {
        }
    }
}
