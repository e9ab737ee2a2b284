/*
 * Loads a Barracuda model, runs it once on a 1-by-2 tensor of zeros, and prints 1 if the first
 * output is at least 0.5, otherwise 0, then disposes the tensors and the worker.
 */
using UnityEngine;
using Unity.Barracuda;

public class TestBarracuda : MonoBehaviour{
    public NNModel modelSource;
    // Start is called before the first frame update
    void Start()
    {
        var model = ModelLoader.Load(modelSource);
        var worker = WorkerFactory.CreateWorker(WorkerFactory.Type.ComputePrecompiled, model);
        var inputTensor = new Tensor(1, 2, new float[]{0f, 0f});
        worker.Execute(inputTensor);
        Tensor O = worker.PeekOutput();
        print("This is the output: " + (O[0] < 0.5 ? 0 : 1));
        inputTensor.Dispose();
        O.Dispose();
        worker.Dispose();
    }
}
