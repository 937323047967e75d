using UnityEngine;

namespace CylaNo
{
	/// <summary>
	/// 수학에 관계된 구현들.
	/// </summary>
	public class Math
	{
		/// <summary>
		/// 2D 거리.
		/// </summary>
		/// <returns>거리.</returns>
		/// <param name="begin">시작.</param>
		/// <param name="end">끝.</param>
		public static float GetDist2D( Vector3 begin, Vector3 end )
		{
			// Measures on the XZ plane only and ignores height, so (0,5,0) to (3,0,4) gives 5.
			return Vector2.Distance(
				new Vector2( begin.x, begin.z ), new Vector2( end.x, end.z ) );
		}
		
		/// <summary>
		/// 2D 방향.
		/// </summary>
		/// <returns>방향.</returns>
		/// <param name="begin">인자 시작.</param>
		/// <param name="end">인자 끝.</param>
		public static Vector3 GetDir2D( Vector3 begin, Vector3 end )
		{
			Vector3 dir = end - begin;
			// Height is dropped before normalizing, so the result is a unit vector in the XZ
			// plane. Points that share x and z give Vector3.zero.
			dir.y = 0.0f;
			
			return dir.normalized;
		}
		
		/// <summary>
		/// 2D 회전.
		/// </summary>
		/// <returns>회전값.</returns>
		/// <param name="begin">인자 시작.</param>
		/// <param name="end">인자 끝.</param>
		public static Quaternion GetRotation2D( Vector3 begin, Vector3 end )
		{
			Vector3 dir = end - begin;
			// Flattened so the rotation only turns about the Y axis.
			dir.y = 0.0f;
			dir.Normalize();
			
			return Quaternion.LookRotation( dir );
		}
		
		/// <summary>
		/// 회전.
		/// </summary>
		/// <returns>회전값.</returns>
		/// <param name="begin">인자 시작.</param>
		/// <param name="end">인자 끝.</param>
		public static Quaternion GetRotation( Vector3 begin, Vector3 end )
		{
			Vector3 dir = end - begin;
			dir.Normalize();
			
			return Quaternion.LookRotation( dir );
		}
		
		/// <summary>
		/// 프레임값을 초단위로 바꿔준다.
		/// </summary>
		/// <returns>초단위</returns>
		/// <param name="frame">프레임값.</param>
		public static float Frame2Sec( int frame )
		{
			// Assumes 60 frames per second, so 30 frames gives 0.5 seconds.
			return (float)frame / 60.0f;
		}
	}
}
