namespace CylaNo
{
	/// <summary>
	/// 메모리 상에서 값을 그대로 두지 않는 정수. ( 인스턴스마다 다른 키로 xor )
	/// </summary>
	public class CryptInt
	{
		private static System.Random ms_random = new System.Random();

		private int m_key;
		private int m_value;


		/// <summary>
		/// Constructor
		/// </summary>
		public CryptInt( int value )
		{
			m_key = ms_random.Next( int.MinValue, int.MaxValue );
			Set( value );
		}

		public int Get()
		{
			return m_value ^ m_key;
		}

		public void Set( int value )
		{
			m_value = value ^ m_key;
		}
	}
}
