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
    // 액터가 들어가 있는 블럭 하나를 기억하는 트리거. ( 발사, 그네, 매달리기, 집라인 )
    public abstract class TriggerBlockActived<T> : TriggerBlock where T : TriggerBlockActived<T>
    {
        protected static T ms_actived = null;
        protected override void OnEnter( Actor actor )
        {
            ms_actived = (T)this;
            OnUserEvent( actor );
        }
        protected override void OnLeave( Actor actor )
        {
            if( this == ms_actived && !IsAttached( actor ) )
            {
                ms_actived = null;
            }
        }
        public override void OnStop()
        {
            if( this == ms_actived )
            {
                ms_actived = null;
            }
        }
    }
}
