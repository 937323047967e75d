using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 매달리기 블럭 : 들어온 액터는 ( Hang ) 블럭 아래에 매달려 블럭과 같이 움직인다.
    public class TriggerBlockHang : TriggerBlockActived<TriggerBlockHang>
    {
        public Vector3 m_actor_offset = new Vector3( 0.0f, -2.2f, 0.0f );  // 매달린 액터의 발 위치 ( 블럭 중심 기준 )
        // 블럭이 움직이는 방향. ( 멈춰 있으면 zero )
        public Vector3 SwingDir { get { return m_swing_dir; } }
        // 액터가 매달린 매달리기 블럭.
        public static TriggerBlockHang HangTrigger()
        {
            return ms_actived;
        }
        public void SetActorPos( Actor actor, bool attach )
        {
            if( attach )
            {
                actor.Transform.SetParent( m_block.Transform );
            }
            Vector3 pos = m_block.Transform.position + m_actor_offset;
            pos.x = actor.Transform.position.x;
            actor.Transform.position = pos;
        }
        public override void OnReady( bool editor )
        {
            m_last_pos = m_block.Transform.position;
            m_swing_dir = Vector3.zero;
        }
        public override void OnFixedUpdate( float delta_time )
        {
            Vector3 pos = m_block.Transform.position;
            m_swing_dir = ( pos != m_last_pos ) ? ( pos - m_last_pos ).normalized : Vector3.zero;
            m_last_pos = pos;
        }
        private Vector3 m_last_pos = Vector3.zero;
        private Vector3 m_swing_dir = Vector3.zero;
    }
}
