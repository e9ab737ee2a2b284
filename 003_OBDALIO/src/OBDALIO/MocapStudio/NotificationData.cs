using System;
using UnityEngine;

namespace OBDALIO.MocapStudio
{
	/// <summary>
	/// Represents the data for a notification popup.
	/// </summary>
	public class NotificationData
	{
		/// <summary>
		/// The icon to display in the notification.
		/// </summary>
		[Tooltip("The icon to display in the notification.")]
		public NotificationIcon Icon;

		/// <summary>
		/// The title text of the notification.
		/// </summary>
		[Tooltip("The title text of the notification.")]
		public string Title;

		/// <summary>
		/// The message body of the notification.
		/// </summary>
		[Tooltip("The message body of the notification.")]
		public string Message;

		/// <summary>
		/// The text to display on the action button (if any).
		/// </summary>
		[Tooltip("The text to display on the action button (if any).")]
		public string ActionButtonText;

		/// <summary>
		/// The action to execute when the action button is clicked.
		/// </summary>
		[Tooltip("The action to execute when the action button is clicked.")]
		public Action Action;

		/// <summary>
		/// How long the notification will be displayed (in seconds).
		/// </summary>
		[Tooltip("How long the notification will be displayed (in seconds).")]
		public float Duration;

		/// <summary>
		/// Starts at 1 so the counter badge appears only from the second occurrence on.
		/// </summary>
		public int Repeats = 1;

		public static bool Equals(NotificationData data1, NotificationData data2)
		{
			// Two notifications are equal when their "Icon Title: Message" strings match. Actions,
			// button text and duration are not compared, so two notifications can be equal while
			// their actions differ.
			return data1.ToString() == data2.ToString();
		}

		public override bool Equals(object obj)
		{
			return obj is NotificationData data && Equals(this, data);
		}

		public override int GetHashCode()
		{
			// Built from the same string as equality, so equal instances hash the same.
			return ToString().GetHashCode();
		}

		public override string ToString()
		{
			return $"{Icon} {Title}: {Message}";
		}
	}
}
