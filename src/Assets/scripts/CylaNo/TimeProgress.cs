namespace CylaNo
{
	/// <summary>
	/// Time progress.
	/// </summary>
	public class TimeProgress
	{
		//=================================//
		// 수동 변수.
		public int m_user_id = -1;

		//=================================//
		// 자동 변수.
		private float m_limit_time = 0;
		/// <summary>
		/// Sum of the delta_time values passed to Update. It is never clamped, so it can pass
		/// m_limit_time.
		/// </summary>
		private float m_progress_time = 0;

		/// <summary>
		/// Number of Update calls since the last Init.
		/// </summary>
		private uint m_progress_count = 0;


		/// <summary>
		/// Constructor
		/// </summary>
		public TimeProgress()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public TimeProgress( float limit_time )
		{
			m_limit_time = limit_time;
		}

		
		/// <summary>
		/// 초기화.
		/// </summary>
		public void Init()
		{
			// Restarts progress but keeps the current limit.
			m_progress_time = 0.0f;
			m_progress_count = 0;
		}
		
		/// <summary>
		/// 초기화ex.
		/// </summary>
		/// <param name="limit_time">제한시간.</param>
		public void Init( float limit_time )
		{
			m_limit_time = limit_time;
			m_progress_time = 0.0f;
			m_progress_count = 0;
		}
		
		/// <summary>
		/// 제한시간 안인지 여부.
		/// </summary>
		/// <returns>유효 여부.</returns>
		public bool IsValid()
		{
			// Inclusive: still valid when progress equals the limit, while Update already returns
			// false at that point.
			return ( m_limit_time >= m_progress_time );
		}
		
		/// <summary>
		/// 제한시간.
		/// </summary>
		/// <returns>제한시간.</returns>
		public float GetLimitTime()
		{
			return m_limit_time;
		}

		/// <summary>
		/// 갱신 횟수.
		/// </summary>
		/// <returns>횟수.</returns>
		public uint GetProgressCount()
		{
			return m_progress_count;
		}
		
		/// <summary>
		/// 경과 시간.
		/// </summary>
		/// <returns>경과 시간.</returns>
		public float GetProgressTime()
		{
			return m_progress_time;
		}
		
		/// <summary>
		/// 남은 시간.
		/// </summary>
		/// <returns>남은 시간.</returns>
		public float GetLeftTime()
		{
			if ( m_limit_time <= m_progress_time )
			{
				return 0.0f;
			}
			
			return m_limit_time - m_progress_time;
		}

		/// <summary>
		/// 경과율.
		/// </summary>
		/// <returns>경과율.</returns>
		public float GetProgressRate()
		{
			// Limits at or below 0.0001 count as zero length, so they are never divided by.
			if ( 0.0001f >= m_limit_time )
			{
				return 0.0f;
			}

			// Not clamped: a progress of 3 against a limit of 2 gives 1.5.
			return m_progress_time / m_limit_time;
		}

		/// <summary>
		/// 남은율.
		/// </summary>
		/// <returns>남은율.</returns>
		public float GetLeftRate()
		{
			if ( m_limit_time <= m_progress_time )
			{
				return 0.0f;
			}
			
			// A limit of 4 with progress 1 gives 0.75.
			return 1.0f - ( m_progress_time / m_limit_time );
		}
		
		/// <summary>
		/// 초과시간.
		/// </summary>
		/// <returns>초과시간.</returns>
		public float GetOverTime()
		{
			if ( m_progress_time <= m_limit_time )
			{
				return 0.0f;
			}
			
			return m_progress_time - m_limit_time;
		}
		
		/// <summary>
		/// 갱신.
		/// </summary>
		/// <param name="delta_time">경과시간</param>
		public bool Update( float delta_time )
		{
			++m_progress_count;
			m_progress_time += delta_time;

			// Strict: returns false once progress reaches the limit, for example a limit of 1
			// after two steps of 0.5.
			return ( m_limit_time > m_progress_time );
		}
	}
}
