/*
 * Names the body side, with Right at zero as the default value.
 */
namespace OBDALIO.Biomech
{
    public enum BodySide
    {
        Right = 0,
        Left = 1,
    }
}
