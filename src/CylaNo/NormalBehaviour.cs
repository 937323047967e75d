/*
 * Provides two animation helpers for actors that use the legacy Animation component.
 * AnimationHelper wraps one clip's AnimationState: it picks the layer from the helper type,
 * honours actor pause, crossfades when a blend time is set, and mirrors playback on the
 * root-motion component unless the clip is a mixing overlay. NormalBehaviour spawns a run effect
 * each time the run clip passes one of the configured fractions of its loop.
 */
using UnityEngine;

namespace CylaNo
{
    public class AnimationHelper
    {
        protected Actor m_actor = null;
        protected AnimationState m_anim_state = null;
        public AnimationState AnimationState { get { return m_anim_state; } }

        protected Type.EAnimHelper m_anim_type = Type.EAnimHelper.Reset;
        /// <summary>
        /// Initialize must run first because this setter writes to the state; Mixing clips go to
        /// layer 1, and every other type uses layer 0.
        /// </summary>
        public Type.EAnimHelper AnimHelperType { set {
            m_anim_type = value;
            m_anim_state.layer = (Type.EAnimHelper.Mixing == m_anim_type) ? 1 : 0;
        } }
        protected float m_anim_speed = 1f;
        public float Speed { get { return m_anim_speed; } set { m_anim_speed = value; } }
        protected float m_blend_time = 0f;
        public float BlendTime { get { return m_blend_time; } set { m_blend_time = value; } }

        // ### fast access to animation state
        public float Length { get { return m_anim_state.length; } }
        public float NormalizeTime { get { return m_anim_state.normalizedTime; } set { m_anim_state.normalizedTime = value; } }
        public float Time { get { return m_anim_state.time; } set { m_anim_state.time = value; } }

        public void Initialize(Actor actor, string anim_name, float blend_time)
        {
            m_actor = actor;
            m_anim_state = m_actor.Animation[anim_name];
            // Negative blend times become zero, which makes Play start the clip without a
            // crossfade.
            m_blend_time = Mathf.Max(0f, blend_time);
        }

        public bool IsLoop()
        {
            if (WrapMode.Loop == m_anim_state.wrapMode)
            {
                return true;
            }
            return false;
        }

        public bool IsPlaying()
        {
            return m_actor.Animation.IsPlaying(m_anim_state.name);
        }

        public void Play()
        {
            m_anim_state.speed = m_actor.Pause ? 0f : m_anim_speed;

            // Reset stops every clip on the actor before starting; the other types restart only
            // this clip and leave other clips playing.
            if (Type.EAnimHelper.Reset == m_anim_type)
            {
                m_actor.Animation.Stop();
            }
            else
            {
                if (m_actor.Animation.IsPlaying(m_anim_state.name))
                {
                    m_actor.Animation.Stop(m_anim_state.name);
                }
            }


            if (0.001f < m_blend_time)
            {
                m_actor.Animation.CrossFade(m_anim_state.name, m_blend_time);
            }
            else
            {
                m_actor.Animation.Play(m_anim_state.name);
            }

            // Mixing clips are not passed to root motion; only the other types drive it.
            if (Type.EAnimHelper.Mixing != m_anim_type && m_actor.RootMotion != null)
            {
                m_actor.RootMotion.Play(m_anim_state.name, m_anim_state.speed, m_anim_state.wrapMode);
            }
        }

        /// <summary>
        /// Reapplies the pause rule and the current Speed to the clip and, for non-mixing clips, to
        /// root motion.
        /// </summary>
        public void OnActorSpeedChanged()
        {
            m_anim_state.speed = m_actor.Pause ? 0f : m_anim_speed;

            if (Type.EAnimHelper.Mixing != m_anim_type && m_actor.RootMotion != null)
            {
                m_actor.RootMotion.Speed(m_anim_state.speed);
            }
        }
    }

    public class NormalBehaviour : ActorBehaviour
    {
        private AnimationState m_run_anim_state = null;
        /// <summary>
        /// Fractions of one run loop, between 0 and 1, at which a run effect is spawned.
        /// </summary>
        private float[] m_vfx_normalized_times = null;
        /// <summary>
        /// Fraction of the loop seen on the previous update; each check covers the span from this
        /// value to the current one.
        /// </summary>
        private float m_normalized_time = 0f;
        public NormalBehaviour(string name)
            : base(name)
        {
            
        }

        public void SetParam(AnimationState run_anim_state, params float[] vfx_normalized_times)
        {
            m_run_anim_state = run_anim_state;
            m_vfx_normalized_times = vfx_normalized_times;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            m_normalized_time = 0f;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // While the time scale is near zero, the last position is kept, so no span is skipped
            // or counted twice.
            if (0.001f > Time.timeScale)
            {
                return;
            }

            if (null == m_run_anim_state || null == m_vfx_normalized_times)
            {
                return;
            }

            bool flag = false;
            if (m_actor.ActivedAnimState == m_run_anim_state)
            {
				var normalized_time = m_run_anim_state.normalizedTime;
				// Keeps only the fraction of the current loop: a normalizedTime of 2.3 becomes
				// 0.3.
				normalized_time -= (int)normalized_time;
				// A smaller fraction than last time means the clip wrapped. Marks from the old
				// position to the end of the loop are checked first, then scanning restarts from
				// 0. Example with marks 0.5 and 0.95: going from 0.9 to 0.1 sets the flag through
				// 0.95, while going from 0.2 to 0.7 sets it through 0.5 in the loop below.
				if (normalized_time < m_normalized_time)
				{
					for (int i = 0; i < m_vfx_normalized_times.Length; ++i)
						flag |= m_normalized_time <= m_vfx_normalized_times[i];
					m_normalized_time = 0f;
				}
                for (int i=0; i< m_vfx_normalized_times.Length; ++i)
                {
                    // The start is inclusive and the end exclusive, so a mark is hit exactly once
                    // per loop even when an update lands exactly on it.
                    if (m_normalized_time <= m_vfx_normalized_times[i] && m_vfx_normalized_times[i] < normalized_time)
                    {
                        flag = true;
                        break;
                    }
                }
				m_normalized_time = normalized_time;
            }
            else
            {
                m_normalized_time = 0f;
            }
            // At most one effect is spawned per update, even if several marks were crossed.
            if (flag)
            {
                var rot = Quaternion.identity;
                // Facing left turns the effect 180 degrees around the vertical axis.
                if (Type.EDirection.Left == m_actor.LookAt)
                {
                    rot = Quaternion.Euler(0, 180, 0);
                }
                GameSystem.Get().Effect.Play(Setting.m_base_path_vfx + "run", -1, m_actor.Transform.position, rot);
            }
        }
    }
}
