/*
 * Owns the active behaviour of one actor and moves between behaviours: Change runs OnLeave on the
 * old one and OnEnter on the new one, then tells the actor. Update and OnFixedUpdate poll
 * GetNextBehaviour both before and after ticking, so a reserved transition is taken in the same
 * frame it is raised. OnUserEvent only forwards the event unless an immediate switch is requested.
 */
using UnityEngine;

namespace CylaNo
{
    public class BehaviourController
    {
        private Actor m_actor = null;
        private ActorBehaviour m_default_behaviour = null;
        private ActorBehaviour m_actived_behaviour = null;
        private ActorBehaviour m_last_behaviour = null;

        public Actor Actor { get { return m_actor; } set { m_actor = value; } }
        public ActorBehaviour DefaultBehaviour { get { return m_default_behaviour; } set { m_default_behaviour = value; } }
        public ActorBehaviour ActivedBehaviour { get { return m_actived_behaviour; } }
        public ActorBehaviour LastBehaviour { get { return m_last_behaviour; } }

        public void Change(ActorBehaviour behaviour)
        {
            if(null != m_actived_behaviour)
            {
                m_actived_behaviour.OnLeave();
            }
            // This is recorded even when the old behaviour is null or equal to the incoming one,
            // and the actor is notified in those cases too; switching to the same behaviour still
            // runs its OnLeave and OnEnter.
            m_last_behaviour = m_actived_behaviour;
            m_actived_behaviour = behaviour;
            if (null != m_actived_behaviour)
            {
                m_actived_behaviour.OnEnter();
            }
            m_actor.OnBehaviourChanged(m_last_behaviour, m_actived_behaviour);
        }

        public void Update()
        {
            if (null == m_actived_behaviour)
            {
                return;
            }

            // short cast change
            var next_behaviour = m_actived_behaviour.GetNextBehaviour();
            if (null != next_behaviour)
            {
                Change(next_behaviour);
            }

            // Captured so that, if OnUpdate itself caused a Change, the newly entered behaviour is
            // not polled again this frame; its reserved event was just cleared by OnEnter.
            var behaviour = m_actived_behaviour;
            m_actived_behaviour.OnUpdate();

            // short cast change
            if (behaviour == m_actived_behaviour)
            {
                next_behaviour = m_actived_behaviour.GetNextBehaviour();
                if (null != next_behaviour)
                {
                    Change(next_behaviour);
                }
            }
        }

        public void OnFixedUpdate(float fixed_delta_time)
        {
            if (null == m_actived_behaviour)
            {
                return;
            }

            // short cast change
            var next_behaviour = m_actived_behaviour.GetNextBehaviour();
            if (null != next_behaviour)
            {
                Change(next_behaviour);
            }

            var behaviour = m_actived_behaviour;
            m_actived_behaviour.OnFixedUpdate(fixed_delta_time);

            // short cast change
            if (behaviour == m_actived_behaviour)
            {
                next_behaviour = m_actived_behaviour.GetNextBehaviour();
                if (null != next_behaviour)
                {
                    Change(next_behaviour);
                }
            }
        }
        
        public void OnUserEvent(Type.EUserEvent evt, bool change = false)
        {
            if (null != m_actived_behaviour)
            {
                m_actived_behaviour.OnUserEvent(evt);
                
                // long cast change
                if (change)
                {
                    var next_behaviour = m_actived_behaviour.GetNextBehaviour();
                    if (null != next_behaviour)
                    {
                        Change(next_behaviour);
                    }
                }
            }
        }
    }
}
