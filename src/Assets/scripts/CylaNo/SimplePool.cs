/*
 * Recycles instances of T between a waiting list and an active list. The constructor pre-creates
 * size instances, New takes from the waiting list or creates one when it is empty, and Release
 * moves an instance back.
 */
using System;
using System.Collections.Generic;

namespace CylaNo
{
	/// <summary>
	/// 간단한 메모리풀.
	/// </summary>
	public class SimplePool< T >
	{
		private List< T > m_pool_wait = new List< T >();
		private List< T > m_pool_active = new List< T >();


		public SimplePool( int size = 20 )
		{
			for ( int i = 0; i < size; ++i )
			{
				m_pool_wait.Add( (T)Activator.CreateInstance(typeof(T)) );
			}
		}


		public T New()
		{
			T inst;
			if ( 0 < m_pool_wait.Count )
			{
				inst = m_pool_wait[ 0 ];
				m_pool_wait.RemoveAt( 0 );
			}
			else
			{
				inst = (T)Activator.CreateInstance(typeof(T));
			}

			m_pool_active.Add( inst );

			return inst;
		}


		public void Release( T inst )
		{
			m_pool_active.Remove( inst );
			m_pool_wait.Add( inst );
		}
	}
}
