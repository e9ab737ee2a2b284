/*
 * Empty component with no behaviour of its own; it serves only as a marker.
 */
using UnityEngine;

namespace OBDALIO.Unity.SDK.Exporters
{
    public class BakeMeshOnExportTag : MonoBehaviour
    {

    }
}
