/*
 * Plays visual effects on a target object for trigger events. TriggerVfx keeps four props: one
 * played whenever the component becomes enabled outside loading, one for the first user event per
 * enable, and one each for enter and leave, all sent as single plays through the shared Effect
 * system. TriggerVfxArea starts one effect on enter, keeps its player and id, and stops it on
 * leave or disable. OnAwake turns names into full vfx paths and hashes them before any play.
 */
using UnityEngine;
using System;

namespace CylaNo {
	[System.Serializable]
	public class TriggerVfxProp {
		public GameObject m_target;
		public bool m_attach;
		public string m_name = string.Empty;

		[NonSerialized] public int m_hash = -1;
	}

	//##################################################################################
	//##################################################################################
	//##################################################################################

	public class TriggerVfx : ITrigger {
		/// <summary>
		/// Played from OnEnabled with a null actor; OnTrigger never reads the actor, so null is
		/// accepted.
		/// </summary>
		public TriggerVfxProp m_always_prop = new TriggerVfxProp();
		public TriggerVfxProp m_user_prop = new TriggerVfxProp();
		public TriggerVfxProp m_enter_prop = new TriggerVfxProp();
		public TriggerVfxProp m_leave_prop = new TriggerVfxProp();

		private bool m_used_user_prop;

		protected override void OnEnabled() {
			// While the game reports loading in progress, enabling plays nothing, and this prop is
			// not queued for later.
			if(GameSystem.Get().LoadingProgress) return;

			OnTrigger(null, ref m_always_prop);
		}

		/// <summary>
		/// Re-arms the user prop so it can fire again after the next enable.
		/// </summary>
		protected override void OnDisabled() {
			m_used_user_prop = false;
		}

		protected override void OnAwake() {
			// name + hash :
			if(!string.IsNullOrEmpty(m_always_prop.m_name)) {
				// Prefixes the vfx base path and hashes the lowercased result, so case-only
				// differences give the same hash.
				m_always_prop.m_name = Setting.m_base_path_vfx + m_always_prop.m_name;
				m_always_prop.m_hash = m_always_prop.m_name.ToLower().GetHashCode();
			}
			if(!string.IsNullOrEmpty(m_user_prop.m_name)) {
				m_user_prop.m_name = Setting.m_base_path_vfx + m_user_prop.m_name;
				m_user_prop.m_hash = m_user_prop.m_name.ToLower().GetHashCode();
			}
			if(!string.IsNullOrEmpty(m_enter_prop.m_name)) {
				m_enter_prop.m_name = Setting.m_base_path_vfx + m_enter_prop.m_name;
				m_enter_prop.m_hash = m_enter_prop.m_name.ToLower().GetHashCode();
			}
			if(!string.IsNullOrEmpty(m_leave_prop.m_name)) {
				m_leave_prop.m_name = Setting.m_base_path_vfx + m_leave_prop.m_name;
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
			// The flag is set before any check, so an empty user prop still uses up the single
			// user event.
			m_used_user_prop = true;

			// empty check :
			base.OnUserEvent(actor);

			// on trigger :
			OnTrigger(actor, ref m_user_prop);
		}

		// ****************************************************************
		// Trigger
		// ****************************************************************
		private void OnTrigger(Actor actor, ref TriggerVfxProp prop) {
			// check :
			if(null == prop.m_target) {
				// The fallback persists in the prop and is applied before the empty-name check.
				prop.m_target = this.gameObject;
			}

			// empty check :
			if(string.IsNullOrEmpty(prop.m_name)) return;

			// debug :
			if(!prop.m_target.activeSelf) {
				// Inactive targets are only reported; the effect is still played at the target's
				// Transform with a zero offset.
				Debug.LogError("TriggerVfx.OnTrigger ( false == prop.m_target.activeSelf ) : " + prop.m_target.name);
			}
			if(!prop.m_target.activeInHierarchy) {
				Debug.LogError("TriggerVfx.OnTrigger ( false == prop.m_target.activeInHierarchy ) : " + prop.m_target.name);
			}

			// play visual effect :
			GameSystem.Get().Effect.Play(prop.m_name, prop.m_hash, prop.m_attach, prop.m_target.transform, Vector3.zero);
		}
	}

	//##################################################################################
	//##################################################################################
	//##################################################################################

	public class TriggerVfxArea : ITrigger {
		public GameObject m_target;
		public bool m_attach;

		public string m_name = string.Empty;

		[NonSerialized] public int m_hash = -1;

		/// <summary>
		/// Id captured on enter; Stop runs only while the player still carries this id.
		/// </summary>
		private int m_vfx_id = -1;
		private VfxPlayer m_vfx;

		protected override void OnDisabled() {
			// On disable the running effect is stopped with false, where leave passes true, and
			// the handle is cleared.
			if(null != m_vfx && m_vfx_id == m_vfx.m_id) {
				m_vfx.Stop(false);

				m_vfx_id = -1;
				m_vfx = null;
			}
		}

		protected override void OnAwake() {
			// name + hash :
			if(!string.IsNullOrEmpty(m_name)) {
				m_name = Setting.m_base_path_vfx + m_name;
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
				// Falls back to this GameObject the first time the trigger fires.
				m_target = this.gameObject;
			}

			// empty check :
			if(string.IsNullOrEmpty(m_name)) return;
			
			// debug :
			if(!m_target.activeSelf) {
				Debug.LogError("TriggerVfxArea.OnTrigger ( false == m_target.activeSelf ) : " + m_target.name);
			}
			if(!m_target.activeInHierarchy) {
				Debug.LogError("TriggerVfxArea.OnTrigger ( false == prop.m_target.activeInHierarchy ) : " + m_target.name);
			}

			if(entered) { // enter
				// play visual effect :
				m_vfx = GameSystem.Get().Effect.Play(m_name, m_hash, m_attach, m_target.transform, Vector3.zero);
				// A null result leaves m_vfx null, so the next leave has nothing to stop; a second
				// enter before a leave replaces the stored handle.
				if(null != m_vfx) {
					m_vfx_id = m_vfx.m_id;
					return;
				}
				return;
			}

			// leave :
			if(null != m_vfx && m_vfx_id == m_vfx.m_id) {
				// Unlike the sound area, the effect is stopped on every leave, because there is no
				// loop flag to check.
				m_vfx.Stop(true);

				m_vfx_id = -1;
				m_vfx = null;
			}
		}
	}
}
