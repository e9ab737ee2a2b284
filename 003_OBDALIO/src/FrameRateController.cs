using UnityEngine;

public class FrameRateController : MonoBehaviour
{
    public int targetFrameRate = 120;

    // Start is called before the first frame update
    void Start()
    {
        // Applied only once at start; later inspector changes have no effect.
        Application.targetFrameRate = targetFrameRate;
    }
}
