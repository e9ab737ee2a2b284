/// <summary>
/// Returns the length of the bone between two joints given by index.
/// </summary>
public interface IBoneLengthEstimator
{
    float GetLength(int from, int to);
}
