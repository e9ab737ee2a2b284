// Stand-in for Battlehub's save-load interfaces (Battlehub.RTSaveLoad2.Interface): only imported by the project, so only the namespace.
namespace Battlehub.RTSaveLoad2.Interface
{
    // A namespace needs a type to exist.
    internal static class NamespacePlaceholder
    {
    }
}
