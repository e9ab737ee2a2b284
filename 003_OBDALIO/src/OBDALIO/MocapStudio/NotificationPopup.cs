using OBDALIO.Unity.SDK;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.MocapStudio
{
	/// <summary>
	/// Represents a single notification popup in the Unity UI.
	/// </summary>
	public class NotificationPopup : MonoBehaviour
	{
		[Header("UI References")]
		[Tooltip("Image component for displaying the icon.")]
		[SerializeField] private Image _iconImage;

		[Tooltip("Text component for the title.")]
		[SerializeField] private Text _titleText;

		[Tooltip("Text component for the message body.")]
		[SerializeField] private Text _messageText;

		[Tooltip("Action button to trigger additional actions.")]
		[SerializeField] private Button _actionButton;

		[Tooltip("Text component for the action button.")]
		[SerializeField] private Text _actionButtonText;

		[Tooltip("Close button to dismiss the notification.")]
		[SerializeField] private Button _closeButton;

		[Tooltip("Canvas group for fade animation.")]
		[SerializeField] private CanvasGroup _canvasGroup;

		[Tooltip("RectTransform of the notification.")]
		[SerializeField] private RectTransform _rectTransform;

		[Tooltip("RectTransform of the notification repeats count.")]
		[SerializeField] private RectTransform _repeatsRectTransform;

		public NotificationData NotificationData { get; private set; }

		/// <summary>
		/// The controller stores the running auto-dismiss coroutine here so it can stop the timer
		/// and restart it when the notification repeats.
		/// </summary>
		public IEnumerator DismissCoroutine;

		public void Initialize(NotificationData data, Color backgroundColor, Sprite iconSprite, Action onClose)
		{
			NotificationData = data;

			Image background = GetComponent<Image>();
			if (background)
			{
				background.color = backgroundColor;
			}

			// An icon value of 0 always hides the image, even when a sprite was found for it.
			if (data.Icon !=  0 && iconSprite != null)
			{
				_iconImage.sprite = iconSprite;
				_iconImage.gameObject.SetActive(true);
			}
			else
			{
				_iconImage.gameObject.SetActive(false);
			}
			_titleText.text = data.Title;
			_messageText.text =	data.Message;
			// The action button is shown only when there is both button text and a callback; a
			// button with no action would do nothing.
			if (!string.IsNullOrEmpty(data.ActionButtonText) && data.Action != null)
			{
				_actionButton.gameObject.SetActive(true);
				_actionButtonText.text = data.ActionButtonText;
				_actionButton.onClick.AddListener(() => data.Action());
				// Clicking the action runs it first and then closes the popup.
				_actionButton.onClick.AddListener(() => onClose());
			}
			else
			{
				_actionButton.gameObject.SetActive(false);
			}
			_closeButton.onClick.AddListener(() => onClose());
			// Starts transparent so that AnimateTo can fade it in from zero.
			_canvasGroup.alpha = 0.0f;
			UpdateRepeat();
		}

		public void UpdateRepeat()
		{
			// Hides the counter when the notification has occurred only once.
			_repeatsRectTransform.SetGameObjectActive(NotificationData.Repeats > 1);
			if (_repeatsRectTransform.gameObject.activeSelf)
			{
				_repeatsRectTransform.GetComponentInChildren<Text>().text = NotificationData.Repeats.ToString();
			}
		}

		/// <summary>
		/// Starts the animation to move the popup to a specific position and fade in.
		/// </summary>
		/// <param name="targetPosition">The position on the screen where the popup will be displayed.</param>
		/// <param name="animationDuration">How long the notification will be displayed (in seconds)</param>
		public void AnimateTo(Vector2 targetPosition, float animationDuration)
		{
			// Stops any earlier move or fade, so a popup that is restacked in the middle of an
			// animation starts again from where it currently is.
			StopAllCoroutines();
			gameObject.SetActive(true);
			StartCoroutine(AnimatePosition(targetPosition, animationDuration));
			StartCoroutine(AnimateAlpha(1.0f, animationDuration));
		}

		/// <summary>
		/// Starts the animation to fade out and move the popup to its original position.
		/// </summary>
		/// <param name="fadeDuration">How long the fade animation will take (in seconds).</param>
		/// <param name="onComplete">The completion callback.</param>
		public void AnimateOut(float fadeDuration, Action onComplete)
		{
			// Also cancels an unfinished move, so the popup fades out in place.
			StopAllCoroutines();
			StartCoroutine(AnimateAlpha(0.0f, fadeDuration, onComplete));
		}

		/// <summary>
		/// Animates the popup moving toward a target position over a given duration.
		/// </summary>
		/// <param name="targetPosition">The position on the screen where the popup will be displayed.</param>
		/// <param name="duration">How long the animation will take (in seconds).</param>
		/// <returns></returns>
		private IEnumerator AnimatePosition(Vector2 targetPosition, float duration)
		{
			// Interpolates from the position at the start of the animation, which lets a move that
			// was cut off continue smoothly.
			Vector2 sourcePosition = _rectTransform.anchoredPosition;
			var timer = new AnimationTimer(duration);
			while (timer.IsRunning)
			{
				_rectTransform.anchoredPosition = Vector2.Lerp(sourcePosition, targetPosition, timer.SmoothFactor);
				yield return null;
			}
			_rectTransform.anchoredPosition = targetPosition;
		}

		/// <summary>
		/// Animates the popup's alpha value (fade in/out) over a given duration.
		/// </summary>
		/// <param name="targetAlpha">0.0 for fade-out and 1.0 for fade-in.</param>
		/// <param name="duration">How long the fade animation will take (in seconds).</param>
		/// <param name="onComplete">The completion callback.</param>
		/// <returns></returns>
		private IEnumerator AnimateAlpha(float targetAlpha, float duration, Action onComplete = null)
		{
			float sourceAlpha = _canvasGroup.alpha;
			var timer = new AnimationTimer(duration);
			while (timer.IsRunning)
			{
				_canvasGroup.alpha = Mathf.Lerp(sourceAlpha, targetAlpha, timer.SmoothFactor);
				yield return null;
			}
			// Snaps to the exact target value, then runs the callback, which destroys the object
			// when fading out.
			_canvasGroup.alpha = targetAlpha;
			onComplete?.Invoke();
		}
	}
}
