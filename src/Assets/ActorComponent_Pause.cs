/*
 * Pauses an actor for a set time by setting its Pause flag on attach and clearing it on detach.
 * Updates return true while elapsed time is below the duration. Without an OnBehaviourChanged
 * override the pause stays through behaviour changes, including to "dead". Detach resets the
 * fields and releases the instance to the static pool.
 */
using UnityEngine;
using Type = CylaNo.Type;

namespace CylaNo
{
    public class ActorComponent_Pause : ActorComponent
    {
        #region ConstVariables
        #endregion
        public override void Init()
        {
            base.Init();
            m_duration = 1.0f;
        }
        public override void OnAttach()
        {
            m_actor.Pause = true;
        }
        public override void OnDetach()
        {
            m_actor.Pause = false;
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

        public static ActorComponent_Pause New(Actor actor, float duration)
        {
            ActorComponent_Pause component = m_pool.New();
            component.m_actor = actor;
            component.m_unique_id = "ActorComponent_Pause".GetHashCode();
            component.m_duration = duration;
            return component;
        }
        #region PrivateVariables
        private static SimplePool<ActorComponent_Pause> m_pool = new SimplePool<ActorComponent_Pause>(20);
        protected float m_duration = 1.0f;
        #endregion
    }
}
