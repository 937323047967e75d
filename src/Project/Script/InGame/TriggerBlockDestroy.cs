/*
 * Hides its block a set delay after an actor touches it. OnUserEvent starts a countdown and the
 * event animation, and the per-tick update that Block runs counts down and then calls
 * SetShow(false). OnReady and OnStop cancel any pending countdown.
 */
using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 파괴 블럭 : 액터가 닿으면 ( ActorMovement.OnHit ) m_wait_time 뒤에 사라진다. 점프 파괴 블럭은 m_user_event 로 점프시킨다.
    public class TriggerBlockDestroy : TriggerBlock
    {
        [NonSerialized] public float m_wait_time = 0.0f;
        public override void OnUserEvent( Actor actor )
        {
            base.OnUserEvent( actor );
            // Repeat touches during a countdown, or touches on an already hidden block, are
            // ignored.
            if( m_destroying || !m_block.GetShow() ) return;
            m_destroying = true;
            m_time = m_wait_time;
            m_block.OnBlockEvent( true );
        }
        public override void OnReady( bool editor )
        {
            m_destroying = false;
        }
        public override void OnStop()
        {
            m_destroying = false;
        }
        public override void OnFixedUpdate( float delta_time )
        {
            if( !m_destroying ) return;
            m_time -= delta_time;
            // A wait of zero or less hides the block on the next tick.
            if( 0.0f < m_time ) return;
            m_destroying = false;
            m_block.SetShow( false );
        }
        private bool m_destroying = false;
        private float m_time = 0.0f;
    }
}
