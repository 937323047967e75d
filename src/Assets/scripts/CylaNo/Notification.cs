using UnityEngine;
using System;
using Assets.SimpleAndroidNotifications;

namespace CylaNo
{
	/// <summary>
	/// 로컬 노티.
	/// </summary>
	public static class Notification
	{
		/// <summary>
		/// 초기화.
		/// </summary>
		public static void Init()
		{
		}
		
		/// <summary>
		/// 모두삭제.
		/// </summary>
		public static void Clear()
		{
			// Cancels everything pending through NotificationManager, so notifications scheduled
			// by Schedule under any id are dropped together.
			NotificationManager.CancelAll();
		}
		
		/// <summary>
		/// 노티예약.
		/// </summary>
		/// <param name="id">고유ID.</param>
		/// <param name="minutes">시간[분단위].</param>
		/// <param name="title">제목.</param>
		/// <param name="message">내용.</param>
		public static void Schedule( int id, double minutes, string title, string message )
		{
			// 앱아이콘을 사용하므로 icon은 Bell로.
			NotificationManager.SendWithAppIcon(
				id,
				TimeSpan.FromMinutes( minutes ),
				title,
				message,
				Color.blue,
				NotificationIcon.Bell,
				false,
				false,
				true );
		}
	}
}
