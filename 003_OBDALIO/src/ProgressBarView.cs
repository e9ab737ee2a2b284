/*
 * Sets a bar's right anchor to Progress, clamped to 0..1, every frame and also in edit mode, so
 * the bar's width follows the fill fraction.
 */
using OBDALIO;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ProgressBarView : MonoBehaviour 
{
    public RectTransform ProgressBar;

    [Range(0, 1)]
    public float Progress;

	void Start () 
    {
	    this.AreFieldsAssigned(new string[]{"ProgressBar"});
	}
	
	void Update ()
	{
	    if (!ProgressBar) return;
	    var anchor = ProgressBar.anchorMax;
	    anchor.x = Mathf.Clamp01(Progress);
	    ProgressBar.anchorMax = anchor;
	}
}
