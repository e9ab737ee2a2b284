/*
 * Selects compact or indented form for JSON text output.
 */
namespace SimpleJSON
{
    public enum JSONTextMode
    {
        Compact = 0,
        Indent = 1,
    }
}
