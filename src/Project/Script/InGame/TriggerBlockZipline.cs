using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 집라인 블럭 : 블럭에서 이어진 그리드까지 줄이 있고, 들어온 액터는 ( ZiplineA, ZiplineB ) 줄에 매달려 간다.
    public class TriggerBlockZipline : TriggerBlockActived<TriggerBlockZipline>
    {
        public Vector3 m_actor_offset = new Vector3( 0.0f, -2.2f, 0.0f );  // 매달린 액터의 발 위치 ( 줄 기준 )
        // 액터가 매달린 집라인 블럭.
        public static TriggerBlockZipline ZiplineTrigger()
        {
            return ms_actived;
        }
        // direction : 블럭 중심에서 이어진 그리드 중심까지.
        public void Ready( Vector3 direction )
        {
            m_direction = direction;
        }
        // move : 이번에 z 로 움직일 거리. 줄 끝을 지나면 떨어진다. ( Air_Fall )
        public void SetActorPos( Actor actor, bool attach, float move )
        {
            if( attach )
            {
                actor.Transform.SetParent( m_block.Transform );
                m_rate = 0.0f;
                if( 0.0f < m_direction.z )
                {
                    actor.LookAt = Type.EDirection.Right;
                }
                else if( 0.0f > m_direction.z )
                {
                    actor.LookAt = Type.EDirection.Left;
                }
            }
            else if( 0.0f != m_direction.z )
            {
                m_rate += move / m_direction.z;
            }
            if( 0.0f > m_rate || 1.0f < m_rate )
            {
                actor.Transform.SetParent( null );
                actor.OnUserEvent( Type.EUserEvent.Air_Fall );
                return;
            }
            Vector3 pos = m_block.Transform.position + m_direction * m_rate + m_actor_offset;
            pos.x = actor.Transform.position.x;
            actor.Transform.position = pos;
        }
        private Vector3 m_direction = Vector3.zero;
        private float m_rate = 0.0f;
    }
}
