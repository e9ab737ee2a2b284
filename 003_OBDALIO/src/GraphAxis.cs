/// <summary>
/// Selects one Cartesian axis, X, Y or Z, numbered from zero.
/// </summary>
public enum GraphAxis
{
    X = 0,
    Y = 1,
    Z = 2,
}
