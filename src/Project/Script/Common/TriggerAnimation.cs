/*
 * Plays a named clip on an Animation component under a configured target when the player enters,
 * when the player leaves, or when a user event arrives. OnAwake looks up each case's Animation
 * once, including inactive children. A target assigned after Awake therefore keeps m_anim null and
 * is never animated. As in the activator, the user-event case runs only once until the component
 * is disabled, because OnDisabled resets its flag. The clip either loops or holds its last frame,
 * and blend times above 0.001 s cross-fade instead of starting the clip at once.
 */
using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    [Serializable]
    public class TriggerAnimationProp
    {
        public GameObject m_target = null;
        /// <summary>
        /// Not serialized and filled only in OnAwake from m_target.
        /// </summary>
        [NonSerialized]
        public Animation m_anim = null;
        public string m_anim_name = string.Empty;
        public bool m_loop = false;
        public float m_blend_time = 0.0f;
    }
    public class TriggerAnimation : ITrigger
    {
        public TriggerAnimationProp m_user_prop = new TriggerAnimationProp();
        public TriggerAnimationProp m_enter_prop = new TriggerAnimationProp();
        public TriggerAnimationProp m_leave_prop = new TriggerAnimationProp();
        private bool m_used_user_prop = false;
        protected override void OnDisabled()
        {
            m_used_user_prop = false;
        }
        protected override void OnAwake()
        {
            if( null != m_user_prop.m_target ) m_user_prop.m_anim = m_user_prop.m_target.GetComponentInChildren<Animation>( true );
            if( null != m_enter_prop.m_target ) m_enter_prop.m_anim = m_enter_prop.m_target.GetComponentInChildren<Animation>( true );
            if( null != m_leave_prop.m_target ) m_leave_prop.m_anim = m_leave_prop.m_target.GetComponentInChildren<Animation>( true );
        }
        protected override void OnEnter( Actor actor )
        {
            OnTrigger( actor, ref m_enter_prop );
        }
        protected override void OnLeave( Actor actor )
        {
            OnTrigger( actor, ref m_leave_prop );
        }
        public override bool IsQueryTriggerInteraction() { return true; }
        public override void OnUserEvent( Actor actor )
        {
            if( true == m_used_user_prop ) return;
            m_used_user_prop = true;
            base.OnUserEvent( actor );
            OnTrigger( actor, ref m_user_prop );
        }
        private void OnTrigger( Actor actor, ref TriggerAnimationProp prop )
        {
            // If the target, the Animation found for it or the clip name is missing, the whole
            // step is skipped, including the wrap mode change.
            if( null == prop.m_target ||
                null == prop.m_anim || true == string.IsNullOrEmpty( prop.m_anim_name ) )
            {
                return;
            }
            // The wrap mode is set on the whole Animation component before playing. Loop repeats
            // the clip, while ClampForever holds its last frame after it ends.
            if( true == prop.m_loop ) prop.m_anim.wrapMode = WrapMode.Loop;
            else prop.m_anim.wrapMode = WrapMode.ClampForever;
            // Blend times of 0.001 s or less count as zero and start the clip at once; for
            // example, 0.3 cross-fades over 0.3 seconds from whatever was playing.
            if( 0.001f < prop.m_blend_time ) prop.m_anim.CrossFade( prop.m_anim_name, prop.m_blend_time );
            else prop.m_anim.Play( prop.m_anim_name );
        }
    }
}
