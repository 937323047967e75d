/*
 * Base component for trigger volumes that react only to the player. Unity's OnEnable, OnDisable
 * and Awake are passed on to overridable hooks, and Awake caches the transform before its hook
 * runs. Physics trigger enter and exit reach OnEnter and OnLeave only when the collider is the
 * current player's. OnUserEvent lets a subclass pass its configured event on to the actor. Gizmos
 * draw the collider bounds in blue while the object was last reported visible.
 */
using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    public abstract class ITrigger : MonoBehaviour
    {
        /// <summary>
        /// Event sent to the actor by OnUserEvent; with the default None, that base method returns
        /// at once.
        /// </summary>
        public Type.EUserEvent m_user_event = Type.EUserEvent.None;
        public Transform Transform { get { return m_transform; } }
        protected Transform m_transform;
        protected virtual void OnEnabled() { }
        protected virtual void OnDisabled() { }
        protected virtual void OnAwake() { }
        protected virtual void OnEnter( Actor actor ){ }
        protected virtual void OnLeave( Actor actor ){ }
        /// <summary>
        /// Starts true so gizmos are drawn before any visibility callback has arrived.
        /// </summary>
        private bool m_visible = true;
        void OnEnable()
        {
            OnEnabled();
        }
        void OnDisable()
        {
            OnDisabled();
        }
        void Awake()
        {
            // Cached before OnAwake runs, so subclasses can already use m_transform inside their
            // hook.
            m_transform = base.transform;
            OnAwake();
        }
        public void OnTriggerEnter( Collider other )
        {
            // Returns quietly when no game system exists yet. The player's collider is then
            // compared by reference with the one that entered, so any other collider, or a missing
            // player, is ignored.
            if( null == GameSystem.Get() ) return;
            Actor actor = GameSystem.Get().Actor.Player;
            if( null == actor || actor.Collider != other ) return;
            OnEnter( actor );
        }
        public void OnTriggerExit( Collider other )
        {
            if( null == GameSystem.Get() ) return;
            Actor actor = GameSystem.Get().Actor.Player;
            if( null == actor || actor.Collider != other ) return;
            OnLeave( actor );
        }
        void OnBecameVisible()
        {
            m_visible = true;
        }
        void OnBecameInvisible()
        {
            m_visible =  false;
        }
        void OnDrawGizmos()
        {
            if( m_visible )
            {
                Gizmos.color = Color.blue;
                OnGizmos();
            }
        }
        /// <summary>
        /// The base returns false; TriggerActivator and TriggerAnimation override it to return
        /// true.
        /// </summary>
        public virtual bool IsQueryTriggerInteraction() { return false; }
        public virtual void OnUserEvent( Actor actor )
        {
            // Nothing happens for None or a null actor; otherwise the event is passed with false
            // as the second argument.
            if( Type.EUserEvent.None == m_user_event ) return;
            if( null != actor )
            {
                actor.OnUserEvent( m_user_event, false );
            }
        }
        public virtual void OnUserEventRecevied( Actor actor ) { }
        public virtual void OnGizmos()
        {
            // Draws the collider's world-space bounding box; an object without a Collider draws
            // nothing.
            Collider collider = base.GetComponent<Collider>();
            if( null != collider )
            {
                Gizmos.DrawWireCube( collider.bounds.center, collider.bounds.size );
            }
        }
    }
}
