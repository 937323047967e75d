/*
 * Makes an actor blink near the end of a timed window: after an optional wait, visibility toggles
 * at a normal rate in the last three seconds and twice as fast in the last second. Instances come
 * from a static pool through New. They are updated each frame until the duration passes or the
 * behaviour turns to "dead". On detach they force visibility back on, reset and are released to
 * the pool.
 */
using UnityEngine;
using Type = CylaNo.Type;

namespace CylaNo
{
    public class ActorComponent_Blink : ActorComponent
    {
         #region ConstVariables
        private const float m_interval_normal_start_time = 3f;
        /// <summary>
        /// Half-period lengths: show and hide flip every 0.133332 s in the normal phase and every
        /// 0.066666 s in the fast phase.
        /// </summary>
        private const float m_interval_normal_speed = 0.133332f;
        private const float m_interval_fast_start_time = 1f;
        private const float m_interval_fast_speed = 0.066666f;
        #endregion
        protected float m_wait;

        public override void Init()
        {
            base.Init();
            m_duration = 1.0f;
        }
        public override void OnAttach()
        {
        }
        public override void OnDetach()
        {
            // Visibility is forced on in case the last update left the actor hidden.
            m_actor.Show(true);
            Init();
            m_pool.Release(this);
        }
        public override bool OnUpdate(float delta_time)
        {
            m_elapsed_time += Time.deltaTime;
            if (m_duration < m_elapsed_time)
            {
                return false;
            }

            if (m_wait < m_elapsed_time)
            {
                float remain = m_duration - m_elapsed_time;
                if (m_interval_fast_start_time > remain)
                {
                    bool show = true;
                    // Counts whole half-periods since the phase began, and an even count hides, so
                    // each phase starts hidden. Example: duration 5 and elapsed 4.5 give remain
                    // 0.5, then (1 - 0.5) / 0.066666 = 7.5, truncated to 7, which is odd, so the
                    // actor is shown.
                    if (0 == (int)((m_interval_fast_start_time - remain) / m_interval_fast_speed) % 2)
                    {
                        show = false;
                    }
                    m_actor.Show(show);
                }
                else if (m_interval_normal_start_time > remain)
                {
                    bool show = true;
                    if (0 == (int)((m_interval_normal_start_time - remain) / m_interval_normal_speed) % 2)
                    {
                        show = false;
                    }
                    m_actor.Show(show);
                }
            }

            return true;
        }
        public override bool OnBehaviourChanged(ActorBehaviour last, ActorBehaviour active)
        {
            if (null != active && active.Name.Equals("dead"))
            {
                return false;
            }

            return true;
        }

        public static ActorComponent_Blink New(Actor actor, float duration, float wait = 0)
        {
            ActorComponent_Blink component = m_pool.New();
            component.m_actor = actor;
            component.m_unique_id = "ActorComponent_Blink".GetHashCode();
            component.m_duration = duration;
            component.m_wait = wait;
            return component;
        }
        #region PrivateVariables
        private static SimplePool<ActorComponent_Blink> m_pool = new SimplePool<ActorComponent_Blink>(20);
        protected float m_duration = 1.0f;
        #endregion
    }
}
