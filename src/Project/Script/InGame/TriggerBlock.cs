using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 블럭 트리거의 기본. ( 블럭 프리팹의 충돌체와 같은 오브젝트, Block 이 m_block 을 넣고 갱신한다 )
    public abstract class TriggerBlock : ITrigger
    {
        [NonSerialized] public Block m_block = null;
        public virtual void OnReady( bool editor ) { }
        public virtual void OnStop() { }
        public virtual void OnFixedUpdate( float delta_time ) { }
        // 액터가 이 블럭에 붙어 있는가? ( 그네, 매달리기, 집라인, 발사 )
        protected bool IsAttached( Actor actor )
        {
            return ( actor.Transform.parent == m_block.Transform );
        }
    }
}
