using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 그네 블럭 : SubTransform ( 줄 ) 이 좌우로 흔들리고, 들어온 액터는 ( Swing ) 줄 끝에 매달려 간다.
    public class TriggerBlockSwing : TriggerBlockActived<TriggerBlockSwing>
    {
        public float m_angle = 60.0f;                                   // 흔들리는 각도 ( 좌우 )
        public Vector3 m_actor_offset = new Vector3( 0.0f, -2.2f, 0.0f );  // 매달린 액터의 발 위치 ( 줄 기준 )
        // 줄 끝이 움직이는 방향. ( 멈춰 있으면 zero )
        public Vector3 SwingDir { get { return m_swing_dir; } }
        // 액터가 매달린 그네 블럭.
        public static TriggerBlockSwing SwingTrigger()
        {
            return ms_actived;
        }
        // start : 시작 시간, speed : 초당 각도, wait_time : 양 끝에서 멈추는 시간.
        public void Ready( float start, float speed, float wait_time )
        {
            m_time = start;
            m_speed = speed;
            m_wait_time = wait_time;
            UpdateSwing();
        }
        public void SetActorPos( Actor actor, bool attach )
        {
            if( attach )
            {
                actor.Transform.SetParent( m_block.Transform );
            }
            Transform tm = ( null != m_block.SubTransform ) ? m_block.SubTransform : m_block.Transform;
            Vector3 pos = tm.TransformPoint( m_actor_offset );
            pos.x = actor.Transform.position.x;
            actor.Transform.position = pos;
        }
        public override void OnFixedUpdate( float delta_time )
        {
            m_time += delta_time;
            UpdateSwing();
        }
        // -angle 에서 +angle 로 ( 왼쪽으로 ), 멈춤, +angle 에서 -angle 로 ( 오른쪽으로 ), 멈춤.
        private void UpdateSwing()
        {
            m_swing_dir = Vector3.zero;
            if( 0.0f >= m_speed ) return;
            float move_time = m_angle * 2.0f / m_speed;
            float cycle = ( move_time + m_wait_time ) * 2.0f;
            float time = m_time % cycle;
            if( 0.0f > time ) time += cycle;
            float angle = -m_angle;
            float dir = 0.0f;
            if( time < move_time )
            {
                angle = -m_angle + m_speed * time;
                dir = 1.0f;
            }
            else if( time < move_time + m_wait_time )
            {
                angle = m_angle;
            }
            else if( time < move_time * 2.0f + m_wait_time )
            {
                angle = m_angle - m_speed * ( time - move_time - m_wait_time );
                dir = -1.0f;
            }
            Transform tm = ( null != m_block.SubTransform ) ? m_block.SubTransform : m_block.Transform;
            tm.localRotation = Quaternion.Euler( angle, 0.0f, 0.0f );
            // 줄 끝 ( 아래 ) 의 접선 방향.
            if( 0.0f != dir )
            {
                m_swing_dir = tm.rotation * new Vector3( 0.0f, 0.0f, -dir );
            }
        }
        private float m_time = 0.0f;
        private float m_speed = 0.0f;
        private float m_wait_time = 0.0f;
        private Vector3 m_swing_dir = Vector3.zero;
    }
}
