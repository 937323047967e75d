/*
 * Models one actor state. An ActorBehaviour holds a table from user events to BehaviourTrans
 * entries, a list of BehaviourActions that may rewrite incoming events, and an OperatorController
 * driven by elapsed fixed time. OnUserEvent passes an event through the actions, the transition
 * table, the entry's time window and event priority, and stores only the winner as the reserved
 * event. GetNextBehaviour later turns that reserved event into the target behaviour. OnEnter
 * applies the state's physics and visibility settings to the actor and clears the reserved event,
 * and AirBehaviour adds a gravity scale that ramps up from zero while airborne.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CylaNo
{
    public delegate ActorBehaviour BehaviourSwitchDoIt();

    /// <summary>
    /// One outgoing edge of the behaviour graph: the target behaviour plus the inclusive window of
    /// elapsed time in which the triggering event is accepted.
    /// </summary>
    public class BehaviourTrans
    {
        public float m_input_min_time = 0f;
        public float m_input_max_time = float.MaxValue;

        private BehaviourSwitchDoIt m_behaviour_switch = null;
        private ActorBehaviour m_behaviour = null;
        /// <summary>
        /// When a switch delegate is set it takes precedence over the fixed behaviour and is called
        /// on every read, so the target can be picked from current game state; a null result means
        /// no transition.
        /// </summary>
        public ActorBehaviour Behaviour
        {
            get
            {
                if (null != m_behaviour_switch)
                {
                    return m_behaviour_switch();
                }
                else
                {
                    return m_behaviour;
                }
            }
        }

        /// <summary>
        /// The defaults accept the event at any elapsed time from zero upward.
        /// </summary>
        public BehaviourTrans(ActorBehaviour behaviour, float input_min = 0, float input_max = float.MaxValue)
        {
            m_behaviour = behaviour;
            m_input_min_time = input_min;
            m_input_max_time = input_max;
        }

        public void BehaviourSwitch(BehaviourSwitchDoIt behaviour_switch)
        {
            m_behaviour_switch = behaviour_switch;
        }
    }

    public class ActorBehaviour
    {
        protected string m_name = string.Empty;
        protected int m_name_hash = -1;
        public string Name { get { return m_name; } }
        public int NameHash { get { return m_name_hash; } }

        protected Actor m_actor = null;
        /// <summary>
        /// Transition table keyed by event; while it is null, every lookup yields no transition.
        /// </summary>
        protected Dictionary<Type.EUserEvent, BehaviourTrans> m_transaction = null;
        protected List<BehaviourAction> m_actions = null;
        protected OperatorController m_op_controller = new OperatorController();

        public Actor Actor { get { return m_actor; } }
        public Dictionary<Type.EUserEvent, BehaviourTrans> Transaction { get { return m_transaction; } }
        public List<BehaviourAction> Actions { get { return m_actions; } }
        public OperatorController OperatorController { get { return m_op_controller; } }


        protected bool m_show = true;
        protected bool m_reset_force = true;
        protected bool m_collision = true;
        /// <summary>
        /// A negative movement or gravity scale means OnEnter leaves the actor's current value
        /// untouched.
        /// </summary>
        protected float m_movement_scale = 1f;
        protected float m_gravity_scale = 1f;
        protected Vector3 m_root_motion_scale = Vector3.one;
        public bool Show { get { return m_show; } set { m_show = value; } }
        public bool ResetForce { get { return m_reset_force; } set { m_reset_force = value; } }
        public bool Collision { get { return m_collision; } set { m_collision = value; } }
        public float MovementScale { get { return m_movement_scale; } set { m_movement_scale = value; } }
        public float GravityScale { get { return m_gravity_scale; } set { m_gravity_scale = value; } }
        public Vector3 RootMotionScale { get { return m_root_motion_scale; } set { m_root_motion_scale = value; } }


        /// <summary>
        /// Pending transition event, where None means no switch is due; it is set only through
        /// OnUserEvent and cleared on each OnEnter.
        /// </summary>
        protected Type.EUserEvent m_reserved_event = Type.EUserEvent.None;
        /// <summary>
        /// Seconds since entry, advanced only by OnFixedUpdate; both the transition windows and the
        /// operator controller read it.
        /// </summary>
        protected float m_elapsed_time = 0f;

        public Type.EUserEvent ReservedEvent { get { return m_reserved_event; } }
        public float ElapsedTime { get { return m_elapsed_time; } }

        public ActorBehaviour(string name)
        {
            m_name = name;
            m_name_hash = m_name.GetHashCode();
        }

        public void Initialize(Actor actor, Dictionary<Type.EUserEvent, BehaviourTrans> transaction)
        {
            m_actor = actor;
            m_transaction = transaction;
        }

        public void AddAction(BehaviourAction action)
        {
            if (null == m_actions)
            {
                m_actions = new List<BehaviourAction>();
            }
            m_actions.Add(action);
        }

        public BehaviourTrans GetBehaviourTransaction(Type.EUserEvent evt)
        {
            if (null == m_transaction)
            {
                return null;
            }

            if (!m_transaction.ContainsKey(evt))
            {
                return null;
            }

            return m_transaction[evt];
        }

        /// <summary>
        /// Returns null unless the reserved event has an entry; the behaviour controller polls this
        /// to decide whether to switch.
        /// </summary>
        public ActorBehaviour GetNextBehaviour()
        {
            var behavior_trans = GetBehaviourTransaction(m_reserved_event);
            if (null == behavior_trans)
            {
                return null;
            }

            return behavior_trans.Behaviour;
        }

        public virtual void OnUserEvent(Type.EUserEvent evt)
        {
            if (null != m_actions)
            {
                // Actions run in list order, and each sees the event as rewritten by earlier
                // matches, so one action's result can trigger a later one; an action that returns
                // its own trigger leaves the event unchanged.
                for (int i=0; i<m_actions.Count; ++i)
                {
                    if (m_actions[i].Trigger == evt)
                    {
                        evt = m_actions[i].Fire(m_elapsed_time);
                    }
                }
            }

            var behavior_trans = GetBehaviourTransaction(evt);
            if (null == behavior_trans)
            {
                return;
            }

            // Bounds are inclusive: with a window of 0.2 to 0.5, an event at elapsed 0.5 is kept
            // and one at 0.51 is dropped.
            if (behavior_trans.m_input_min_time > m_elapsed_time
                || m_elapsed_time > behavior_trans.m_input_max_time)
            {
                return;
            }

            // Equal priority replaces the pending event, so among events of the same rank the
            // latest one wins.
            if (Type.GetPriority(m_reserved_event) <= Type.GetPriority(evt))
            {
                m_reserved_event = evt;
            }
        }
        
        public virtual void OnEnter()
        {
            GameSystem.OnGameEvent("PlayerBehaviourChange", null);

            m_elapsed_time = 0f;

            m_actor.Collider.enabled = m_collision;
            m_actor.Show(m_show);
			if (m_reset_force)
			{
				m_actor.Movement.Force = Vector3.zero;
			}
            if (0 <= m_gravity_scale)
            {
                m_actor.Movement.GravityScale = m_gravity_scale;
            }
            if (0 <= m_movement_scale)
            {
                m_actor.Movement.MovementScale = m_movement_scale;
            }
            if (null != m_actor.RootMotion)
            {
                m_actor.RootMotion.Scale = m_root_motion_scale;
            }
            // A reservation left from an earlier visit would otherwise make the controller leave
            // this behaviour again on its next poll.
            m_reserved_event = Type.EUserEvent.None;
            
            m_op_controller.OnEnter();

            if (null != m_actions)
            {
                for (int i=0; i<m_actions.Count; ++i)
                {
                    m_actions[i].OnEnter();
                }
            }
        }

        public virtual void OnLeave()
        {
            m_op_controller.OnLeave();

            if (null != m_actions)
            {
                for (int i=0; i<m_actions.Count; ++i)
                {
                    m_actions[i].OnLeave();
                }
            }

            // Leaving any behaviour restores the Damageable condition, so a state that removes it
            // only affects the actor while that state is active.
            m_actor.Add(Type.EActorCondition.Damageable);
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnFixedUpdate(float fixed_delta_time)
        {
            m_elapsed_time += fixed_delta_time;
            m_op_controller.OnUpdate(m_elapsed_time);
        }
    }

    /// <summary>
    /// Airborne state whose gravity scale starts at zero on entry and grows toward a cap on each
    /// fixed step.
    /// </summary>
    public class AirBehaviour : ActorBehaviour
    {
        private float m_gravity = 10f;
        private float m_max_gravity_scale = 1f;

        public AirBehaviour(string name)
            : base(name)
        {
            
        }

        public void SetParam(float gravity)
        {
            m_gravity = gravity;
        }

        public override void OnUserEvent(Type.EUserEvent evt)
        {
            base.OnUserEvent(evt);
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Overrides whatever base.OnEnter applied from GravityScale, so the ramp always starts
            // at zero.
            m_actor.Movement.GravityScale = 0f;
        }

        public override void OnLeave()
        {
            base.OnLeave();
        }

        public override void OnFixedUpdate(float fixed_delta_time)
        {
            base.OnFixedUpdate(fixed_delta_time);

            var gravity_scale = m_actor.Movement.GravityScale;
            // Example: gravity 10 and a 0.02 s step add 0.2 per step, so the scale reaches the cap
            // of 1 after five steps and stays there.
            gravity_scale += m_gravity * fixed_delta_time;
			m_actor.Movement.GravityScale = Mathf.Min(m_max_gravity_scale, gravity_scale);
        }
    }
}
