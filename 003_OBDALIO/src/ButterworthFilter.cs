/*
 * Smooths sampled signals with a low-pass finite-impulse-response filter built by
 * MathNet.Filtering for a fixed sample rate, cutoff and order. The float-array overload does the
 * filtering; the VectorKey, List<VectorKey>, System.Numerics.Vector3 and UnityEngine.Vector3
 * overloads split their input into X, Y and Z arrays, filter each array through it, and rebuild
 * the points. Every call resets the one shared filter first, so calls and axes don't carry history
 * into each other.
 */
using MathNet.Filtering;
using System.Collections.Generic;
using Assimp;
using MathNet.Filtering.FIR;
using System;


public class ButterworthFilter
{
    public double SampleRate { get; private set; }
    public double CutoffFrequency { get; private set; }
    public int Order { get; private set; }
    
    /// <summary>
    /// Shared by every overload; its state is rebuilt by Reset and priming on each float-array
    /// call.
    /// </summary>
    private readonly OnlineFilter _filter;

    public ButterworthFilter(double sampleRate, double cutoffFrequency, int order = 3)
    {
        SampleRate = sampleRate;
        CutoffFrequency = cutoffFrequency;
        Order = order;

        // The order value is passed straight to MathNet as the filter order.
        _filter = MathNet.Filtering.OnlineFilter.CreateLowpass(ImpulseResponse.Finite, sampleRate, cutoffFrequency, order);
    }

    public float[] ApplyFilter(float[] inputSignal)
    {
        // A null or empty input yields an empty array instead of throwing on inputSignal[0] below.
        if (inputSignal == null || inputSignal.Length == 0)
            return new float[0];
        
        
        // Reset drops history from the previous call, which is often a different axis of the same
        // vector data.
        _filter.Reset();
        // Prime the filter by feeding the first sample repeatedly.
        for (int i = 0; i < SampleRate; i++)
        {
            // Runs SampleRate times; at 60 Hz that is 60 copies of the first value, so the filter
            // history starts at that value rather than at zeros.
            _filter.ProcessSample(inputSignal[0]);
        }
        
        double[] inputDoubles = Array.ConvertAll(inputSignal, item => (double)item);
        // ProcessSamples returns one output per input, so the result has the same length as
        // inputSignal.
        double[] filteredSignalDoubles = _filter.ProcessSamples(inputDoubles);
        return Array.ConvertAll(filteredSignalDoubles, item => (float)item);
    }

    public VectorKey[] ApplyFilter(VectorKey[] inputSignal)
    {
        // The three axes go through separate calls, each resetting and priming the filter from its
        // own first value.
        int count = inputSignal.Length;
        float[] x = new float[count];
        float[] y = new float[count];
        float[] z = new float[count];
        for (int i = 0; i < count; i++)
        {
            x[i] = inputSignal[i].Value.X;
            y[i] = inputSignal[i].Value.Y;
            z[i] = inputSignal[i].Value.Z;
        }

        float[] xf = ApplyFilter(x);
        float[] yf = ApplyFilter(y);
        float[] zf = ApplyFilter(z);

        VectorKey[] filteredSignal = new VectorKey[count];
        for (int i = 0; i < count; i++)
        {
            // Only Value is filtered; each key keeps its original Time.
            filteredSignal[i] = new VectorKey(inputSignal[i].Time, new Vector3D(xf[i], yf[i], zf[i]));
        }

        return filteredSignal;
    }

    public List<VectorKey> ApplyFilter(List<VectorKey> inputSignal)
    {
        // Same as the array overload, but the result is a new list and the input list is left
        // unchanged.
        int count = inputSignal.Count;
        float[] x = new float[count];
        float[] y = new float[count];
        float[] z = new float[count];
        for (int i = 0; i < count; i++)
        {
            x[i] = inputSignal[i].Value.X;
            y[i] = inputSignal[i].Value.Y;
            z[i] = inputSignal[i].Value.Z;
        }

        float[] xf = ApplyFilter(x);
        float[] yf = ApplyFilter(y);
        float[] zf = ApplyFilter(z);

        List<VectorKey> filteredSignal = new List<VectorKey>(count);
        for (int i = 0; i < count; i++)
        {
            filteredSignal.Add(new VectorKey(inputSignal[i].Time, new Vector3D(xf[i], yf[i], zf[i])));
        }

        return filteredSignal;
    }

    public System.Numerics.Vector3[] ApplyFilter(System.Numerics.Vector3[] inputSignal)
    {
        float[] x = new float[inputSignal.Length];
        float[] y = new float[inputSignal.Length];
        float[] z = new float[inputSignal.Length];
        for (int i = 0; i < inputSignal.Length; i++)
        {
            x[i] = inputSignal[i].X;
            y[i] = inputSignal[i].Y;
            z[i] = inputSignal[i].Z;
        }

        float[] xf = ApplyFilter(x);
        float[] yf = ApplyFilter(y);
        float[] zf = ApplyFilter(z);

        // A new struct array starts with zero vectors; each component is then written in place.
        System.Numerics.Vector3[] filteredSignal = new System.Numerics.Vector3[inputSignal.Length];
        for (int i = 0; i < inputSignal.Length; i++)
        {
            filteredSignal[i].X = xf[i];
            filteredSignal[i].Y = yf[i];
            filteredSignal[i].Z = zf[i];
        }

        return filteredSignal;
    }

    public UnityEngine.Vector3[] ApplyFilter(UnityEngine.Vector3[] inputSignal)
    {
        float[] x = new float[inputSignal.Length];
        float[] y = new float[inputSignal.Length];
        float[] z = new float[inputSignal.Length];
        for (int i = 0; i < inputSignal.Length; i++)
        {
            x[i] = inputSignal[i].x;
            y[i] = inputSignal[i].y;
            z[i] = inputSignal[i].z;
        }

        float[] xf = ApplyFilter(x);
        float[] yf = ApplyFilter(y);
        float[] zf = ApplyFilter(z);

        // Elements are structs, so assigning x, y and z fills the array directly.
        var filteredSignal = new UnityEngine.Vector3[inputSignal.Length];
        for (int i = 0; i < inputSignal.Length; i++)
        {
            filteredSignal[i].x = xf[i];
            filteredSignal[i].y = yf[i];
            filteredSignal[i].z = zf[i];
        }

        return filteredSignal;
    }
}
