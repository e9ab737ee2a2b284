using TMPro;
using UnityEngine;

public class AdjustTimeScale : MonoBehaviour
{
    private TextMeshProUGUI textMesh;

    // Use this for initialization
    void Start()
    {
        textMesh = GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
        {
            // Rises in steps of 0.1 only while below 1. Float steps can land slightly off 1, which
            // the rounded text hides.
            if (Time.timeScale < 1f)
            {
                Time.timeScale += 0.1f;
            }

            // Keeps physics at 50 steps per real second. At scale 0.5 the step is 0.01 game
            // seconds.
            Time.fixedDeltaTime = (0.02f) * (Time.timeScale);

            if (textMesh != null)
            {
                textMesh.text = "Time Scale : " + System.Math.Round(Time.timeScale, 2).ToString();
            }
        }
        else if (Input.GetAxis("Mouse ScrollWheel") < 0f) // backwards
        {
            // Lowers only from about 0.2 upward (float steps land just under 0.2), so the floor is
            // about 0.1 and time never stops.
            if (Time.timeScale > 0.15f)
            {
                Time.timeScale -= 0.1f;
            }

            Time.fixedDeltaTime = (0.02f) * (Time.timeScale);

            if (textMesh != null)
            {
                textMesh.text = "Time Scale : " + System.Math.Round(Time.timeScale, 2).ToString();
            }
        }
    }
    private void OnApplicationQuit()
    {
        // Restores normal speed and the 0.02 step used above.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
    }
}
