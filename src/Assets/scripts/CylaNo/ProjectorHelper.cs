/*
 * Holds this object a fixed height above the Block-layer surface under its parent, recomputed
 * every LateUpdate from the parent's position; it needs a parent transform.
 */
using UnityEngine;

namespace CylaNo
{
	/// <summary>
	/// 프로젝터 보조 스크립트.
	/// </summary>
	public class ProjectorHelper : MonoBehaviour
	{
		private float m_back_clip = 0.5f;
		private float m_front_clip = 10.0f;
		private int m_layer = (int)Type.ELayer.Block;

		private Transform m_transform;

		// 초기화...
		void Awake()
		{
			m_transform = this.transform;

			if ( null == m_transform.parent )
			{
				Debug.LogError( "ProjectorHelper.Awake ( null == m_transform.parent )" );
			}
		}

		// 프레임갱신...
		void LateUpdate()
		{
			Vector3 pos = m_transform.parent.position;
			pos.y += m_back_clip;

			RaycastHit hit;
			// Casts down up to m_front_clip; with no hit, the object stays m_back_clip above the
			// parent.
			if ( Physics.Raycast( pos, Vector3.down, out hit, m_front_clip, m_layer ) )
			{
				pos.y = hit.point.y + m_back_clip;
			}

			base.transform.position = pos;
		}
    }
}
