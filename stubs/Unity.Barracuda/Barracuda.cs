// Stand-in for Unity's Barracuda (Unity.Barracuda): no neural network engine, so a worker runs no layers and its output is a zero tensor of the shape the model asset declares.
using System;
using UnityEngine;

namespace Unity.Barracuda
{
    public partial class NNModel : ScriptableObject
    {
        // The output shape the asset declares; the stand-in holds no weights.
        public int[] outputShape = new int[0];
    }

    public partial class Model
    {
        internal int[] OutputShape;
    }

    public static partial class ModelLoader
    {
        public static Model Load(NNModel model) => new Model { OutputShape = (int[])model.outputShape.Clone() };
    }

    public partial class Tensor : IDisposable
    {
        private float[] _data;

        public Tensor(int n, int c, float[] srcData)
        {
            _data = new float[n * c];
            Array.Copy(srcData, _data, Math.Min(srcData.Length, _data.Length));
        }

        internal Tensor(int[] shape)
        {
            var length = 1;
            foreach (var d in shape)
            {
                length *= d;
            }
            _data = new float[shape.Length == 0 ? 0 : length];
        }

        public float this[int index] => _data[index];

        public void Dispose() => _data = Array.Empty<float>();
    }

    public partial interface IWorker : IDisposable
    {
        IWorker Execute(Tensor input);
        Tensor PeekOutput();
    }

    public static partial class WorkerFactory
    {
        public enum Type
        {
            ComputePrecompiled
        }

        public static IWorker CreateWorker(Type type, Model model) => new Worker(model);

        private sealed class Worker : IWorker
        {
            private readonly Model _model;
            private Tensor _output;

            public Worker(Model model) => _model = model;

            public IWorker Execute(Tensor input)
            {
                _output = new Tensor(_model.OutputShape);
                return this;
            }

            public Tensor PeekOutput() => _output;

            public void Dispose() => _output = null;
        }
    }
}
