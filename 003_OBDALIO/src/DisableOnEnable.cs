/*
 * Hides the listed objects while this component is enabled and shows them again when it is
 * disabled, through SetGameObjectActive.
 */
using OBDALIO.Unity.SDK;
using UnityEngine;

public class DisableOnEnable : MonoBehaviour
{
    public GameObject[] DisableOnEnabled;

    private void OnEnable()
    {
        foreach ( var item in DisableOnEnabled )
        {
            item.SetGameObjectActive( false );
        }
    }

    private void OnDisable()
    {
        foreach ( var item in DisableOnEnabled )
        {
            item.SetGameObjectActive( true );
        }
    }
}
