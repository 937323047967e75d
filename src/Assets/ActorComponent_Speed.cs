/*
 * Changes an actor's current run speed by a fraction of its base run speed for a set time. On
 * attach the fraction is clamped so the result stays between 1 and twice the base speed. The
 * clamped fraction is stored, so detach subtracts exactly what was added. The effect ends after
 * the duration or on a change to the "dead" behaviour.
 */
using UnityEngine;
using Type = CylaNo.Type;

namespace CylaNo
{
    public class ActorComponent_Speed : ActorComponent
    {
        protected float m_increase_speed;

        public override void Init()
        {
            base.Init();
            m_duration = 1.0f;
            m_increase_speed = 0;
        }
        public override void OnAttach()
        {
            float min = 1f;
            float max = m_actor.m_run_speed * 2;
            // Example with base 4 and current 4: a fraction of 2 would give 12, above the maximum
            // 8, so it becomes (8 - 4) / 4 = 1; a fraction of -1 would give 0, below 1, so it
            // becomes (1 - 4) / 4 = -0.75.
            if (min > m_actor.m_curr_run_speed + m_actor.m_run_speed * m_increase_speed)
            {
                m_increase_speed = (min - m_actor.m_curr_run_speed) / m_actor.m_run_speed;
            }
            else if (max < m_actor.m_curr_run_speed + m_actor.m_run_speed * m_increase_speed)
            {
                m_increase_speed = (max - m_actor.m_curr_run_speed) / m_actor.m_run_speed;
            }
            m_actor.m_curr_run_speed += m_actor.m_run_speed * m_increase_speed;
        }
        public override void OnDetach()
        {
            m_actor.m_curr_run_speed -= m_actor.m_run_speed * m_increase_speed;
            Init();
            m_pool.Release(this);
        }
        public override bool OnUpdate(float delta_time)
        {
            m_elapsed_time += Time.deltaTime;
            if (m_duration > m_elapsed_time)
            {
                return true;
            }

            return false;
        }
        public override bool OnBehaviourChanged(ActorBehaviour last, ActorBehaviour active)
        {
            if (null != active && active.Name.Equals("dead"))
            {
                return false;
            }

            return true;
        }

        public static ActorComponent_Speed New(Actor actor, float duration, float increase_speed)
        {
            ActorComponent_Speed component = m_pool.New();
            component.m_actor = actor;
            component.m_unique_id = 0;
            component.m_duration = duration;
            component.m_increase_speed = increase_speed;
            return component;
        }
        #region PrivateVariables
        private static SimplePool<ActorComponent_Speed> m_pool = new SimplePool<ActorComponent_Speed>(20);
        protected float m_duration = 1.0f;
        #endregion
    }
}
