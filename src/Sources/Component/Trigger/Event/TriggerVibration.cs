/*
 * Requests a device vibration of a configured duration when an actor enters or leaves the trigger,
 * or on the first user event after each enable. Each event has its own prop that holds only a
 * duration, and OnTrigger passes that duration straight to GameSystem.Vibrate.
 */
using UnityEngine;
using System;

namespace CylaNo {
	[System.Serializable]
	public class TriggerVibrationProp {
		public float m_duration;
	}

	//##################################################################################
	//##################################################################################
	//##################################################################################

	public class TriggerVibration : ITrigger {
		public TriggerVibrationProp m_user_prop = new TriggerVibrationProp();
		public TriggerVibrationProp m_enter_prop = new TriggerVibrationProp();
		public TriggerVibrationProp m_leave_prop = new TriggerVibrationProp();

		/// <summary>
		/// Set by OnUserEvent and cleared by OnDisabled, so the user vibration fires once per
		/// enabled period.
		/// </summary>
		private bool m_used_user_prop;

		protected override void OnDisabled() {
			m_used_user_prop = false;
		}

		protected override void OnEnter(Actor actor) {
			OnTrigger(actor, ref m_enter_prop);
		}

		protected override void OnLeave(Actor actor) {
			OnTrigger(actor, ref m_leave_prop);
		}

		// ****************************************************************
		// ITrigger
		// ****************************************************************
		public override bool IsQueryTriggerInteraction() {
			return true;
		}

		public override void OnUserEvent(Actor actor) {
			if(m_used_user_prop) return;
			m_used_user_prop = true;

			// empty check :
			base.OnUserEvent(actor);

			// on trigger :
			OnTrigger(actor, ref m_user_prop);
		}

		// ****************************************************************
		// Trigger
		// ****************************************************************
		private void OnTrigger(Actor actor, ref TriggerVibrationProp prop) {
			// The actor is not read, so this runs even for a null actor, and a zero duration is
			// passed through unchanged.
			GameSystem.Get().Vibrate(prop.m_duration);
		}
	}
}
