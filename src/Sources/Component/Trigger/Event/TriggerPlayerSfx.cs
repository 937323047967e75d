/*
 * Plays a configured sound or visual effect on the actor that enters or leaves a trigger, or that
 * raises a user event. TriggerPlayerSfx reuses TriggerSfxProp through an alias, and
 * TriggerPlayerVfx has its own prop with an offset; each class holds one prop for the user event,
 * one for enter and one for leave. OnAwake turns each non-empty name into a full path and caches a
 * hash of it, so it has to run before any OnTrigger call. OnTrigger then skips a null actor or an
 * empty name and hands name, hash and the actor's Transform to the shared Sound or Effect system.
 */
using UnityEngine;
using System;
using TriggerPlayerSfxProp = CylaNo.TriggerSfxProp;

namespace CylaNo {
	public class TriggerPlayerSfx : ITrigger {
		/// <summary>
		/// One prop per event kind: OnUserEvent, OnEnter and OnLeave each pass their own prop by
		/// ref to OnTrigger.
		/// </summary>
		public TriggerPlayerSfxProp m_user_prop = new TriggerPlayerSfxProp();
		public TriggerPlayerSfxProp m_enter_prop = new TriggerPlayerSfxProp();
		public TriggerPlayerSfxProp m_leave_prop = new TriggerPlayerSfxProp();

		/// <summary>
		/// Limits the user prop to one play per enabled period: OnUserEvent sets it, and OnDisabled
		/// clears it, so disabling and re-enabling the component re-arms it.
		/// </summary>
		private bool m_used_user_prop;

		protected override void OnDisabled() {
			m_used_user_prop = false;
		}

		/// <summary>
		/// Prefixes the base sfx path and hashes the lowercased full path, so names that differ
		/// only in case share a hash; empty names stay empty, and OnTrigger later skips them.
		/// </summary>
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
			// The flag is set before the base call and OnTrigger, so a user event is used up even
			// when the user prop has no name or the actor is null.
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
		private void OnTrigger(Actor actor, ref TriggerPlayerSfxProp prop) {
			// check :
			if(null == actor) return;

			// empty check :
			if(string.IsNullOrEmpty(prop.m_name)) return;

			// play sound effect :
			if(Setting.m_use_sfx) {
				// Nothing plays while Setting.m_use_sfx is off; the third argument is false here,
				// in the slot that TriggerSfxArea fills from m_loop.
				GameSystem.Get().Sound.Play(prop.m_name, prop.m_hash, false, prop.m_attach, actor.Transform);
			}
		}
	}

	//##################################################################################
	//##################################################################################
	//##################################################################################

	[System.Serializable]
	public class TriggerPlayerVfxProp {
		public bool m_attach;
		/// <summary>
		/// Offset in the actor's local frame: OnTrigger rotates it by actor.Transform.rotation, so
		/// (0,0,1) on an actor turned 90° about Y becomes (1,0,0).
		/// </summary>
		public Vector3 m_offset = Vector3.zero;
		public string m_name = string.Empty;

		/// <summary>
		/// Not serialized, so it stays -1 after loading until OnAwake derives it from a non-empty
		/// name.
		/// </summary>
		[NonSerialized] public int m_hash = -1;
	}

	//##################################################################################
	//##################################################################################
	//##################################################################################

	public class TriggerPlayerVfx : ITrigger {
		public TriggerPlayerVfxProp m_user_prop = new TriggerPlayerVfxProp();
		public TriggerPlayerVfxProp m_enter_prop = new TriggerPlayerVfxProp();
		public TriggerPlayerVfxProp m_leave_prop = new TriggerPlayerVfxProp();

		private bool m_used_user_prop;

		protected override void OnDisabled() {
			m_used_user_prop = false;
		}

		/// <summary>
		/// Same path-and-hash step as the sound class, but with the vfx base path.
		/// </summary>
		protected override void OnAwake() {
			// name + hash :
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
			// Same once-per-enable gate as the sound class, reset in OnDisabled.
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
		private void OnTrigger(Actor actor, ref TriggerPlayerVfxProp prop) {
			// check :
			if(null == actor) return;

			// empty check :
			if(string.IsNullOrEmpty(prop.m_name)) return;

			// play visual effect :
			GameSystem.Get().Effect.Play(prop.m_name, prop.m_hash, prop.m_attach, actor.Transform, actor.Transform.rotation * prop.m_offset);
		}
	}
}
