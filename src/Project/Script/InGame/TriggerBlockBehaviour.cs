/*
 * When an actor enters, plays this block's "event" animation and starts every linked target block.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 트리거 블럭 : 액터가 들어오면 이 트리거에 이어진 블럭들 ( m_targets ) 을 시작한다.
    public class TriggerBlockBehaviour : TriggerBlock
    {
        [NonSerialized] public List<Block> m_targets = new List<Block>();
        protected override void OnEnter( Actor actor )
        {
            m_block.OnBlockEvent( true );
            for( int i=0;i<m_targets.Count;i++ )
            {
                m_targets[i].Play();
            }
        }
        public override void OnStop()
        {
            // OnStop empties the targets, so they must be filled again before the next run.
            m_targets.Clear();
        }
    }
}
