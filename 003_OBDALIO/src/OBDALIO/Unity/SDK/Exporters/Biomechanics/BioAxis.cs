/*
 * Picks a signed coordinate axis, or None at zero when no axis is chosen.
 */
namespace OBDALIO.Unity.SDK.Exporters.Biomechanics
{
    public enum BioAxis
    {
        None = 0,
        XPositive = 1,
        XNegative = 2,
        YPositive = 3,
        YNegative = 4,
        ZPositive = 5,
        ZNegative = 6,
    }
}
