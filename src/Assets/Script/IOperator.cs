/*
 * Defines timed actions fired against an actor's animation clock. Each operator holds a fire time
 * and a play mode. OnEnter resets it, OnUpdate calls Fire once the animation time reaches the fire
 * time, and base Fire marks it done, so it fires once; Repeat mode only logs an error. NewOperator
 * turns a name hash into an empty subclass, and Load then copies a data record into it, with each
 * subclass casting the record to its own type. Actor must be set before Load, because several
 * Loads resolve a bone transform from it. OperatorController forwards enter, update and leave
 * calls to its operators in insertion order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CylaNo {
	/// <summary>
	/// Base for all operators; subclasses override Fire for their action and call base.Fire first,
	/// so m_done is set before the action runs.
	/// </summary>
	public abstract class IOperator {
		protected	Actor					m_actor = 			null;

		protected	float					m_fire_time =		0.0f;
		protected	Type.EPlayMode			m_mode =			Type.EPlayMode.None;

		protected	bool					m_done =			false;

		/// <summary>
		/// Fire time captured at OnEnter and restored at OnLeave.
		/// </summary>
		protected	float					m_fire_time_backup =0.0f;
		protected	float					m_elapsed_time =	0.0f;

		public		Actor					Actor {get {return m_actor;} set {m_actor = value;}}
		public		float					FireTime {get {return m_fire_time;}	set {m_fire_time = value;}}
		public		bool					IsDone {get {return m_done;}	set {m_done = value;}}

		/// <summary>
		/// A fire time of exactly zero fires during OnEnter, before any update, so the action
		/// happens on the first frame.
		/// </summary>
		public virtual	void				OnEnter()	{
			m_done = false;
			m_fire_time_backup = m_fire_time;

			m_elapsed_time = 0.0f;
			if (0.0f == m_fire_time) {
				Fire (0.0f);
			}
		}

		/// <summary>
		/// Restores the fire time saved at OnEnter, undoing any change made through FireTime while
		/// the operator ran.
		/// </summary>
		public virtual	void				OnLeave()	{
			m_fire_time = m_fire_time_backup;
		}

		/// <summary>
		/// Returns true while still waiting and false once done. Example: a fire time of 0.5 stays
		/// pending at 0.3 and fires on the first update at 0.5 or later.
		/// </summary>
		public virtual	bool				OnUpdate(float anim_time)	{
			if (m_done) {return false;}

			if (m_fire_time <= anim_time) {
				Fire (anim_time);

				if (m_done) {return false;}
			}

			return true;
		}

		protected virtual	void				Fire(float anim_time)	{
			// Repeat leaves m_done false, so OnUpdate calls Fire again on every later update.
			if (Type.EPlayMode.Repeat == m_mode) {
				Debug.LogError ("IOperator.Fire : Unsupported!!");
				return;
			}

			m_done = true;
		}

		/// <summary>
		/// NewOperator compares against these values, so callers must hash the same lowercase names
		/// with the same GetHashCode.
		/// </summary>
		public	static	int			hash_camera_shake =		"camera_shake".GetHashCode();
		public	static	int			hash_time_scale =		"time_scale".GetHashCode();
		public	static	int			hash_sfx =				"sfx".GetHashCode();
		public	static	int			hash_vfx =				"vfx".GetHashCode();
		public	static	int			hash_mesh_vfx =			"mesh_vfx".GetHashCode();
		public	static	int			hash_vibration =		"vibration".GetHashCode();
		public	static	int			hash_mesh_hide =		"mesh_hide".GetHashCode();
		public	static	int			hash_actor_summon =		"actor_summon".GetHashCode();
		public	static	int			hash_actor_release =	"actor_release".GetHashCode();

		public		virtual void		Load(x2bBehaviour_op x2b) {
			m_fire_time = x2b.m_fire_time;
			m_mode = x2b.m_mode;
		}

		/// <summary>
		/// Returns null for any hash not listed, so callers must check the result before use.
		/// </summary>
		public	static	IOperator	NewOperator(int hash) {
			if (hash == hash_camera_shake) {
				return new OperatorCameraShake ();
			} else if (hash == hash_time_scale) {
				return new OperatorTimeScale ();
			} else if (hash == hash_sfx) {
				return new OperatorSfx ();
			} else if (hash == hash_vfx) {
				return new OperatorVfx ();
			} else if (hash == hash_mesh_vfx) {
				return new OperatorMeshVfx ();
			} else if (hash == hash_vibration) {
				return new OperatorVibration ();
			} else if (hash == hash_mesh_hide) {
				return new OperatorMeshHide ();
			} else if (hash == hash_actor_summon) {
				return new OperatorActorSummon ();
            } else if (hash == hash_actor_release) {
                return new OperatorActorRelease ();
            }

            return null;
		}
	}

    public class OperatorActorRelease : IOperator
    {
        /// <summary>
        /// Releases the owning actor itself once its fire time is reached.
        /// </summary>
        protected override void Fire(float anim_time)
        {
            base.Fire (anim_time);

            GameSystem.Get().Actor.ReleaseActor(m_actor, true);
        }

        public override void Load(x2bBehaviour_op x2b) {
            base.Load (x2b);
        }
    }

	/// <summary>
	/// Activates an actor of the configured type at a bone of the owner and hands it to the owner.
	/// </summary>
	public class OperatorActorSummon : IOperator {
		protected	string		m_bone = string.Empty;
		protected	Type.EActor	m_summon_type = Type.EActor.Unknown;
		protected	Vector3		m_offset = Vector3.zero;

		protected	Transform	m_target_tm = null;

		public override void OnEnter() {
			// Falls back to the actor's root transform when Load found no transform for the bone.
			if (null == m_target_tm) {	m_target_tm = m_actor.Transform;}

			base.OnEnter ();
		}

		public override void OnLeave() {
			base.OnLeave ();
		}
			
		protected override void Fire(float anim_time) {
			base.Fire (anim_time);

			// An Unknown type still counts as done, so nothing further happens.
			if (Type.EActor.Unknown == m_summon_type) {return;}

			Actor summon = GameSystem.Get ().Actor.GetActor (m_summon_type);
			if (null == summon) {
				Debug.LogError ("OperatorActorSummon.Fire  ( null == summon ) : " + m_summon_type.ToString ());

				return;
			}

			// The offset is rotated by the owner's rotation: (0, 0, 1) on an owner turned 90
			// degrees about y lands at (1, 0, 0) from the bone.
			summon.Transform.position = m_target_tm.position + m_actor.Transform.rotation * m_offset;
			summon.LookAt = m_actor.LookAt;
			summon.gameObject.SetActive(true);

			// Detaching makes it a root object, so it no longer follows any former parent.
			summon.Transform.SetParent(null);

			m_actor.OnActorSummoned (summon);
		}

		public override void Load(x2bBehaviour_op x2b) {
			base.Load (x2b);

			// Throws InvalidCastException if the record is not a summon record; every subclass
			// Load uses the same cast pattern.
			x2bBehaviour_actor_summon x2b_actor_summon = (x2bBehaviour_actor_summon)x2b;
			m_bone = x2b_actor_summon.m_bone;
			m_summon_type = x2b_actor_summon.m_summon_type;
			m_offset = x2b_actor_summon.m_offset;

			m_target_tm = m_actor.FindTransform (m_bone);
		}
	}

	public class OperatorCameraShake : IOperator {
		protected	string	m_name =	string.Empty;
		protected	float	m_time =	1.0f;
		protected	Vector3	m_scale =	Vector3.zero;

		/// <summary>
		/// Does nothing when no GameCamera exists.
		/// </summary>
		protected	override void		Fire(float anim_time) {
			base.Fire (anim_time);

			if (null != GameCamera.Get ()) {
				GameCamera.Get ().Shake (m_name, m_time, m_scale);
			}
		}

		public override void		Load(x2bBehaviour_op x2b) {
			base.Load (x2b);

			x2bBehaviour_camera_shake x2b_camera_shake = (x2bBehaviour_camera_shake)x2b;
			m_name = x2b_camera_shake.m_name;
			m_time = x2b_camera_shake.m_time;

			m_scale.x = x2b_camera_shake.m_scale.x;
			m_scale.y = x2b_camera_shake.m_scale.y;
			m_scale.z = x2b_camera_shake.m_scale.z;
		}
	}

	/// <summary>
	/// OnUpdate results are ignored; each operator's own m_done keeps it from firing twice.
	/// </summary>
	public class OperatorController {
		protected	List<IOperator>		m_operators =	new List<IOperator>();

		public		void				Add(IOperator op) {
			m_operators.Add(op);
		}

		public		void				OnEnter() {
			for (int i = 0; i < m_operators.Count; i ++) {
				m_operators[i].OnEnter();
			}
		}

		public		void				OnLeave() {
			for (int i = 0; i < m_operators.Count; i ++) {
				m_operators[i].OnLeave();
			}
		}

		public		void				OnUpdate(float anim_time) {
			for (int i = 0; i < m_operators.Count; i ++) {
				m_operators[i].OnUpdate(anim_time);
			}
		}
	}

	/// <summary>
	/// Hides the actor at fire time and shows it again after m_duration of animation time, or at
	/// OnLeave.
	/// </summary>
	public class OperatorMeshHide : IOperator {
		protected	float		m_scale =	1.0f;
		protected	float		m_duration;

		/// <summary>
		/// -1 means not yet fired, which the duration check in OnUpdate relies on.
		/// </summary>
		private		float		m_fire_anim_time =	-1.0f;
		private		bool		m_duration_done =	false;

		public override void OnLeave ()
		{
			base.OnLeave ();

			m_duration_done = false;
			m_fire_anim_time = -1.0f;
			// OnLeave always shows the actor, so leaving early never leaves it hidden.
			m_actor.Show (true);
		}

		public override bool OnUpdate(float anim_time) {
			// The base call may fire in this same update, which records m_fire_anim_time before
			// the duration check below.
			base.OnUpdate (anim_time);
			if (m_duration_done) {
				return false;
			}
				
			if (0.0f <= m_fire_anim_time && 0.0f <= m_duration) {
				// Example: fired at 0.4 with duration 0.3, the actor reappears on the first update
				// at 0.7 or later. A negative duration keeps it hidden until OnLeave.
				if (anim_time >= m_fire_anim_time + m_duration) {
					m_duration_done = true;
					m_actor.Show (true);

					if (m_duration_done) {return false;}
				}
			}
				
			return true;
		}

		protected override void		Fire(float anim_time) {
			base.Fire (anim_time);

			m_duration_done = false;
			m_fire_anim_time = anim_time;
			m_actor.Show (false);
		}

		public override void		Load(x2bBehaviour_op x2b) {
			base.Load (x2b);

			x2bBehaviour_mesh_hide x2b_mesh_hide = (x2bBehaviour_mesh_hide)x2b;
			m_duration = x2b_mesh_hide.m_duration;
		}
	}

	public class OperatorMeshVfx : IOperator {
		protected	int				m_vfx_id = -1;
		protected	bool			m_active;

		protected	override void	Fire(float anim_time) {
			base.Fire (anim_time);

			// Switches the actor's mesh effect with the loaded id on or off.
			m_actor.SetActiveMeshVfx(m_vfx_id, m_active);
		}

		public override void		Load(x2bBehaviour_op x2b) {
			base.Load (x2b);

			x2bBehaviour_mesh_vfx x2b_vfx = (x2bBehaviour_mesh_vfx)x2b;
			m_vfx_id = x2b_vfx.m_vfx_id;
			m_active = x2b_vfx.m_active;
		}
	}

	public class OperatorSfx : IOperator {
		protected	string			m_bone = string.Empty;
		protected	string			m_path = string.Empty;
		protected	int				m_hash = -1;
		protected	bool			m_attach;

		protected	Transform		m_target_tm = null;

		protected	SfxPlayer		m_sfx = null;
		protected	int				m_sfx_id = -1;

		public override void OnEnter() {
			if (null == m_target_tm) {	m_target_tm = m_actor.Transform;}

			base.OnEnter ();
		}

		public override void OnLeave() {
			base.OnLeave ();

			// Stops only a looping sound, and only if the player still carries the id recorded at
			// Fire.
			if (null != m_sfx && m_sfx_id == m_sfx.m_id) {
				if (Type.EPlayMode.Loop == m_mode) {
					m_sfx.Stop (true);
				}
			}

			m_sfx = null;
		}

		protected override void		Fire(float anim_time) {
			base.Fire (anim_time);

			// With sfx disabled nothing plays, and m_sfx keeps its previous value.
			if (Setting.m_use_sfx) {
				m_sfx = GameSystem.Get ().Sound.Play (m_path, m_hash, Type.EPlayMode.Loop == m_mode, m_attach, m_target_tm);
				if (null != m_sfx) {m_sfx_id = m_sfx.m_id;}   
			}
		}

		public override void		Load(x2bBehaviour_op x2b) {
			base.Load (x2b);

			x2bBehaviour_sfx x2b_sfx = (x2bBehaviour_sfx)x2b;
			m_bone = x2b_sfx.m_bone;
			m_attach = x2b_sfx.m_attach;
			m_path = Setting.m_base_path_sfx + x2b_sfx.m_path;
			// The hash of the lowercased full path is passed with the path to Sound.Play.
			m_hash = m_path.ToLower().GetHashCode();

			m_target_tm = m_actor.FindTransform (m_bone);
		}
	}

	/// <summary>
	/// The callback receives the firing operator and the animation time at which it fired.
	/// </summary>
	public delegate void OpTimeEventDoIt(IOperator time_event, float anim_time);

	public class OperatorTimeEvent : IOperator {
		protected	OpTimeEventDoIt		m_doit = null;

		protected	override void		Fire(float anim_time) {
			base.Fire(anim_time);

			if (null != m_doit) {
				m_doit (this, anim_time);
			}
		}

		/// <summary>
		/// Builds a callback operator in code instead of from a record; the mode stays None, so it
		/// fires once.
		/// </summary>
		public static	OperatorTimeEvent	New(Actor actor, bool dont_destroy, float fire_time, OpTimeEventDoIt doit) {
			OperatorTimeEvent op = new OperatorTimeEvent ();

			op.m_actor = actor;
			op.m_fire_time = fire_time;

			op.m_doit = doit;

			return op;
		}
	}

	/// <summary>
	/// Lowers the time scale by m_scale at fire time and adds it back after m_duration of animation
	/// time or at OnLeave, pairing each SubScale with one AddScale.
	/// </summary>
	public class OperatorTimeScale : IOperator {
		protected	float		m_scale =	1.0f;
		protected	float		m_duration;

		private		float		m_fire_anim_time = -1.0f;
		private		bool		m_duration_done = false;

		public override void OnLeave ()
		{
			base.OnLeave ();

			// Done but not yet restored means the duration never elapsed, so the scale is added
			// back here.
			if (m_done && false == m_duration_done) {
				TimeScale.Get ().AddScale (m_scale);
			}

			m_duration_done = false;
			m_fire_anim_time = -1.0f;
		}

		public override bool OnUpdate(float anim_time) {
			base.OnUpdate (anim_time);
			if (m_duration_done) {
				return false;
			}

			if (0.0f <= m_fire_anim_time && 0.0f <= m_duration) {
				// Example: fired at 1.0 with duration 0.2, the scale is restored on the first
				// update at 1.2 or later; a negative duration defers restoring to OnLeave.
				if (anim_time >= m_fire_anim_time + m_duration) {
					m_duration_done = true;
					TimeScale.Get().AddScale(m_scale);

					if (m_duration_done) {return false;}
				}
			}

			return true;
		}

		protected override void		Fire(float anim_time) {
			base.Fire (anim_time);

			TimeScale.Get().SubScale(m_scale);
			m_duration_done = false;
			m_fire_anim_time = anim_time;
		}

		public override void		Load(x2bBehaviour_op x2b) {
			base.Load (x2b);

			x2bBehaviour_time_scale x2b_time_scale = (x2bBehaviour_time_scale)x2b;
			m_scale = x2b_time_scale.m_scale;
			m_duration = x2b_time_scale.m_duration;
		}
	}

	public class OperatorVfx : IOperator {
		protected	string			m_bone = string.Empty;
		protected	string			m_path = string.Empty;
		protected	int				m_hash = -1;
		protected	bool			m_attach;
		protected	Vector3			m_offset = Vector3.zero;

		protected	Transform		m_target_tm = null;

		protected	VfxPlayer		m_vfx = null;
		protected	int				m_vfx_id = -1;

		public override void OnEnter() {
			if (null == m_target_tm) {	m_target_tm = m_actor.Transform;}

			base.OnEnter ();
		}

		public override void OnLeave() {
			base.OnLeave ();
			if (null != m_vfx && m_vfx_id == m_vfx.m_id) {
				if (m_vfx.IsLoop ()) {
					m_vfx.Stop (true);
				}
			}

			m_vfx = null;
		}

		protected override void		Fire(float anim_time) {
			base.Fire (anim_time);

			// A previous looping effect still owned by this operator is stopped before a new one
			// starts.
			if (null != m_vfx && m_vfx_id == m_vfx.m_id) {
				if (m_vfx.IsLoop ()) {
					m_vfx.Stop (true);
				}
			}

			// The offset is rotated by the target transform's rotation, so it follows the bone's
			// orientation.
			m_vfx = GameSystem.Get ().Effect.Play (m_path, m_hash, m_attach, m_target_tm, m_target_tm.rotation * m_offset);
			if (null != m_vfx) {m_vfx_id = m_vfx.m_id;}
		}

		public override void		Load(x2bBehaviour_op x2b) {
			base.Load (x2b);

			x2bBehaviour_vfx x2b_vfx = (x2bBehaviour_vfx)x2b;
			m_bone = x2b_vfx.m_bone;
			m_attach = x2b_vfx.m_attach;
			m_path = Setting.m_base_path_vfx + x2b_vfx.m_path;
			m_offset = x2b_vfx.m_offset;
			m_hash = m_path.ToLower().GetHashCode();

			m_target_tm = m_actor.FindTransform (m_bone);
			// Loop mode is reported as an error but still loaded.
			if (Type.EPlayMode.Loop == m_mode) {
				Debug.LogError ("OperatorVfx.Load ( Type.EPlayMode.Loop == m_mode ) : " + m_mode.ToString ());
			}
		}

		/// <summary>
		/// Mirrors Load for operators built in code; Actor is set before the bone lookup that needs
		/// it.
		/// </summary>
		public static	OperatorVfx		New(Actor actor, float fire_time, Type.EPlayMode mode, string bone, bool attach, string path, Vector3 offset) {
			OperatorVfx	op = new OperatorVfx();

			op.m_actor = actor;
			op.m_fire_time = fire_time;
			op.m_mode = mode;
			op.m_bone = bone;
			op.m_attach = attach;
			op.m_path = Setting.m_base_path_vfx + path;
			op.m_offset = offset;
			op.m_hash = op.m_path.ToLower().GetHashCode();

			op.m_target_tm = op.m_actor.FindTransform (op.m_bone);
			if (Type.EPlayMode.Loop == op.m_mode) {
				Debug.LogError ("OperatorVfx.New ( Type.EPlayMode.Loop == m_mode ) : " + op.m_mode.ToString ());
			}

			return op;
		}
	}

	public class OperatorVibration : IOperator {
		protected	float		m_duration = 0.0f;

		protected	override void	Fire(float anim_time) {
			base.Fire (anim_time);

			// Asks the game system to vibrate for the loaded duration.
			GameSystem.Get ().Vibrate (m_duration);
		}

		public override void		Load(x2bBehaviour_op x2b) {
			base.Load (x2b);

			x2bBehaviour_vibration x2b_vibration = (x2bBehaviour_vibration)x2b;
			m_duration = x2b_vibration.m_duration;
		}
	}
}
