/*
 * Callback type that reports a status text together with a float progress value.
 */
namespace OBDALIO.Unity.SDK.Exporters
{
    public delegate void ProgressEventHandler(string status, float progress);
}
