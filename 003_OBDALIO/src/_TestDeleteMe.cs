/*
 * Context-menu helper that logs, comma-separated, the names of the server's connected components
 * of type Template.
 */
using System.Linq;
using OBDALIO.GRPC.OMS;
using OBDALIO.Unity.SDK;
using UnityEngine;

public class _testDeleteMe : MonoBehaviour
{
    [ContextMenu("fdsaf")]
    public void StartStreaming()
    {
        var dl = ServiceManager.Server.ConnectedComponents.Where((c) => c.Type == ComponentType.Template).ToList();
        Debug.Log(string.Join(",", dl.Select((d) => d.Name).ToArray()));
    }
}
