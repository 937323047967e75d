/*
 * Forwards a configured user event to the actor that enters or leaves the trigger, with separate
 * events for enter and leave; None turns either side off, and a null actor is ignored.
 */
using UnityEngine;
using System;

namespace CylaNo {
	public class TriggerUserEvent : ITrigger {
		public Type.EUserEvent m_enter_event = Type.EUserEvent.None;
		public Type.EUserEvent m_leave_event = Type.EUserEvent.None;

		protected override void OnEnter(Actor actor) {
			OnTrigger(actor, m_enter_event);
		}

		protected override void OnLeave(Actor actor) {
			OnTrigger(actor, m_leave_event);
		}

		// ****************************************************************
		// ITrigger
		// ****************************************************************
		public override bool IsQueryTriggerInteraction() {
			return true;
		}

		// ****************************************************************
		// Trigger
		// ****************************************************************
		protected virtual void OnTrigger(Actor actor, Type.EUserEvent evt) {
			if(Type.EUserEvent.None == evt) return;
			if(null != actor) {
				// The second argument is always true here; OnTrigger is virtual, so derived
				// triggers can replace this forwarding.
				actor.OnUserEvent(evt, true);
			}
		}
	}
}
