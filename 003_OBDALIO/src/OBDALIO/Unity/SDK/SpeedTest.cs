namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Marks a piece of work to be timed; the exporter only creates one.
    /// </summary>
    public class SpeedTest
    {
    }
}
