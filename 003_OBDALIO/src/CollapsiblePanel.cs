/*
 * Holds a duration and a coroutine that waits one frame at a time for as long as an AnimationTimer
 * built from that duration reports it is running. Disabling the component stops any such coroutine
 * still waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OBDALIO.Unity.SDK;
using OBDALIO.MocapStudio;

public class CollapsiblePanel : MonoBehaviour
{  
    public float Duration = 0.2f;

    private Vector2 _expandTarget;
    private Vector2 _collapseTarget;

    private void OnDisable() 
    {
        StopAllCoroutines();
    }

    private IEnumerator Animate()
    {
        var timer = new OBDALIO.Unity.SDK.AnimationTimer(Duration);

        while (timer.IsRunning)
        {
            yield return null;
        }
    }

    public void Show()
    {

    }

    public void Hide()
    {
        
    }
}
