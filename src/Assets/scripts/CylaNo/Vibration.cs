using UnityEngine;

namespace CylaNo
{
	/// <summary>
	/// 진동.
	/// </summary>
	public static class Vibration
	{
		// 진동주체.
		public static AndroidJavaClass unityPlayer =
			new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		
		// 현제엑티비티.
		public static AndroidJavaObject currentActivity =
			unityPlayer.GetStatic< AndroidJavaObject >( "currentActivity" );
		
		// 바이브레이터.
		public static AndroidJavaObject vibrator =
			currentActivity.Call< AndroidJavaObject >( "getSystemService", "vibrator" );

		// 진동종료시간.
		private static float idle_time = 0.0f;


		/// <summary>
		/// 진동.
		/// </summary>
		public static void Vibrate()
		{
			if ( isAndroid() )
			{
				// Fixed 500 ms, matching the 0.5 s added to idle_time below.
				vibrator.Call( "vibrate", (long)500 );
			}
			
			// Uses unscaled time, so the end time ignores the clamped Time.timeScale set by
			// TimeScale.
			idle_time = ( Time.unscaledTime + 0.5f );
		}



		/// <summary>
		/// 진동Ex.
		/// </summary>
		/// <param name="milliseconds">진동시간(밀리세컨드단위).</param>
		public static void Vibrate( long milliseconds )
		{
			if ( isAndroid() )
			{
				vibrator.Call( "vibrate", milliseconds );
			}
			
			// Converts milliseconds to seconds: 250 ends 0.25 s from now.
			idle_time = ( Time.unscaledTime + ( (float)milliseconds * 0.001f ) );
		}
		
		

		/// <summary>
		/// 패턴반복진동.
		/// </summary>
		/// <param name="pattern">패턴.</param>
		/// <param name="repeat"> 반복횟수.</param>
		public static void Vibrate( long[] pattern, int repeat )
		{
			if ( isAndroid() )
			{
				// For Android, repeat is the pattern index where repetition restarts, and -1 means
				// play once.
				vibrator.Call( "vibrate", pattern, repeat );
			}
			
			// Covers one pass of the pattern only: {0, 200, 100, 200} gives now + 0.5 s, and
			// repeats are not added.
			idle_time = Time.unscaledTime;
			for ( int i = 0; i < pattern.Length; ++i )
			{
				idle_time += ( (float)pattern[ i ] * 0.001f );
			}
		}


		/// <summary>
		/// 진동모듈을 소유했는지 확인.
		/// </summary>
		/// <returns> true = yes, false = no. </returns>
		public static bool HasVibrator()
		{
			return ( isAndroid() );
		}


		/// <summary>
		/// 모든진동제거.
		/// </summary>
		public static void Cancel()
		{
			if ( isAndroid() )
			{
				vibrator.Call( "cancel" );
			}
			
			// Zero marks that no vibration is pending.
			idle_time = 0.0f;
		}


		//================================//
		// 기타...
		
		// Android인가?
		private static bool isAndroid()
		{
			return true;
		}

		// GUI.
		public static void OnGUI()
		{
        }
	}
}
