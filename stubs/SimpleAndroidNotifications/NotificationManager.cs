// Stand-in for the Simple Android Notifications plugin (Assets.SimpleAndroidNotifications: local
// notifications), written from CylaNo.Notification's calls. It keeps what is scheduled in Scheduled;
// CancelAll clears it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon
	{
		Bell,
	}

	public class NotificationParams
	{
		public int Id;
		public TimeSpan Delay;
		public string Title;
		public string Message;
		public Color SmallIconColor;
		public NotificationIcon SmallIcon;
		public bool Sound;
		public bool Vibrate;
		public bool Light;
	}

	public static class NotificationManager
	{
		// 예약된 노티 (Stand-in only: what a device would show later).
		public static List<NotificationParams> Scheduled = new List<NotificationParams>();

		public static void SendWithAppIcon( int id, TimeSpan delay, string title, string message, Color small_icon_color, NotificationIcon small_icon, bool sound, bool vibrate, bool light )
		{
			Debug.Log( "[Notification] " + id + " in " + delay + ": " + title + " / " + message );
			Scheduled.Add( new NotificationParams() { Id = id, Delay = delay, Title = title, Message = message, SmallIconColor = small_icon_color, SmallIcon = small_icon, Sound = sound, Vibrate = vibrate, Light = light } );
		}

		public static void CancelAll()
		{
			Scheduled.Clear();
		}
	}
}
