using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 포탈 블럭 : 들어온 액터를 이어진 포탈 블럭 ( m_portal ) 로 옮긴다.
    public class TriggerBlockPortal : TriggerBlock
    {
        [NonSerialized] public Block m_portal = null;                  // 나가는 포탈
        protected override void OnEnter( Actor actor )
        {
            // 다른 포탈에서 막 나온 액터.
            if( m_arrived )
            {
                m_arrived = false;
                return;
            }
            if( null == m_portal ) return;
            Vector3 pos = actor.Transform.position - m_block.Transform.position + m_portal.Transform.position;
            // 나가는 포탈에 서는 높이 ( StageSystem.GetSpawn 과 같다 )
            pos.y = m_portal.Transform.position.y - ( Setting.m_grid_size * 0.5f - 0.005f );
            actor.Transform.SetParent( null );
            actor.Transform.position = pos;
            if( null != m_portal.PortalTrigger )
            {
                m_portal.PortalTrigger.m_arrived = true;
            }
        }
        protected override void OnLeave( Actor actor )
        {
            m_arrived = false;
        }
        public override void OnStop()
        {
            m_arrived = false;
        }
        private bool m_arrived = false;
    }
}
