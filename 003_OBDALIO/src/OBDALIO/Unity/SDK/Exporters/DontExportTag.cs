using UnityEngine;

namespace OBDALIO.Unity.SDK.Exporters
{
    /// <summary>
    /// Marks an object that the exporters leave out, with everything under it.
    /// </summary>
    public class DontExportTag : MonoBehaviour
    {
    }
}
