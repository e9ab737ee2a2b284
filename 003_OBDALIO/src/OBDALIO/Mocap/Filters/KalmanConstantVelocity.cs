using System;

namespace OBDALIO.Mocap.Filters
{
    [Serializable]
    public class KalmanConstantVelocityParameters
    {
        /// <summary>
        /// Variance of the unmodelled acceleration ((m/s²)²): larger follows quick moves sooner,
        /// smaller smooths more.
        /// </summary>
        public float ProcessNoise = 50f;

        /// <summary>
        /// Variance of a measurement at full confidence (m²); 1e-4 is a 1 cm standard deviation.
        /// </summary>
        public float MeasurementNoise = 1e-4f;

        public float MinConfidence = 0.1f;

        /// <summary>
        /// Seconds; a longer gap starts the filter anew.
        /// </summary>
        public float MaxTimeStep = 0.5f;

        /// <summary>
        /// Variance of the velocity when the filter starts ((m/s)²).
        /// </summary>
        public float InitialVelocityVariance = 1f;
    }

    /// <summary>
    /// Position and velocity; the velocity is expected to stay constant between measurements.
    /// </summary>
    public class KalmanConstantVelocity : KalmanFilter3D
    {
        private readonly KalmanConstantVelocityParameters _parameters;

        public KalmanConstantVelocity(KalmanConstantVelocityParameters parameters) : base(2)
        {
            _parameters = parameters ?? new KalmanConstantVelocityParameters();
        }

        protected override double MeasurementNoise => _parameters.MeasurementNoise;
        protected override double MinConfidence => _parameters.MinConfidence;
        protected override double MaxTimeStep => _parameters.MaxTimeStep;
        protected override double InitialDerivativeVariance => _parameters.InitialVelocityVariance;

        protected override double[,] Transition(double dt)
        {
            return new double[,]
            {
                { 1, dt },
                { 0, 1 },
            };
        }

        // Acceleration as white noise held over the step.
        protected override double[,] ProcessNoise(double dt)
        {
            double q = _parameters.ProcessNoise, dt2 = dt * dt, dt3 = dt2 * dt, dt4 = dt3 * dt;
            return new double[,]
            {
                { q * dt4 / 4, q * dt3 / 2 },
                { q * dt3 / 2, q * dt2 },
            };
        }
    }
}
