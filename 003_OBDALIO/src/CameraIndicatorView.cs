/*
 * Holds a camera indicator's Id and Ip labels and checks at start that both are assigned.
 */
using OBDALIO;
using OBDALIO.Unity.SDK;
using UnityEngine;
using UnityEngine.UI;

public class CameraIndicatorView : MonoBehaviour
{
    public Text IdText;
    public Text IpText;

    private void Start()
    {
        this.AreFieldsAssigned(nameof(IdText), nameof(IpText));
    }
}
