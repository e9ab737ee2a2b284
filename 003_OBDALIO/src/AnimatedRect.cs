using UnityEngine;
using UnityEngine.UI;

public class AnimatedRect : MonoBehaviour
{
	public float AnimationDuration = 0.4f;

	/// <summary>
	/// Indices if the Target RectTransfrom should be matched against this rect during runtime
	/// </summary>
	public RectTransform Target;
	
	/// <summary>
	/// If Target and OverrideTarget match then no animation will occur
	/// </summary>
	public RectTransform OverrideTarget;

	/// <summary>
	/// Applys the starting position when this rect awakes
	/// </summary>
	public bool SnapOnStart = true;

	/// <summary>
	/// Applys a change in position
	/// </summary>
	public bool MatchPosition = true;

	/// <summary>
	/// Applys a change in size.
	/// </summary>
	public bool MatchSize = true;

	/// <summary>
	/// Applys a change in anchoring.
	/// </summary>
	public bool MatchAnchors;

	/// <summary>
	/// Returns true if a transition between targets is in ongoing 
	/// </summary>
	public bool IsAnimating { get; private set; }

	private RectTransform _rect;

	private float _startTime;

	private Vector3 _startPosition;
	private Vector2 _startSize;
	private Vector2 _startMinAnchor;
	private Vector2 _startMaxAnchor;

	private Vector3 _targetPosition;
	private Vector2 _targetSize;
	private Vector2 _targetMinAnchor;
	private Vector2 _targetMaxAnchor;

	private void MoveTo(Vector3 pos, Vector2 size, Vector2 anchorMin, Vector2 anchorMax)
    {
		if(MatchPosition)
		{
			_rect.position = pos;
		}

		if(MatchSize)
        {
			_rect.sizeDelta = size;
        }

		if (MatchAnchors)
		{
			_rect.anchorMin = anchorMin;
			_rect.anchorMax = anchorMax;
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (!Target)
			return;

		// Lazy setup on the first frame with a Target, so the snap happens then, not in Start.
		if (!_rect)
		{
			_rect = GetComponent<RectTransform>();

			if (SnapOnStart)
			{
				// Snapping uses half of the target's size, not its full size; the animation below
				// then grows it toward the full size.
				MoveTo(Target.position, Target.sizeDelta * 0.5f, Target.anchorMin, Target.anchorMax);
            }
        }

		// The override, when set, is followed instead of Target.
		RectTransform target = OverrideTarget ? OverrideTarget : Target;
		// Only position and size are compared; a change in anchors alone starts no animation.
		if (_rect.position != target.position || _rect.sizeDelta != target.sizeDelta)
		{
			// A new destination mid-animation keeps the original start point and start time, so
			// the remaining time shrinks rather than restarts.
			if (!IsAnimating || _targetPosition != target.position || _targetSize != target.sizeDelta)
			{
				// if not already animating then set up animation from current
				// transform values and reset timer
				if (!IsAnimating)
				{
					_startTime = Time.time;
					_startPosition = _rect.position;
					_startSize = _rect.sizeDelta;

					_startMinAnchor = _rect.anchorMin;
					_startMaxAnchor = _rect.anchorMax;
				}

				IsAnimating = true;
				_targetPosition = target.position;
				_targetSize = target.sizeDelta;

				_targetMinAnchor = target.anchorMin;
				_targetMaxAnchor = target.anchorMax;
			}

			if((Time.time - _startTime) < AnimationDuration)
			{
				// SmoothStep eases in and out; at half the duration the step is 0.5.
				float step = Mathf.SmoothStep(0, 1, (Time.time - _startTime) / AnimationDuration);
				MoveTo(
					Vector3.Lerp(_startPosition, _targetPosition, step),
					Vector3.Lerp(_startSize, _targetSize, step),
					Vector3.Lerp(_startMinAnchor, _targetMinAnchor, step),
					Vector3.Lerp(_startMaxAnchor, _targetMaxAnchor, step)
				);
			}			
			else
			{
				IsAnimating = false;
				
				// reached target - final update
				MoveTo(_targetPosition, _targetSize, _targetMinAnchor, _targetMaxAnchor);
			}
		}
		else
		{
			// Reaching the target by any other means ends the animation flag.
			IsAnimating = false;
		}
	}

	/// <summary>
	/// Swaps Rect.Target and Rect.OverrideTarget
	/// </summary>
	public void SwapTargets()
    {
		var temp = Target;
		Target = OverrideTarget;
		OverrideTarget = temp;
	}
}
