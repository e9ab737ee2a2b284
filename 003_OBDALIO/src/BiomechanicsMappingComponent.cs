/*
 * Holds a BiomechanicsMapping on a Unity object, each component starting with its own new
 * instance.
 */
using OBDALIO.Unity.SDK.Exporters;
using OBDALIO.Unity.SDK.Exporters.Biomechanics;
using UnityEngine;

public class BiomechanicsMappingComponent : MonoBehaviour
{
    public BiomechanicsMapping Mapping = new BiomechanicsMapping();
}
