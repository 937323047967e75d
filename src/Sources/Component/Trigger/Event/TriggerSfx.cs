/*
 * Plays sounds on a target object in response to trigger enter, leave and user events.
 * TriggerSfxProp holds a target, an attach flag and a name, plus a hash derived in OnAwake.
 * TriggerSfx keeps one prop per event and requests a non-looping play through the shared Sound
 * system. TriggerSfxArea keeps a single sound that starts on enter and is released on leave or
 * disable. A missing target falls back to the trigger's own GameObject, and an inactive target is
 * logged but still used.
 */
using UnityEngine;
using System;

namespace CylaNo {
	[System.Serializable]
	public class TriggerSfxProp {
		/// <summary>
		/// When null, OnTrigger fills it with the trigger's own GameObject, and the assignment
		/// stays in the prop for later calls.
		/// </summary>
		public GameObject m_target;
		public bool m_attach;
		public string m_name = string.Empty;

		/// <summary>
		/// Recomputed in OnAwake from the prefixed name; it stays -1 when the name is empty.
		/// </summary>
		[NonSerialized] public int m_hash = -1;
	}

	//##################################################################################
	//##################################################################################
	//##################################################################################

	public class TriggerSfx : ITrigger {
		public TriggerSfxProp m_user_prop = new TriggerSfxProp();
		public TriggerSfxProp m_enter_prop = new TriggerSfxProp();
		public TriggerSfxProp m_leave_prop = new TriggerSfxProp();

		/// <summary>
		/// Set by OnUserEvent so the user prop plays once; OnDisabled clears it.
		/// </summary>
		private bool m_used_user_prop;

		protected override void OnDisabled() {
			m_used_user_prop = false;
		}

		protected override void OnAwake() {
			// name + hash :
			if(!string.IsNullOrEmpty(m_user_prop.m_name)) {
				m_user_prop.m_name = Setting.m_base_path_sfx + m_user_prop.m_name;
				m_user_prop.m_hash = m_user_prop.m_name.ToLower().GetHashCode();
			}
			if(!string.IsNullOrEmpty(m_enter_prop.m_name)) {
				m_enter_prop.m_name = Setting.m_base_path_sfx + m_enter_prop.m_name;
				m_enter_prop.m_hash = m_enter_prop.m_name.ToLower().GetHashCode();
			}
			if(!string.IsNullOrEmpty(m_leave_prop.m_name)) {
				m_leave_prop.m_name = Setting.m_base_path_sfx + m_leave_prop.m_name;
				m_leave_prop.m_hash = m_leave_prop.m_name.ToLower().GetHashCode();
			}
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
		private void OnTrigger(Actor actor, ref TriggerSfxProp prop) {
			// check :
			if(null == prop.m_target) {
				// The fallback is written before the empty-name check, so even props that never
				// play end up pointing at this object.
				prop.m_target = this.gameObject;
			}

			// empty check :
			if(string.IsNullOrEmpty(prop.m_name)) return;
			
			// debug :
			if(!prop.m_target.activeSelf) {
				// Inactive targets are only reported; the sound is still requested below.
				Debug.LogError("TriggerSfx.OnTrigger ( false == m_target.activeSelf ) : " + prop.m_target.name);
			}
			if(!prop.m_target.activeInHierarchy) {
				Debug.LogError("TriggerSfx.OnTrigger ( false == prop.m_target.activeInHierarchy ) : " + prop.m_target.name);
			}

			// play sound effect :
			if(Setting.m_use_sfx) {
				GameSystem.Get().Sound.Play(prop.m_name, prop.m_hash, false, prop.m_attach, prop.m_target.transform);
			}
		}
	}

	//##################################################################################
	//##################################################################################
	//##################################################################################

	public class TriggerSfxArea : ITrigger {
		/// <summary>
		/// Falls back to this GameObject on the first enter or leave.
		/// </summary>
		public GameObject m_target;
		public bool m_attach;

		/// <summary>
		/// Passed to Sound.Play on enter; on leave only a looping sound is stopped, while a
		/// non-looping one is just forgotten.
		/// </summary>
		public bool m_loop = true;
		public string m_name = string.Empty;

		[NonSerialized] public int m_hash = -1;

		/// <summary>
		/// Id captured when the sound started; it is compared with m_sfx.m_id before stopping, so a
		/// player whose id has changed since then is left untouched.
		/// </summary>
		private int m_sfx_id = -1;
		private SfxPlayer m_sfx;

		protected override void OnDisabled() {
			// Releases the area sound when the component is disabled, with the same id check as
			// leave, but this path passes false to Stop where leave passes true.
			if(null != m_sfx && m_sfx_id == m_sfx.m_id) {
				m_sfx.Stop(false);

				m_sfx_id = -1;
				m_sfx = null;
			}
		}

		protected override void OnAwake() {
			// name + hash :
			if(!string.IsNullOrEmpty(m_name)) {
				m_name = Setting.m_base_path_sfx + m_name;
				m_hash = m_name.ToLower().GetHashCode();
			}
		}

		protected override void OnEnter(Actor actor) {
			OnTrigger(actor, true);
		}

		protected override void OnLeave(Actor actor) {
			OnTrigger(actor, false);
		}

		// ****************************************************************
		// Trigger
		// ****************************************************************
		private void OnTrigger(Actor actor, bool entered) {
			// check :
			if(null == m_target) {
				m_target = this.gameObject;
			}

			// empty check :
			if(string.IsNullOrEmpty(m_name)) return;
			
			// debug :
			if(!m_target.activeSelf) {
				Debug.LogError("TriggerSfxArea.OnTrigger ( false == m_target.activeSelf ) : " + m_target.name);
			}
			if(!m_target.activeInHierarchy) {
				Debug.LogError("TriggerSfxArea.OnTrigger ( false == prop.m_target.activeInHierarchy ) : " + m_target.name);
			}

			if(entered) { // enter
				// play sound effect :
				if(Setting.m_use_sfx) {
					// If sfx is disabled nothing is recorded; if Play returns null, m_sfx becomes
					// null and the next leave does nothing.
					m_sfx = GameSystem.Get().Sound.Play(m_name, m_hash, m_loop, m_attach, m_target.transform);
					if(null != m_sfx) {
						m_sfx_id = m_sfx.m_id;
						return;
					}
				}
				return;
			}

			// leave
			if(null != m_sfx && m_sfx_id == m_sfx.m_id) {
				if(m_loop) {
					m_sfx.Stop(true);
				}

				// The handle is cleared whether or not Stop ran, so a second leave does nothing.
				m_sfx_id = -1;
				m_sfx = null;
			}
		}
	}
}
