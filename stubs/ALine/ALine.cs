// Stand-in for the ALine drawing library (ALine): only imported by the project, so only the namespace.
namespace ALine
{
    // A namespace needs a type to exist.
    internal static class NamespacePlaceholder
    {
    }
}
