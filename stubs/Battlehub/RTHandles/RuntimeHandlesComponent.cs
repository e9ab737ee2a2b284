// Stand-in for Battlehub's runtime handles (Battlehub.RTHandles): the component that holds the handles' shared settings; only the members the project calls.
using UnityEngine;

namespace Battlehub.RTHandles
{
    public partial class RuntimeHandlesComponent : MonoBehaviour
    {
        public static void InitializeIfRequired(ref RuntimeHandlesComponent component)
        {
            if (component == null)
            {
                component = new GameObject(nameof(RuntimeHandlesComponent)).AddComponent<RuntimeHandlesComponent>();
            }
        }
    }
}
