// Stand-in for the MathNet.Filtering library: online filters built by OnlineFilter.CreateLowpass, only the members the project calls.
using System;
using MathNet.Filtering.FIR;

namespace MathNet.Filtering
{
    public enum ImpulseResponse
    {
        Finite,
    }

    public abstract partial class OnlineFilter
    {
        // A windowed-sinc low-pass with 2 * (order / 2) + 1 taps (at least 3).
        public static OnlineFilter CreateLowpass(ImpulseResponse mode, double sampleRate, double cutoffRate, int order)
        {
            if (mode != ImpulseResponse.Finite)
            {
                throw new ArgumentException("Only finite impulse response filters are supported.", nameof(mode));
            }
            return new OnlineFirFilter(OnlineFirFilter.LowPassCoefficients(sampleRate, cutoffRate, Math.Max(1, order / 2)));
        }

        public abstract double ProcessSample(double sample);

        public virtual double[] ProcessSamples(double[] samples)
        {
            if (samples == null)
            {
                return null;
            }
            var result = new double[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                result[i] = ProcessSample(samples[i]);
            }
            return result;
        }

        public abstract void Reset();
    }
}
