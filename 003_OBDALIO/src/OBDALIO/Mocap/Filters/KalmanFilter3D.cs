using System;

namespace OBDALIO.Mocap.Filters
{
    /// <summary>
    /// A linear Kalman filter over position and its time derivatives, run on x, y and z at once:
    /// the three axes share one motion model and one measurement noise, so they share the
    /// covariance as well. Subclasses give the transition and process noise for a time step.
    /// </summary>
    public abstract class KalmanFilter3D : IKalman3D
    {
        private readonly int _order;
        // State per axis: position, velocity[, acceleration].
        private readonly double[][] _state;
        private double[,] _covariance;
        private double _timestamp;
        private bool _isInitialized;

        protected KalmanFilter3D(int order)
        {
            _order = order;
            _state = new[] { new double[order], new double[order], new double[order] };
            _covariance = new double[order, order];
        }

        /// <summary>
        /// Variance of one measurement at full confidence (m²).
        /// </summary>
        protected abstract double MeasurementNoise { get; }

        /// <summary>
        /// Measurements below this confidence are not used; the filter only predicts.
        /// </summary>
        protected abstract double MinConfidence { get; }

        /// <summary>
        /// A longer gap between measurements, or time going back, starts the filter anew at the
        /// measurement.
        /// </summary>
        protected abstract double MaxTimeStep { get; }

        /// <summary>
        /// Variance of the derivatives (velocity, acceleration) when the filter starts.
        /// </summary>
        protected abstract double InitialDerivativeVariance { get; }

        protected abstract double[,] Transition(double dt);

        protected abstract double[,] ProcessNoise(double dt);

        public OBDALIO.Core.Vector3 Position => new OBDALIO.Core.Vector3
        {
            X = (float)_state[0][0],
            Y = (float)_state[1][0],
            Z = (float)_state[2][0],
        };

        public void Update(float x, float y, float z, double timestamp, float confidence)
        {
            var measurement = new double[] { x, y, z };
            var isMeasured = confidence >= MinConfidence && !float.IsNaN(x) && !float.IsNaN(y) && !float.IsNaN(z);
            var dt = timestamp - _timestamp;

            if (!_isInitialized || dt < 0 || dt > MaxTimeStep)
            {
                if (isMeasured)
                {
                    Reset(measurement, timestamp, confidence);
                }
                return;
            }

            if (dt > 0)
            {
                Predict(dt);
                _timestamp = timestamp;
            }

            if (isMeasured)
            {
                Correct(measurement, MeasurementNoise / Math.Min(confidence, 1f));
            }
        }

        private void Reset(double[] measurement, double timestamp, float confidence)
        {
            _covariance = new double[_order, _order];
            _covariance[0, 0] = MeasurementNoise / Math.Min(confidence, 1f);
            for (int i = 1; i < _order; i++)
            {
                _covariance[i, i] = InitialDerivativeVariance;
            }
            for (int axis = 0; axis < 3; axis++)
            {
                Array.Clear(_state[axis]);
                _state[axis][0] = measurement[axis];
            }
            _timestamp = timestamp;
            _isInitialized = true;
        }

        // x = F x, P = F P Fᵀ + Q
        private void Predict(double dt)
        {
            var f = Transition(dt);
            var q = ProcessNoise(dt);
            for (int axis = 0; axis < 3; axis++)
            {
                var x = _state[axis];
                var predicted = new double[_order];
                for (int i = 0; i < _order; i++)
                {
                    for (int j = 0; j < _order; j++)
                    {
                        predicted[i] += f[i, j] * x[j];
                    }
                }
                _state[axis] = predicted;
            }

            var fp = new double[_order, _order];
            for (int i = 0; i < _order; i++)
                for (int j = 0; j < _order; j++)
                    for (int k = 0; k < _order; k++)
                        fp[i, j] += f[i, k] * _covariance[k, j];

            var p = new double[_order, _order];
            for (int i = 0; i < _order; i++)
                for (int j = 0; j < _order; j++)
                {
                    for (int k = 0; k < _order; k++)
                        p[i, j] += fp[i, k] * f[j, k];
                    p[i, j] += q[i, j];
                }
            _covariance = p;
        }

        // The measurement is the position: H = [1 0 ...], so S = P00 + R and K = P[:,0] / S.
        private void Correct(double[] measurement, double noise)
        {
            var s = _covariance[0, 0] + noise;
            var gain = new double[_order];
            for (int i = 0; i < _order; i++)
            {
                gain[i] = _covariance[i, 0] / s;
            }

            for (int axis = 0; axis < 3; axis++)
            {
                var innovation = measurement[axis] - _state[axis][0];
                for (int i = 0; i < _order; i++)
                {
                    _state[axis][i] += gain[i] * innovation;
                }
            }

            // P = (I - K H) P
            var p = new double[_order, _order];
            for (int i = 0; i < _order; i++)
                for (int j = 0; j < _order; j++)
                    p[i, j] = _covariance[i, j] - gain[i] * _covariance[0, j];
            _covariance = p;
        }
    }
}
