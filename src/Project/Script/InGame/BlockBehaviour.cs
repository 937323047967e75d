/*
 * Defines how a block moves or shows over time. An abstract base holds the owning Block, set
 * through SetOwner, and six serializable kinds override Ready for the initial pose, Play for the
 * start, and OnFixedUpdate for the per-tick update. Direction and Rotation turn the block about
 * its local x axis. Revolution and Waypoint move the whole block in the y-z plane around the
 * owner's m_center, in units of Setting.m_grid_size. Blink and Switch change visibility through
 * the owner's SetShow. Fields marked NonSerialized hold runtime progress and are reset in Ready.
 */
using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 블럭의 행동. ( GridEditor.m_behaviours 에 저장, 스테이지 시작 시 Block.m_behaviours 에 넣는다 )
    // Block.Ready : 처음 상태, Block.Play : 시작, Block.OnFixedUpdate : 시작된 동안 갱신.
    [Serializable]
    public abstract class BlockBehaviour
    {
        /// <summary>
        /// Not serialized, so SetOwner has to be called after loading and before any override runs.
        /// </summary>
        [NonSerialized]
        protected Block m_owner = null;
        public abstract Type.EBlockBehaviour GetBehaviourType();
        public void SetOwner( Block owner )
        {
            m_owner = owner;
        }
        public virtual void Ready( bool editor ) { }
        public virtual void Play() { }
        public virtual void OnFixedUpdate( float delta_time ) { }
        // 회전은 SubTransform 이 있으면 SubTransform 을 돌린다. ( 발사 블럭의 발사 방향 )
        protected Transform GetRotateTransform()
        {
            return ( null != m_owner.SubTransform ) ? m_owner.SubTransform : m_owner.Transform;
        }
    }

    // 방향 : 정해진 방향을 본다.
    [Serializable]
    public class BlockBehaviourDirection : BlockBehaviour
    {
        public Type.EDirection m_direction = Type.EDirection.Up;
        public override Type.EBlockBehaviour GetBehaviourType() { return Type.EBlockBehaviour.Direction; }
        public override void Ready( bool editor )
        {
            // Applied in Ready only, so the facing is set once and does not change while playing.
            GetRotateTransform().localRotation = Quaternion.Euler( GetAngle( m_direction ), 0.0f, 0.0f );
        }
        // 위 방향 기준, x 축 회전 각도. ( +z : 오른쪽 )
        public static float GetAngle( Type.EDirection direction )
        {
            // For example, RightDown gives 135 degrees; Up and any unlisted value give 0.
            switch( direction )
            {
                case Type.EDirection.Right:     return 90.0f;
                case Type.EDirection.Left:      return -90.0f;
                case Type.EDirection.Down:      return 180.0f;
                case Type.EDirection.RightUp:   return 45.0f;
                case Type.EDirection.LeftUp:    return -45.0f;
                case Type.EDirection.RightDown: return 135.0f;
                case Type.EDirection.LeftDown:  return -135.0f;
            }
            return 0.0f;
        }
    }

    // 자전 : 제자리에서 돈다.
    [Serializable]
    public class BlockBehaviourRotation : BlockBehaviour
    {
        public float m_speed = 90.0f;                                   // 초당 각도 ( - : 반대 방향 )
        public override Type.EBlockBehaviour GetBehaviourType() { return Type.EBlockBehaviour.Rotation; }
        public override void OnFixedUpdate( float delta_time )
        {
            Transform tm = GetRotateTransform();
            // Adds an increment each tick. At speed 90 with a delta of 0.02, the rotation turns
            // 1.8 degrees per tick; a negative speed turns the other way.
            tm.localRotation = tm.localRotation * Quaternion.Euler( m_speed * delta_time, 0.0f, 0.0f );
        }
    }

    // 공전 : 그리드 중심을 돈다.
    [Serializable]
    public class BlockBehaviourRevolution : BlockBehaviour
    {
        public float m_radius = 1.0f;                                   // 반지름 ( 그리드 단위 )
        public float m_speed = 90.0f;                                   // 초당 각도 ( - : 반대 방향 )
        public float m_angle = 0.0f;                                    // 시작 각도 ( 0 : 오른쪽, 90 : 위 )
        [NonSerialized]
        private float m_curr_angle = 0.0f;
        public override Type.EBlockBehaviour GetBehaviourType() { return Type.EBlockBehaviour.Revolution; }
        public override void Ready( bool editor )
        {
            // Resetting to the start angle makes every replay begin at the same spot.
            m_curr_angle = m_angle;
            UpdatePosition();
        }
        public override void OnFixedUpdate( float delta_time )
        {
            // The angle grows without wrapping; cos and sin are periodic, so only float precision
            // limits it.
            m_curr_angle += m_speed * delta_time;
            UpdatePosition();
        }
        private void UpdatePosition()
        {
            // For example, an angle of 90 with radius 1 puts the block one grid size above
            // m_center, with z effectively unchanged.
            double radian = m_curr_angle * System.Math.PI / 180.0;
            Vector3 pos = m_owner.m_center;
            pos.z += (float)System.Math.Cos( radian ) * m_radius * Setting.m_grid_size;
            pos.y += (float)System.Math.Sin( radian ) * m_radius * Setting.m_grid_size;
            // Sets the world position, regardless of any parent transform.
            m_owner.Transform.position = pos;
        }
    }

    // 경유지 : 그리드 중심에서 한 그리드씩 경유지를 따라 움직인다.
    [Serializable]
    public class BlockBehaviourWaypoint : BlockBehaviour
    {
        public Type.EMove m_move = Type.EMove.PingPong;                 // 끝에 닿으면 : 멈춤, 처음으로, 되돌아감
        public float m_speed = 1.0f;                                    // 초당 그리드
        public int m_waypoint_num = 0;                                  // 경유지 개수
        public Type.EDirection[] m_waypoints = new Type.EDirection[0];  // 이전 경유지에서 다음 경유지로의 방향 ( Left, Right, Up, Down )
        [NonSerialized]
        private int m_from = 0;
        [NonSerialized]
        private int m_to = 0;
        [NonSerialized]
        private Vector3 m_pos = Vector3.zero;
        public override Type.EBlockBehaviour GetBehaviourType() { return Type.EBlockBehaviour.Waypoint; }
        public override void Ready( bool editor )
        {
            m_from = 0;
            // With no waypoints, m_to equals m_from, so OnFixedUpdate never moves the block.
            m_to = ( 0 < m_waypoint_num ) ? 1 : 0;
            m_pos = m_owner.m_center;
            m_owner.Transform.position = m_pos;
        }
        public override void OnFixedUpdate( float delta_time )
        {
            // World distance available this tick. For example, speed 1 with a delta of 0.02 gives
            // 0.02 grid sizes.
            float move = m_speed * Setting.m_grid_size * delta_time;
            // The loop lets one tick pass several waypoints when the budget is larger than the
            // remaining distance.
            while( m_from != m_to && 0.0f < move )
            {
                Vector3 target = GetPoint( m_to );
                float distance = Vector3.Distance( m_pos, target );
                if( move < distance )
                {
                    // Moves partway toward the target and spends the whole budget.
                    m_pos = m_pos + ( target - m_pos ) * ( move / distance );
                    break;
                }
                // 도착
                m_pos = target;
                move -= distance;
                // Keeps the index just reached, so it becomes m_from after m_to advances.
                int to = m_to;
                switch( m_move )
                {
                    case Type.EMove.Once:
                        // At the last point, m_to stays at m_waypoint_num, which equals m_from
                        // after this step, so the block stops there.
                        m_to = Mathf.Min( m_to + 1, m_waypoint_num );
                        break;
                    case Type.EMove.Loop:
                        // Past the last index the target wraps to 0, the centre. For example, with
                        // 3 points the targets run 1, 2, 3, 0, 1, and 3 to 0 is a straight line
                        // back.
                        m_to = ( m_to + 1 ) % ( m_waypoint_num + 1 );
                        break;
                    case Type.EMove.PingPong:
                        // Moving backward, the target keeps decreasing and bounces from 0 to 1;
                        // moving forward, it bounces at the end. For example, with 2 points the
                        // targets run 1, 2, 1, 0, 1.
                        m_to = ( m_to < m_from ) ? ( ( 0 == m_to ) ? 1 : m_to - 1 ) : ( ( m_waypoint_num == m_to ) ? m_to - 1 : m_to + 1 );
                        break;
                }
                // With any other m_move, m_to is unchanged and now equals m_from, so movement
                // ends.
                m_from = to;
            }
            m_owner.Transform.position = m_pos;
        }
        /// <summary>
        /// Point 0 is m_center, and each further index adds one grid step per stored direction.
        /// Directions other than Left, Right, Up and Down add nothing, and index may reach
        /// m_waypoint_num, so the array needs at least that many entries.
        /// </summary>
        private Vector3 GetPoint( int index )
        {
            Vector3 pos = m_owner.m_center;
            for( int i=0;i<index;i++ )
            {
                switch( m_waypoints[i] )
                {
                    case Type.EDirection.Left:  pos.z -= Setting.m_grid_size;   break;
                    case Type.EDirection.Right: pos.z += Setting.m_grid_size;   break;
                    case Type.EDirection.Up:    pos.y += Setting.m_grid_size;   break;
                    case Type.EDirection.Down:  pos.y -= Setting.m_grid_size;   break;
                }
            }
            return pos;
        }
    }

    // 깜빡임 : 보였다 사라졌다 한다.
    [Serializable]
    public class BlockBehaviourBlink : BlockBehaviour
    {
        public float m_show_time = 2.0f;                                // 보이는 시간
        public float m_hide_time = 1.0f;                                // 사라진 시간
        public float m_start_time = 0.0f;                               // 시작 시간 ( 보이는 시간부터 )
        [NonSerialized]
        private float m_time = 0.0f;
        public override Type.EBlockBehaviour GetBehaviourType() { return Type.EBlockBehaviour.Blink; }
        public override void Ready( bool editor )
        {
            m_time = m_start_time;
            // In the editor the block stays shown and the cycle is not applied; m_time is still
            // reset.
            if( editor )
            {
                m_owner.SetShow( true );
                return;
            }
            UpdateShow();
        }
        public override void OnFixedUpdate( float delta_time )
        {
            m_time += delta_time;
            UpdateShow();
        }
        private void UpdateShow()
        {
            float cycle = m_show_time + m_hide_time;
            // A cycle of zero or less leaves visibility untouched.
            if( 0.0f >= cycle ) return;
            float time = m_time % cycle;
            // C# % keeps the dividend's sign, so negative times are shifted into the cycle. For
            // example, with show 2, hide 1 and start -0.5, the time becomes 2.5 and the block is
            // hidden.
            if( 0.0f > time ) time += cycle;
            bool show = ( time < m_show_time );
            // SetShow is called only on a change, so colliders and renderers are not rewritten
            // every tick.
            if( show != m_owner.GetShow() )
            {
                m_owner.SetShow( show );
            }
        }
    }

    // 스위치 : 트리거가 시작할 때마다 보임이 바뀐다.
    [Serializable]
    public class BlockBehaviourSwitch : BlockBehaviour
    {
        public bool m_show = false;                                     // 처음에 보임
        public override Type.EBlockBehaviour GetBehaviourType() { return Type.EBlockBehaviour.Switch; }
        public override void Ready( bool editor )
        {
            // The editor always shows the block; in play, m_show decides the starting state.
            m_owner.SetShow( editor || m_show );
        }
        public override void Play()
        {
            // Flips the current visibility, so each Play from a trigger alternates between shown
            // and hidden.
            m_owner.SetShow( !m_owner.GetShow() );
        }
    }
}
