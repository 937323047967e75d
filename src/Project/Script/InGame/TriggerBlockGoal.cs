using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 골 블럭 : 액터가 들어오면 "TriggerGoal" ( PanelGamePlay, StageEditor 가 스테이지를 끝낸다 )
    public class TriggerBlockGoal : TriggerBlock
    {
        protected override void OnEnter( Actor actor )
        {
            GameSystem.OnGameEvent( "TriggerGoal", m_block );
        }
        // 게임에서는 골 이펙트를 붙인다. ( 골에 닿으면 PanelGamePlay 가 지운다 )
        public override void OnReady( bool editor )
        {
            Block.m_goal_vfx_unique_id = -1;
            if( editor ) return;
            VfxPlayer vfx = GameSystem.Get().Effect.Play( Setting.m_base_path_vfx + "goal", -1, true, m_block.RootTransform, Vector3.zero );
            if( null != vfx )
            {
                Block.m_goal_vfx_unique_id = vfx.m_id;
            }
        }
    }
}
