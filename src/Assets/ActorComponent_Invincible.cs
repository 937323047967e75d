/*
 * Gives an actor the Invincible condition for a set time. The condition is added on attach and
 * subtracted on detach, so each attach needs exactly one matching detach. Updates return false
 * once the duration passes, and a change to the "dead" behaviour also returns false. After detach
 * the instance is reset and released to the static pool.
 */
using UnityEngine;
using Type = CylaNo.Type;

namespace CylaNo
{
    public class ActorComponent_Invincible : ActorComponent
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
            m_actor.Add(Type.EActorCondition.Invincible);
        }
        public override void OnDetach()
        {
            m_actor.Sub(Type.EActorCondition.Invincible);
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

        public static ActorComponent_Invincible New(Actor actor, float duration)
        {
            ActorComponent_Invincible component = m_pool.New();
            component.m_actor = actor;
            // The id is the hash of the type name, so every instance of this component carries the
            // same id.
            component.m_unique_id = "ActorComponent_Invincible".GetHashCode();
            component.m_duration = duration;
            return component;
        }
        #region PrivateVariables
        private static SimplePool<ActorComponent_Invincible> m_pool = new SimplePool<ActorComponent_Invincible>(20);
        protected float m_duration = 1.0f;
        #endregion
    }
}
