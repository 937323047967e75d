/*
 * Passes the player's enter and leave on to a callback that is assigned at runtime by numeric id.
 * Each instance adds itself to the static ms_triggers list in OnAwake and removes itself in
 * OnDestroy. Because of this, SetAction reaches only triggers that have already awoken, and a
 * trigger that wakes later keeps a null action. Enter calls the action with true and leave calls
 * it with false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    public class TriggerAction : ITrigger
    {
        public int m_id = 0;
        public GameObject[] m_objects;
        /// <summary>
        /// Sets the action on every registered trigger whose m_id equals id and replaces any
        /// earlier one; ids may be shared, and no match does nothing.
        /// </summary>
        static public void SetAction( int id, Action<Actor, TriggerAction, bool> action )
        {
            for( int i=0;i<ms_triggers.Count;i++ )
            {
                if( ms_triggers[i].m_id == id )
                {
                    ms_triggers[i].m_action = action;
                }
            }
        }
        protected override void OnAwake()
        {
            ms_triggers.Add( this );
        }
        public static List<TriggerAction> ms_triggers = new List<TriggerAction>();
        void OnDestroy()
        {
            ms_triggers.Remove( this );
        }
        protected override void OnEnter( Actor actor )
        {
            OnTrigger( actor, true );
        }
        protected override void OnLeave( Actor actor )
        {
            OnTrigger( actor, false );
        }
        /// <summary>
        /// Does nothing until SetAction has given this trigger an action.
        /// </summary>
        void OnTrigger( Actor actor, bool entered )
        {
            if( null != m_action )
            {
                m_action( actor, this, entered );
            }
        }
        public override void OnGizmos()
        {
            Color color = Color.yellow;
            // Alpha follows the wall-clock millisecond from 0 to 0.999, so the yellow box pulses
            // once a second; for example, 250 ms gives alpha 0.25.
            color.a = ( DateTime.Now.Millisecond % 1000 ) * 0.001f;
            Gizmos.color = color;
            base.OnGizmos();
        }
        private Action<Actor, TriggerAction, bool> m_action = null;
    }
}
