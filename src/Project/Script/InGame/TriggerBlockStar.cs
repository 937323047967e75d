using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 별 블럭 : 액터가 들어오면 "TriggerStar" ( PanelGamePlay, StageEditor 가 별을 얻는다 )
    public class TriggerBlockStar : TriggerBlock
    {
        protected override void OnEnter( Actor actor )
        {
            GameSystem.OnGameEvent( "TriggerStar", m_block );
        }
    }
}
