/*
 * Plays an overlay flash on every renderer of an actor. Overlay density ramps from 0 to 1 over the
 * fade-in time, holds at 1 for the keep time, then ramps back to 0 over the fade-out time. Color
 * and density go to each material that exposes _OverlayColor and _OverlayDensity. On detach the
 * density is set to 0, the fields are reset and the instance is released to the static pool.
 */
using UnityEngine;
using Type = CylaNo.Type;

namespace CylaNo
{
    public class ActorComponent_HitFlash : ActorComponent
    {
        protected float m_fade_in_time;
        protected float m_fade_out_time;

        public override void Init()
        {
            base.Init();
            m_fade_in_time = 0.0f;
            m_fade_out_time = 0.0f;
            m_keep_time = 1.0f;
            m_flash_color = Color.white;
        }
        public override void OnAttach()
        {
        }
        public override void OnDetach()
        {
            SetColor(m_flash_color);
            SetDensity(0f);
            Init();
            m_pool.Release(this);
        }
        public override bool OnUpdate(float delta_time)
        {
            m_elapsed_time += Time.deltaTime;
            // remain starts as total elapsed time, and each finished phase subtracts its length,
            // leaving the time inside the current phase. Example: fade-in 0.1, keep 0.2, fade-out
            // 0.3 at elapsed 0.45 leaves 0.35 after fade-in and 0.15 after keep, so density is 1 -
            // 0.15 / 0.3 = 0.5.
            float remain = m_elapsed_time;

            // Phases of 0.001 s or less are skipped, which also keeps the divisions below from
            // using zero.
            if (0.001f < m_fade_in_time)
            {
                if (m_fade_in_time >= remain)
                {
                    SetColor(m_flash_color);
                    SetDensity(remain / m_fade_in_time);
                    return true;
                }
                remain -= m_fade_in_time;
            }

            if (0.001f < m_keep_time)
            {
                if (m_keep_time >= remain)
                {
                    SetColor(m_flash_color);
                    SetDensity(1.0f);
                    return true;
                }
                remain -= m_keep_time;
            }

            if (0.001f < m_fade_out_time)
            {
                if (m_fade_out_time >= remain)
                {
                    SetColor(m_flash_color);
                    SetDensity(1.0f - (remain / m_fade_out_time));
                    return true;
                }
            }

            // Past all three phases the update returns false; without an OnBehaviourChanged
            // override, behaviour changes get the base result true.
            return false;
        }
        private void SetColor(Color color)
        {
            // Renderer.materials yields this renderer's own material instances, so the overlay
            // changes only this actor; materials without the property are left alone.
            foreach (var child_renderer in m_actor.Renderers)
            {
                foreach (Material material in child_renderer.materials)
                {
                    if (material.HasProperty("_OverlayColor"))
                    {
                        material.SetColor("_OverlayColor", color);
                    }
                }
            }
        }
        private void SetDensity(float density)
        {
            foreach (var child_renderer in m_actor.Renderers)
            {
                foreach (Material material in child_renderer.materials)
                {
                    if (material.HasProperty("_OverlayDensity"))
                    {
                        material.SetFloat("_OverlayDensity", density);
                    }
                }
            }
        }
        public static ActorComponent_HitFlash New(Actor actor, Color flash_color, float keep_time, float fade_in_time, float fade_out_time)
        {
            ActorComponent_HitFlash component = m_pool.New();
            component.m_actor = actor;
            component.m_unique_id = "ActorComponent_HitFlash".GetHashCode();
            component.m_flash_color = flash_color;
            component.m_keep_time = keep_time;
            component.m_fade_in_time = fade_in_time;
            component.m_fade_out_time = fade_out_time;
            return component;
        }
        #region PrivateVariables
        private static SimplePool<ActorComponent_HitFlash> m_pool = new SimplePool<ActorComponent_HitFlash>(20);
        protected float m_keep_time = 1.0f;
        protected Color m_flash_color = Color.white;
        #endregion
    }
}
