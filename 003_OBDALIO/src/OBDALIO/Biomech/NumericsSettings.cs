/*
 * Tolerances shared across calculators: Eps is compared with squared lengths, and DeadBandDeg
 * snaps angles near 0 and ±180.
 */
namespace OBDALIO.Biomech
{
    public sealed class NumericsSettings
    {
        public float Eps = 1e-6f;
        public float DeadBandDeg = 2.0f;
        public float ProjectionMin = 1e-4f;
        public int ArcMinSegments = 12;
        public int ArcMaxSegments = 64;
    }
}
