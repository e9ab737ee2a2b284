using OBDALIO.Unity.SDK;
using Battlehub.RTCommon;
using Battlehub.RTCommon.EditorIcons;
using Battlehub.SL2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace OBDALIO.MocapStudio
{
	/// <summary>
	/// Manages the display and animation of notification popups.
	/// </summary>
	public class NotificationController : MonoBehaviour
	{
		[Header("Notification Settings")]
		[Tooltip("Container for the notification popups.")]
		[SerializeField] private RectTransform _notificationContainer;

		[Tooltip("Prefab for the notification popup.")]
		[SerializeField] private NotificationPopup _notificationPrefab;

		[Tooltip("List of icon textures for mapping icons to sprites.")]
		[SerializeField] private IconTexture[] _iconTextures;

		[Tooltip("Duration of the show/hide animation (in seconds).")]
		[SerializeField] private float _animationDuration = 0.3f;

		[Tooltip("Duration of the fade-out animation (in seconds).")]
		[SerializeField] private float _fadeDuration = 0.3f;

		[Tooltip("Default duration for displaying a notification (in seconds).")]
		[SerializeField] private float _defaultDisplayDuration = 3.0f;

		[Tooltip("Default duration for displaying an error notification (in seconds).")]
		[SerializeField] private float _defaultErrorDisplayDuration = 3.0f;

		[Tooltip("Spacing between stacked notifications.")]
		[SerializeField] private float _notificationSpacing = 10.0f;

		[Tooltip("The number of active notification before repeated notifications are collapsed.")]
		[SerializeField] private int _notificationCollapseThresholdCount = 10;

		/// <summary>
		/// Notifications pass through this queue so calls made off the main thread can be handed
		/// over to it before any popup is created.
		/// </summary>
		private readonly Queue<NotificationData> _queue = new();
		private readonly List<NotificationPopup> _activeNotifications = new List<NotificationPopup>();

		private static NotificationController _instance;

		private void Awake()
		{
			_instance = this;
		}

		/// <summary>
		/// Displays a notification popup.
		/// </summary>
		/// <param name="title">The title of the notification.</param>
		/// <param name="message">The message body of the notification.</param>
		/// <param name="icon">The icon to display in the notification.</param>
		/// <param name="actionButtonText">The text for the action button (if any).</param>
		/// <param name="action">The action to execute when the action button is clicked.</param>
		/// <param name="duration">The duration for which the notification is displayed (in seconds).</param>
		public static void Show(string title, string message, NotificationIcon icon = NotificationIcon.Info, string actionButtonText = null, Action action = null, float duration = -1.0f)
		{
			if (_instance == null)
			{
				Debug.LogError($"{nameof(NotificationController)} instance not found in the scene.");
				return;
			}

			// Zero or a negative value selects the default for the icon type; errors get their own
			// default.
			if (duration <= 0.0f)
			{
				switch (icon)
				{
					case NotificationIcon.Error:
						duration = _instance._defaultErrorDisplayDuration;
						break;

					default:
						duration = _instance._defaultDisplayDuration;
						break;
				}
			}

			NotificationData notificationData = new NotificationData()
			{
				Icon = icon,
				Title = title,
				Message = message,
				ActionButtonText = actionButtonText,
				Action = action,
				Duration = duration
			};

			lock (_instance._queue) _instance._queue.Enqueue(notificationData);
			_instance.TryShowNext();
		}

		/// <summary>
		/// Calculates the position for the new popup relative to the visible notification container.
		/// </summary>
		/// <param name="popup">The notification popup being added.</param>
		/// <returns>The position for the new popup relative to the visible notification container.</returns>
		private Vector2 GetPopupSourcePosition(NotificationPopup popup)
		{
			Rect notificationContainerRect = _notificationContainer.rect;
			Rect popupRect = popup.GetComponent<RectTransform>().rect;
			// Places the popup at its left edge, offset by one spacing, with its top just below
			// the container's bottom. For a 400 by 300 container and a 200 by 50 popup this gives
			// (-90, -200).
			return new Vector2((popupRect.width - notificationContainerRect.width) / 2.0f + _notificationSpacing, -notificationContainerRect.height / 2.0f - popupRect.height);
		}

		/// <summary>
		/// If there is an open slot in the notification container, try to show the next queued notification.
		/// </summary>
		private void TryShowNext()
		{
			if (_queue.Count == 0)
			{
				return;
			}

			// Instantiating and animating UI must happen on the main thread; log callbacks arrive
			// from other threads, so the work is re-run there.
			if (UnityThread.InvokeRequired)
			{
				UnityThread.Invoke(() => TryShowNext());
				return;
			}

			NotificationData notificationData;
			lock (_queue) notificationData = _queue.Dequeue();

			int repeatedIndex = -1;
			// Collapsing applies only once more than the threshold are showing, e.g. from the
			// eleventh active popup when the threshold is 10. Below that, identical messages stack
			// as separate popups.
			if (_activeNotifications.Count > _notificationCollapseThresholdCount)
			{
				// Equality compares icon, title and message only, so repeats with different
				// actions or durations merge into one popup.
				for (int i = _activeNotifications.Count - 1; i >= 0; i--)
				{
					if (_activeNotifications[i].NotificationData.Equals(notificationData))
					{
						repeatedIndex = i;
						break;
					}
				}
			}

			NotificationPopup popup = null;
			if (repeatedIndex < 0)
			{
				popup = Instantiate(_notificationPrefab, _notificationContainer);
				// The newest popup goes to index 0, which is the bottom of the stack.
				_activeNotifications.Insert(0, popup);

				IconTexture iconTexture = GetIconTexture(notificationData.Icon);
				popup.Initialize(notificationData, iconTexture.BackgroundColor, iconTexture.Texture, () => ClosePopup(popup));

				float targetY = CalculateTargetY(popup);
				RectTransform popupRect = popup.GetComponent<RectTransform>();
				Vector2 source = GetPopupSourcePosition(popup);
				// The new popup starts below the container and slides up by its stacked offset; it
				// is at index 0, so that offset is its own height plus one spacing.
				Vector2 target = new Vector2(source.x, source.y + targetY);
				popupRect.anchoredPosition = source;

				popup.AnimateTo(target, _animationDuration);
				UpdateNotificationPositions();
			}
			else
			{
				popup = _activeNotifications[repeatedIndex];
				popup.NotificationData.Repeats++;
				// A repeat moves its popup to the front and restarts its timer, so the last
				// occurrence decides when it closes.
				_activeNotifications.RemoveAt(repeatedIndex);
				_activeNotifications.Insert(0, popup);
				StopCoroutine(popup.DismissCoroutine);
				popup.UpdateRepeat();
			}
			// The animation time is added so that the full display duration is counted after the
			// slide-in.
			StartCoroutine(popup.DismissCoroutine = AutoDismiss(popup, notificationData.Duration + _animationDuration));
		}

		/// <summary>
		/// Updates the positions of all visible notification popups.
		/// </summary>
		private void UpdateNotificationPositions()
		{
			float currentY = 0.0f;
			foreach (NotificationPopup popup in _activeNotifications)
			{
				Vector2 source = GetPopupSourcePosition(popup);
				// Offsets add up from index 0, so every popup rises by the heights of those newer
				// than it plus its own.
				currentY += popup.GetComponent<RectTransform>().rect.height + _notificationSpacing;
				Vector2 target = new Vector2(source.x, source.y + currentY);
				popup.AnimateTo(target, _animationDuration);
			}
		}

		/// <summary>
		/// Dismisses the notification popup.
		/// </summary>
		/// <param name="popup">Popup to dismiss.</param>
		private void ClosePopup(NotificationPopup popup)
		{
			// The close button, the action button and the timer can all call this for the same
			// popup; only the first call has any effect.
			if (_activeNotifications.Contains(popup) == false)
			{
				return;
			}

			_activeNotifications.Remove(popup);
			popup.AnimateOut(_fadeDuration, () => Destroy(popup.gameObject));
			UpdateNotificationPositions();
		}

		/// <summary>
		/// Automatically dismisses the notification after a specified delay.
		/// </summary>
		/// <param name="popup"></param>
		/// <param name="delay"></param>
		/// <returns></returns>
		private IEnumerator AutoDismiss(NotificationPopup popup, float delay)
		{
			yield return new WaitForSeconds(delay);
			ClosePopup(popup);
		}

		/// <summary>
		/// Retrieves the icon texture for a specified icon type.
		/// </summary>
		/// <param name="icon"></param>
		/// <returns></returns>
		private IconTexture GetIconTexture(NotificationIcon icon)
		{
			foreach (IconTexture iconTexture in _iconTextures)
			{
				if (iconTexture.Icon == icon)
				{
					return iconTexture;
				}
			}
			// An unmatched icon yields the default struct, which has a null texture, so the icon
			// image is hidden.
			return default;
		}

		/// <summary>
		/// Calculates the target Y position for a new popup based on existing ones.
		/// </summary>
		private float CalculateTargetY(NotificationPopup popup)
		{
			// Calculate cumulative height of all active popups below the one being passed in.
			float currentY = 0.0f;
			foreach (NotificationPopup activePopup in _activeNotifications)
			{
				currentY += activePopup.GetComponent<RectTransform>().rect.height + _notificationSpacing;
				if (activePopup == popup)
				{
					break;
				}
			}
			return currentY;
		}

		/// <summary>
		/// Shows a debug notification for testing purposes.
		/// Accessible from the editor context menu.
		/// </summary>
		[ContextMenu("Show Debug Message")]
		private void ShowDebugMessage()
		{
			Show("Debug Title", "This is a debug notification for testing.", NotificationIcon.Info, "Action", () => Debug.Log("Debug action executed."));
		}

		/// <summary>
		/// Throws an exception for testing purposes.
		/// Accessible from the editor context menu.
		/// </summary>
		[ContextMenu("Throw Exception")]
		private void ThrowException()
		{
			Transform t = null;
			t.position = Vector3.zero;
		}

		private void OnEnable()
		{
			// The threaded callback also delivers errors logged off the main thread, which is why
			// showing them goes through TryShowNext's marshalling.
			Application.logMessageReceivedThreaded += HandleLogMessage;
		}

		private void OnDisable()
		{
			Application.logMessageReceivedThreaded -= HandleLogMessage;
		}

		/// <summary>
		/// Handles log messages and displays notifications for errors.
		/// </summary>
		/// <param name="logString"></param>
		/// <param name="stackTrace"></param>
		/// <param name="type"></param>
		private void HandleLogMessage(string logString, string stackTrace, LogType type)
		{
			switch (type)
			{
				case LogType.Error:
				case LogType.Exception:
					// The log text and stack trace are captured in the action, so the details
					// dialog shows the state at the time of the error.
					Show("Error", logString, NotificationIcon.Error, "Details",
					action: () =>
					{
						MessageBox.Show("Error Details", logString + "\n\n" + stackTrace,
						args =>
						{
							Debug.Log("User acknowledged the error details.");
						}, null, "", false, "Close",
						"", "Open Log File",
						args =>
						{
							OpenLogFile();
						}, "");
					},
					duration: -1.0f);
					break;
			}
		}

		private void OpenLogFile()
		{
			string logPath = Application.consoleLogPath;
			if (string.IsNullOrEmpty(logPath))
			{
				Debug.LogWarning("Log file path is not available.");
				return;
			}

			string folderPath = Path.GetDirectoryName(logPath);
			if (string.IsNullOrEmpty(folderPath))
			{
				Debug.LogWarning("Could not determine log file folder path.");
				return;
			}
			Debug.Log($"Opening log file folder: {folderPath}");

			// Windows Explorer expects backslashes, so the forward slashes in Unity's path are
			// converted.
			System.Diagnostics.Process.Start("explorer.exe", folderPath.Replace(@"/", @"\"));
		}
	}
}
