using System;

namespace OBDALIO.Mocap.Filters
{
    [Serializable]
    public class KalmanConstantAccelerationParameters
    {
        /// <summary>
        /// Variance of the unmodelled jerk ((m/s³)²): larger follows changes of acceleration
        /// sooner, smaller smooths more.
        /// </summary>
        public float ProcessNoise = 2000f;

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
        /// Variance of the velocity ((m/s)²) and of the acceleration ((m/s²)²) when the filter
        /// starts.
        /// </summary>
        public float InitialDerivativeVariance = 1f;
    }

    /// <summary>
    /// Position, velocity and acceleration; the acceleration is expected to stay constant between
    /// measurements.
    /// </summary>
    public class KalmanConstantAcceleration : KalmanFilter3D
    {
        private readonly KalmanConstantAccelerationParameters _parameters;

        public KalmanConstantAcceleration(KalmanConstantAccelerationParameters parameters) : base(3)
        {
            _parameters = parameters ?? new KalmanConstantAccelerationParameters();
        }

        protected override double MeasurementNoise => _parameters.MeasurementNoise;
        protected override double MinConfidence => _parameters.MinConfidence;
        protected override double MaxTimeStep => _parameters.MaxTimeStep;
        protected override double InitialDerivativeVariance => _parameters.InitialDerivativeVariance;

        protected override double[,] Transition(double dt)
        {
            return new double[,]
            {
                { 1, dt, dt * dt / 2 },
                { 0, 1, dt },
                { 0, 0, 1 },
            };
        }

        // Jerk as white noise held over the step.
        protected override double[,] ProcessNoise(double dt)
        {
            double q = _parameters.ProcessNoise, dt2 = dt * dt, dt3 = dt2 * dt, dt4 = dt3 * dt, dt5 = dt4 * dt, dt6 = dt5 * dt;
            return new double[,]
            {
                { q * dt6 / 36, q * dt5 / 12, q * dt4 / 6 },
                { q * dt5 / 12, q * dt4 / 4, q * dt3 / 2 },
                { q * dt4 / 6, q * dt3 / 2, q * dt2 },
            };
        }
    }
}
