// Stand-in for the MathNet.Filtering library: the FIR filter behind OnlineFilter.CreateLowpass, only the members the project calls.
using System;

namespace MathNet.Filtering.FIR
{
    public partial class OnlineFirFilter : OnlineFilter
    {
        readonly double[] _coefficients;
        readonly double[] _history;
        int _next;

        internal OnlineFirFilter(double[] coefficients)
        {
            _coefficients = (double[])coefficients.Clone();
            _history = new double[coefficients.Length];
        }

        // Convolves the sample with the last taps inputs (zeros before the first one).
        public override double ProcessSample(double sample)
        {
            _history[_next] = sample;
            double sum = 0;
            int index = _next;
            for (int k = 0; k < _coefficients.Length; k++)
            {
                sum += _coefficients[k] * _history[index];
                index = index == 0 ? _history.Length - 1 : index - 1;
            }
            _next = (_next + 1) % _history.Length;
            return sum;
        }

        public override void Reset()
        {
            Array.Clear(_history, 0, _history.Length);
            _next = 0;
        }

        // Sinc of the normalized cutoff under a Hamming window, scaled to unit gain at 0 Hz.
        internal static double[] LowPassCoefficients(double sampleRate, double cutoffRate, int halfOrder)
        {
            if (sampleRate <= 0 || cutoffRate <= 0 || cutoffRate >= sampleRate / 2)
            {
                throw new ArgumentOutOfRangeException(nameof(cutoffRate), "The cutoff must lie between 0 and half the sample rate.");
            }
            double nu = 2.0 * cutoffRate / sampleRate;
            int taps = 2 * halfOrder + 1;
            var c = new double[taps];
            double sum = 0;
            for (int i = 0; i < taps; i++)
            {
                int n = i - halfOrder;
                double sinc = n == 0 ? nu : Math.Sin(Math.PI * nu * n) / (Math.PI * n);
                double window = 0.54 - 0.46 * Math.Cos(2 * Math.PI * i / (taps - 1));
                c[i] = sinc * window;
                sum += c[i];
            }
            for (int i = 0; i < taps; i++)
            {
                c[i] /= sum;
            }
            return c;
        }
    }
}
