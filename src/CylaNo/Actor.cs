/*
 * Base component for game characters. It caches its Unity components on awake and then drives a
 * movement object, a behaviour controller and a list of ActorComponents kept in priority order.
 * This class defines no Update, so an outside owner must call _Update each frame. _Update runs one
 * to three physics sub-steps and then one OnUpdate. Events and damage go through OnUserEvent to
 * the behaviour controller and then to the movement object. Condition flags are a bit mask tested
 * with IsOn and IsOff and changed with Add and Sub. OnEnabled and OnDisabled reset life, speeds,
 * movement, behaviour and components each time the object is enabled or disabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace CylaNo {
    public abstract class Actor : MonoBehaviour {
        public Type.EActor m_type = Type.EActor.Unknown;

        /// <summary>
        /// m_life is the starting life; m_curr_life is reset to it on awake and on every enable.
        /// </summary>
        protected int m_life = 1;
        protected int m_curr_life = 1;
        [NonSerialized] public float m_dist_unit = 1f;
        public float m_rise_gravity = -42f;
        public float m_fall_gravity = -80f;
        public float m_max_fall_speed = -80f;
        public float m_jump_speed = 14.5f;
        public AnimationClip[] m_rm_clip;
        public float m_run_speed = 15.5f;
        /// <summary>
        /// Working speeds, restored from m_jump_speed and m_run_speed on awake and on every enable,
        /// so runtime changes last only while the actor is enabled.
        /// </summary>
        [NonSerialized] public float m_curr_jump_speed = 14.5f;
        [NonSerialized] public float m_curr_run_speed = 15.5f;
        /// <summary>
        /// Starts as Right, so a first assignment of Right leaves the transform untouched.
        /// </summary>
        private Type.EDirection m_look_at = Type.EDirection.Right;
        protected Type.EActorCondition m_condition = Type.EActorCondition.Damageable;
		
        public delegate void Delegate_ActorSummoned(Actor summon);
        public delegate void Delegate_BehaviourChanged(ActorBehaviour prev, ActorBehaviour curr);
        
        public Delegate_ActorSummoned Delegate_OnActorSummoned { get; set; }
        public Delegate_BehaviourChanged Delegate_OnBehaviourChanged { get; set; }

        public Type.ELayer Layer {
            // Turns the layer index into a single-bit mask, for example layer 8 becomes 1 << 8 =
            // 256.
            get { return (Type.ELayer)(1 << this.gameObject.layer); }
        }

        public Type.EDirection LookAt {
            get { return m_look_at; }
            set {
                Type.EDirection look = value;
                if (look == Type.EDirection.Auto) {
                    // Auto faces Right only when z is above 0; z equal to 0 gives Left.
                    look = (m_transform.position.z > 0 ? Type.EDirection.Right : Type.EDirection.Left);
                }
                else if (look == Type.EDirection.Random) {
                    // The integer Range excludes its upper bound, so this returns 0 or 1 with
                    // equal odds.
                    if (UnityEngine.Random.Range(0, 2) == 0) {
                        look = Type.EDirection.Left;
                    }
                    else {
                        look = Type.EDirection.Right;
                    }
                }
                
                // The transform changes only when the direction changes. With Setting.m_actor_flip
                // on, the scale is set outright to (1,1,1) or (-1,1,1), which replaces any other
                // scale.
                if (look != m_look_at) {
                    m_look_at = look;
                    if (Type.EDirection.Right == m_look_at) {
                        m_transform.rotation = Quaternion.identity;
                        if (Setting.m_actor_flip) {
                            m_transform.localScale = Vector3.one;
                        }
                    }
                    else {
                        m_transform.rotation = Quaternion.Euler(0, 180, 0);
                        if (Setting.m_actor_flip) {
                            m_transform.localScale = new Vector3(-1, 1, 1);
                        }
                    }
                }
            }
        }

        protected bool m_pause = false;
        public bool Pause {
            get { return m_pause; }
            set {
                // While paused, _Update passes a zero delta and skips the physics sub-steps.
                if (m_pause != value) {
                    m_pause = value;
                }
            }
        }

        protected Renderer[] m_renderers = null;
        protected Transform m_transform = null;
        protected Transform[] m_all_transforms = null;
        protected CapsuleCollider m_collider = null;
        protected Rigidbody m_rigidbody = null;
        protected Animation m_animation = null;
        protected AnimationState m_actived_anim_state = null;
        protected Projector m_projector = null;

        public Renderer[] Renderers { get { return m_renderers; } }
        public Transform Transform { get { return m_transform; } }
        public CapsuleCollider Collider { get { return m_collider; } }
        public Rigidbody RigidBody { get { return m_rigidbody; } }
        public Animation Animation { get { return m_animation; } }
        public AnimationState ActivedAnimState { 
            get { return m_actived_anim_state; }
            set {
                m_actived_anim_state = value;
            }
        }

        /// <summary>
        /// Created for each instance here and given its owner in OnAwaked.
        /// </summary>
        protected ActorMovement m_movement = new ActorMovement();
        public ActorMovement Movement { get { return m_movement; } }

        protected RootMotion m_root_motion = null;
        public RootMotion RootMotion {
            get { return m_root_motion; }
            set { m_root_motion = value; }
        }

        protected BehaviourController m_behaviour_ctrl = new BehaviourController();
        public BehaviourController BehaviourController { get { return m_behaviour_ctrl; } }

        /// <summary>
        /// Not serialized, so only code assigns it; null disables all mesh vfx handling.
        /// </summary>
        [NonSerialized] public VfxPlayer[] m_mesh_vfxs = null;

        /// <summary>
        /// Kept in descending priority order by AddActorComponent and updated in that order.
        /// </summary>
        protected List<ActorComponent> m_components = new List<ActorComponent>();

        public virtual void Initialize()
        {
            m_behaviour_ctrl.Change(m_behaviour_ctrl.DefaultBehaviour);
        }
        
        public virtual void SetDifficulty(Type.EDifficulty difficulty)
        {
        }

        //==================================================
        // receive Unity Events

        void Awake()
        {
            this.OnAwaked();
        }

        void OnDestroy()
        {
            this.OnDestroyed();
        }

        void OnEnable()
        {
            this.OnEnabled();
        }

        void OnDisable()
        {
            this.OnDisabled();
        }

        void OnCollisionEnter(Collision collision)
        {
            m_movement.OnCollisionEnter(collision);
        }

        void OnCollisionStay(Collision collision)
        {
            m_movement.OnCollisionStay(collision);
        }

        void OnCollisionExit(Collision collision)
        {
            m_movement.OnCollisionExit(collision);
        }

        //==================================================
        // events from mineactor

        public void _Update()
        {
            // Example: a 0.05 s frame runs 3 sub-steps of about 0.0167 s, a 0.03 s frame runs 2 of
            // 0.015 s, and a 0.016 s frame runs 1. The sub-step size is not capped, so a 0.3 s
            // frame still runs 3 steps of 0.1 s.
            float delta_time = (m_pause ? 0 : Time.deltaTime);

			if (!m_pause)
			{			
				int loop = 1;
				if (delta_time > 0.04f) {
					loop = 3;
				}
				else if (delta_time > 0.02f) {
					loop = 2;
				}

				for (int i = 0; i < loop; ++i) {
					this.OnFixedUpdate(delta_time / loop);
				}
			}

            // Runs after the sub-steps, so behaviours and components see this frame's movement,
            // and it runs even while paused.
            this.OnUpdate(delta_time);
        }

        //==================================================
        // actor events

        protected virtual void OnAwaked()
        {
            // The lookups with true include inactive children. Rigidbody and Animation must exist,
            // because both are used without a null check below.
            m_transform = this.transform;
            m_all_transforms = this.GetComponentsInChildren<Transform>(true);
            m_collider = this.GetComponent<CapsuleCollider>();
            m_rigidbody = this.GetComponent<Rigidbody>();
            m_animation = this.GetComponentInChildren<Animation>(true);
            m_renderers = this.GetComponentsInChildren<Renderer>(true);
            m_projector = this.GetComponentInChildren<Projector>(true);

            // Lowers the sleep threshold so the body sleeps only when it is nearly still.
            m_rigidbody.sleepThreshold = 0.001f;
            m_animation.cullingType = AnimationCullingType.AlwaysAnimate;

            // Both helpers get their owner here, before any collision or update reaches them.
            m_movement.Actor = this;
            
            m_behaviour_ctrl.Actor = this;

            m_condition = Type.EActorCondition.Damageable;
            m_curr_life = m_life;
            m_curr_jump_speed = m_jump_speed;
            m_curr_run_speed = m_run_speed;

            // root motions
            for (int i = 0; i < m_rm_clip.Length; i++) {
                AnimationClip root_clip = m_rm_clip[i];
                if (null == root_clip) {
                    continue;
                }

                if (null == m_root_motion) {
                    m_root_motion = new RootMotion();
                    m_root_motion.SetParent(this.gameObject);
                }
                m_root_motion.Add(root_clip);
            }

            // Vfx assigned before this point start hidden; SetActiveMeshVfx activates them later.
            if (null != m_mesh_vfxs) {
                for (int i = 0; i < m_mesh_vfxs.Length; ++i) {
                    if (null != m_mesh_vfxs[i]) {
                        m_mesh_vfxs[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        protected virtual void OnDestroyed()
        {
            // Drops the cached components and owned helpers when the object is destroyed.
            m_transform = null;
            m_collider = null;
            m_rigidbody = null;
            m_animation = null;
            m_behaviour_ctrl = null;
            m_components = null;
            m_movement = null;
            m_root_motion = null;
        }

        protected virtual void OnEnabled()
        {
            // Each enable unpauses and restores life, speeds and the default behaviour, so nothing
            // from a previous use carries over.
            m_pause = false;

            m_curr_life = m_life;
            m_curr_jump_speed = m_jump_speed;
            m_curr_run_speed = m_run_speed;
            
            m_behaviour_ctrl.Change(m_behaviour_ctrl.DefaultBehaviour);
        }

        protected virtual void OnDisabled()
        {
            // Resets facing and conditions, setting them to Damageable alone, and clears motion so
            // a re-enabled actor starts still.
            LookAt = Type.EDirection.Right;
            m_condition = Type.EActorCondition.Damageable;
            m_actived_anim_state = null;
           
            m_movement.Sleep = false;
            m_movement.LastAir = Type.EUserEvent.None;
            m_movement.Bounce = 0;
            m_movement.Force = Vector3.zero;
            m_movement.Velocity = Vector3.zero;
            m_rigidbody.velocity = Vector3.zero;
            m_movement.GravityScale = 1;
            m_movement.MovementScale = 1;

            // Leaves no active behaviour while the actor is disabled.
            m_behaviour_ctrl.Change(null);
            
            // Every component gets OnDetach before the list is cleared, so none survive a disable.
            for (int i = 0; i < m_components.Count; ++i) {
                m_components[i].OnDetach();
            }
            m_components.Clear();
            

            if (null != m_mesh_vfxs) {
                for (int i = 0; i < m_mesh_vfxs.Length; ++i) {
                    if (null != m_mesh_vfxs[i]) {
                        m_mesh_vfxs[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        public virtual void OnUpdate(float delta_time)
        {
            m_behaviour_ctrl.Update();
            
            for (int i = 0; i < m_components.Count; ++i) {
                ActorComponent comp = m_components[i];
                if (!comp.OnUpdate(delta_time)) {
                    comp.OnDetach();
                    // A component that returns false is detached and removed. The --i makes the
                    // next element, which has moved into slot i, get its turn in this pass.
                    m_components.RemoveAt(i);
                    --i;
                }
            }
        }

        public virtual void OnFixedUpdate(float fixed_delta_time)
        {
            // Order each sub-step: movement first, then the behaviour controller, then the
            // components.
            m_movement.FixedUpdate(fixed_delta_time);

            m_behaviour_ctrl.OnFixedUpdate(fixed_delta_time);
            
            for (int i = 0; i < m_components.Count; ++i) {
                ActorComponent comp = m_components[i];
                if (!comp.OnFixedUpdate(fixed_delta_time)) {
                    comp.OnDetach();
                    m_components.RemoveAt(i);
                    --i;
                }
            }
        }

        // engine's control
        public virtual void OnUserEvent(Type.EUserEvent evt, bool change = false)
        {
            // Damage is dropped while Damageable is off or either invincible flag is on; other
            // events always pass.
            if (Type.EUserEvent.Damage == evt) {
                if (this.IsOff(Type.EActorCondition.Damageable) || this.IsOn(Type.EActorCondition.Invincible | Type.EActorCondition.InvincibleItem)) {
                    return;
                }
            }

            m_behaviour_ctrl.OnUserEvent(evt, change);

            m_movement.OnUserEvent(evt);
        }

        //==================================================
        // controller : behaviour component
        public ActorComponent FindActorComponent(System.Type comp_type)
        {
            for (int i = 0; i < m_components.Count; ++i) {
                ActorComponent comp = m_components[i];
                // Exact type match only, so a subclass of comp_type is not found.
                if (comp_type.Equals(comp.GetType())) {
                    return comp;
                }
            }
            return null;
        }

        public void AddActorComponent(ActorComponent comp)
        {
            // An ID of 0 means no uniqueness. A non-zero ID detaches and removes the first
            // component holding the same ID before the new one goes in.
            if (0 != comp.m_unique_id) {
                for (int i = 0; i < m_components.Count; ++i) {
                    ActorComponent curr = m_components[i];
                    if (comp.m_unique_id == curr.m_unique_id) {
                        curr.OnDetach();
                        m_components.RemoveAt(i);
                        break;
                    }
                }
            }

            int index = 0;
            // The new component goes before the first one whose priority is not higher. Example:
            // priorities [5,3,1] plus a new 3 gives index 1, so [5,new 3,3,1].
            for (; index < m_components.Count; ++index) {
                ActorComponent curr = m_components[index];
                if (comp.GetPriority() >= curr.GetPriority()) {
                    break;
                }
            }
            m_components.Insert(index, comp);

            // The owner is set before OnAttach so OnAttach can use it.
            comp.m_actor = this;
            comp.OnAttach();
        }

        public bool RemoveActorComponent(ActorComponent comp)
        {
            for (int i = 0; i < m_components.Count; ++i) {
                ActorComponent curr = m_components[i];
                // Matches by reference. A component that is not in the list is not detached, and
                // false is returned.
                if (comp == curr) {
                    curr.OnDetach();
                    m_components.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        //==================================================
        // condition
        public bool IsOn(Type.EActorCondition dest)
        {
            // True when any bit of dest is set; IsOff is true only when all bits of dest are
            // clear.
            return (0 != (m_condition & dest));
        }

        public bool IsOff(Type.EActorCondition dest)
        {
            return (0 == (m_condition & dest));
        }

        public void Add(Type.EActorCondition dest)
        {
            m_condition |= dest;
        }

        public void Sub(Type.EActorCondition dest)
        {
            // Clears only the bits in dest and leaves the others unchanged.
            m_condition &= ~dest;
        }

        //==================================================
        // event to controller

        public void OnActorSummoned(Actor summon)
        {
            // Nothing is called when no handler is set.
            if (null != Delegate_OnActorSummoned) {
                Delegate_OnActorSummoned(summon);
            }
        }

        public void OnBehaviourChanged(ActorBehaviour last, ActorBehaviour active)
        {
            if (null != Delegate_OnBehaviourChanged) {
                Delegate_OnBehaviourChanged(last, active);
            }

            for (int i = 0; i < m_components.Count; ++i) {
                ActorComponent comp = m_components[i];
                // Components can also ask to be removed when the behaviour changes, with the same
                // remove-and-step-back pattern as the update loops.
                if (!comp.OnBehaviourChanged(last, active)) {
                    comp.OnDetach();
                    m_components.RemoveAt(i);
                    --i;
                }
            }
        }

        //==================================================
        // util
        public Transform FindTransform(string name)
        {
            // Searches this object and all children, including inactive ones, for the first exact
            // name match. A non-empty name that isn't found logs an error; a null or empty name
            // returns the root without logging.
            if (!string.IsNullOrEmpty(name)) {
                for (int i = 0; i < m_all_transforms.Length; ++i) {
                    Transform trans = m_all_transforms[i];
                    if (trans.name.Equals(name)) {
                        return trans;
                    }
                }

                Debug.LogError(" Actor.FindTransform : " + name);
            }
            return m_transform;
        }

        //==================================================
        // graphics
        public void Show(bool show)
        {
            // Applies the same state to every renderer and the projector, and writes only where
            // the state differs.
            if (null != m_renderers) {
                for (int i = 0; i < m_renderers.Length; ++i) {
                    if (m_renderers[i].enabled != show) {
                        m_renderers[i].enabled = show;
                    }
                }
            }

            if (null != m_projector) {
                if (m_projector.enabled != show) {
                    m_projector.enabled = show;
                }
            }
        }

        //==================================================
        // vfx
        public void SetActiveMeshVfx(int id, bool active)
        {
            if (null == m_mesh_vfxs) {
                return;
            }
            // A negative id applies to every vfx, an id inside the array applies to one, and a
            // larger id does nothing. An active vfx is played or stopped; an inactive one is only
            // activated when active is true.
            if (0 > id) {
                for (int i = 0; i < m_mesh_vfxs.Length; ++i) {
                    if (null != m_mesh_vfxs[i]) {
                        if (m_mesh_vfxs[i].gameObject.activeSelf) {
                            if (active) {
                                m_mesh_vfxs[i].Play();
                            }
                            else {
                                m_mesh_vfxs[i].Stop(true);
                            }
                        }
                        else if (active) {
                            m_mesh_vfxs[i].gameObject.SetActive(true);
                        }
                    }
                }
            }
            else if (id < m_mesh_vfxs.Length) {
                if (null != m_mesh_vfxs[id]) {
                    if (m_mesh_vfxs[id].gameObject.activeSelf) {
                        if (active) {
                            m_mesh_vfxs[id].Play();
                        }
                        else {
                            m_mesh_vfxs[id].Stop(true);
                        }
                    }
                    else if (active) {
                        m_mesh_vfxs[id].gameObject.SetActive(true);
                    }
                }
            }
        }

        public virtual void ForceDead()
        {
            // Sends Damage straight to the behaviour controller and movement, skipping the
            // Damageable and invincibility check in OnUserEvent.
            m_behaviour_ctrl.OnUserEvent(Type.EUserEvent.Damage, false);
            m_movement.OnUserEvent(Type.EUserEvent.Damage);
        }

        private void OnDrawGizmos()
        {
            // Draws the collider's world-space bounds in yellow, but only while the actor is
            // Damageable.
            if (null != m_collider && this.IsOn(Type.EActorCondition.Damageable)) {
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireCube(m_collider.bounds.center, m_collider.bounds.size);
            }
        }
    }
}
