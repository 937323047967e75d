using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 발사 블럭 : 들어온 액터를 안에 넣고 ( Fire_Ready ), 발사하면 ( Fire ) 블럭이 보는 방향으로 날린다.
    public class TriggerBlockFire : TriggerBlockActived<TriggerBlockFire>
    {
        [NonSerialized] public float m_fire_speed = 0.0f;              // Setting.m_block_fire_speeds
        // 액터가 들어가 있는 발사 블럭.
        public static TriggerBlockFire FireTrigger()
        {
            return ms_actived;
        }
        // 발사 준비 : 액터를 블럭 가운데에 붙인다.
        public void OnActor( Actor actor )
        {
            actor.Movement.Bounce = 0f;
            actor.Movement.Force = Vector3.zero;
            actor.Movement.Velocity = Vector3.zero;
            actor.Transform.SetParent( m_block.Transform );
            Vector3 pos = m_block.Transform.position;
            pos.x = actor.Transform.position.x;
            pos.y -= actor.Collider.center.y;
            actor.Transform.position = pos;
        }
        // 발사 : 액터는 이제 블럭 안에 없다.
        public void OnFire( Actor actor )
        {
            if( this == ms_actived )
            {
                ms_actived = null;
            }
        }
    }
}
