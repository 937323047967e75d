/*
 * Sets a configured GameObject active or inactive when the player enters, when the player leaves,
 * or when a user event reaches this trigger. Each case has its own target and flag, and a case
 * without a target does nothing. The user-event case fires at most once while the component stays
 * enabled, because OnDisabled clears its used flag.
 */
using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    /// <summary>
    /// One action: the object to change and the active state it is set to.
    /// </summary>
    [Serializable]
    public class TriggerActivatorProp
    {
        public GameObject m_target = null;
        public bool m_active = true;
    }
    public class TriggerActivator : ITrigger
    {
        public TriggerActivatorProp m_user_prop = new TriggerActivatorProp();
        public TriggerActivatorProp m_enter_prop = new TriggerActivatorProp();
        public TriggerActivatorProp m_leave_prop = new TriggerActivatorProp();
        private bool m_used_user_prop = false;
        protected override void OnDisabled()
        {
            m_used_user_prop = false;
        }
        protected override void OnEnter( Actor actor )
        {
            OnTrigger( actor, ref m_enter_prop );
        }
        protected override void OnLeave( Actor actor )
        {
            OnTrigger( actor, ref m_leave_prop );
        }
        public override bool IsQueryTriggerInteraction() { return true; }
        public override void OnUserEvent( Actor actor )
        {
            // The flag is set before the event is forwarded, so the actor is notified and the
            // target changed only on the first call.
            if( true == m_used_user_prop ) return;
            m_used_user_prop = true;
            base.OnUserEvent( actor );
            OnTrigger( actor, ref m_user_prop );
        }
        private void OnTrigger( Actor actor, ref TriggerActivatorProp prop )
        {
            if( null == prop.m_target ) return;
            prop.m_target.SetActive( prop.m_active );
        }
    }
}
