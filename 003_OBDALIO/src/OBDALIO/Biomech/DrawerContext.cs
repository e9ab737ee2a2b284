/*
 * Bundles the inputs handed to a drawer: bone estimator, segment frames, body angles, numeric
 * settings, palette and a global radius scale.
 */
namespace OBDALIO.Biomech
{
    public struct DrawerContext
    {
        public IHumanBonePositionEstimator Estimator;
        public SegmentFrames Frames;
        public FullBodyAngles Angles;
        public NumericsSettings Num;
        public BiomechStylePalette Palette;
        public float GlobalRadiusScale;
    }
}
