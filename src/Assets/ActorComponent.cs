/*
 * Base type for timed effects on one Actor: it holds the actor, an id and an elapsed timer, and
 * gets attach, detach, per-frame, fixed-step and behaviour-change callbacks whose defaults do
 * nothing and return true.
 */
using UnityEngine;
using Type = CylaNo.Type;

namespace CylaNo {
    public abstract class ActorComponent
    {
        public Actor m_actor;
        public int m_unique_id;
        protected float m_elapsed_time;

        public virtual Type.EPriority GetPriority()
        {
            return Type.EPriority.Normal;
        }
        /// <summary>
        /// Clears the actor link, id and timer; subclasses call this first and then reset their own
        /// fields.
        /// </summary>
        public virtual void Init()
        {
            m_actor = null;
            m_unique_id = 0;
            m_elapsed_time = 0f;
        }
        public virtual void OnAttach()
        {
        }
        public virtual void OnDetach()
        {

        }
        public virtual bool OnUpdate(float delta_time)
        {
            return true;
        }
        public virtual bool OnFixedUpdate(float fixed_delta_time)
        {
            return true;
        }
        public virtual bool OnBehaviourChanged(ActorBehaviour last, ActorBehaviour active)
        {
            return true;
        }
    }
}
