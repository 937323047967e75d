/*
 * Holds a single, lazily created time-scale value. Each setter stores the value unclamped and
 * applies it to Time.timeScale clamped to 0..1.
 */
using UnityEngine;

namespace CylaNo
{
	/// <summary>
	/// 시간 스케일을 조절하는 클래스.
	/// </summary>
	public class TimeScale
	{
		static private TimeScale ms_time_scale = null;
		static public TimeScale Get()
		{
			if ( null == ms_time_scale )
			{
				ms_time_scale = new TimeScale();
			}
			
			return ms_time_scale;
		}


		private float m_time_scale = 1.0f;
		
		public float GetScale()
		{
			return m_time_scale;
		}
		
		public void SetScale( float scale )
		{
			m_time_scale = scale;
			Time.timeScale = ( Mathf.Clamp( m_time_scale, 0.0f, 1.0f ) );
		}
		
		public void AddScale( float scale )
		{
			// For example, a stored 1.0 plus 0.5 gives 1.5 but applies 1.0; a later SubScale(0.7)
			// leaves 0.8, which applies as is.
			m_time_scale += scale;
			Time.timeScale = ( Mathf.Clamp( m_time_scale, 0.0f, 1.0f ) );
		}
		
		public void SubScale( float scale )
		{
			m_time_scale -= scale;
			Time.timeScale = ( Mathf.Clamp( m_time_scale, 0.0f, 1.0f ) );
		}
	}
}
