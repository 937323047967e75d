/*
 * A trigger-bound hook on a behaviour: when the behaviour receives the matching event, Fire may
 * run a delegate whose returned event replaces the incoming one. Non-reusable actions fire once
 * per entry, since OnEnter clears the done flag.
 */
using UnityEngine;

namespace CylaNo
{
    public delegate Type.EUserEvent BehaviourActionDoIt(BehaviourAction action, float anim_time);

    public class BehaviourAction
    {
        protected Type.EUserEvent m_trigger;
        protected bool m_reuse = true;
        protected bool m_done = false;

        protected BehaviourActionDoIt m_doit = null;
        public Type.EUserEvent Trigger { get { return m_trigger; } set { m_trigger = value; } }
        public bool IsDone { get { return m_done; } set { m_done = value; } }

        public virtual void OnEnter()
        {
            m_done = false;
        }
        
        public virtual void OnLeave()
        {
        }

        public virtual Type.EUserEvent Fire(float anim_time)
        {
            if (m_done)
            {
                return m_trigger;
            }

            // The action is marked done before the delegate runs, so the delegate runs at most
            // once per entry even if it raises the same event again.
            if (!m_reuse)
            {
                m_done = true;
            }

            if (null != m_doit)
            {
                return m_doit(this, anim_time);
            }

            return m_trigger;
        }

        public static BehaviourAction New(Type.EUserEvent trigger, bool reuse, BehaviourActionDoIt doit)
        {
            return new BehaviourAction() { m_trigger = trigger, m_reuse = reuse, m_doit = doit };
        }
    }
}
