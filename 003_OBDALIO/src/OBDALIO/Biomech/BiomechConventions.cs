namespace OBDALIO.Biomech
{
    /// <summary>
    /// Only ShoulderAnglesCalculator takes these settings, and it does not read any of them.
    /// </summary>
    public sealed class BiomechConventions
    {
        /// Плечо: отсчёт от корпуса (thorax). 
        public bool ShoulderReferencedToThorax = true;

        /// Непрерывная амплитуда плеча вместо модульной abd/add.
        public bool UseContinuousAbduction = true;

        /// Ступня: относительно таза 
        public bool FootProgressionVsPelvis = true;
    }
}
