using UnityEngine;

/// <summary>
/// Test script that logs two fixed messages and a random value in [0, 1] each frame.
/// </summary>
public class MyScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
          Debug.Log("One Thing");
          Debug.Log("Other Thing");
        Debug.Log(Random.value);
    }
}
