/*
 * Applies the InvincibleItem condition with Critical priority and pulses a colored overlay on the
 * actor's renderers for the duration. Attach adds the condition, and each update writes the
 * overlay color and a ping-pong density. Updates return false once the duration passes, as does a
 * change to the "dead" behaviour. Detach clears the overlay density, subtracts the condition,
 * resets the fields and releases the instance to the pool.
 */
using UnityEngine;
using Type = CylaNo.Type;

namespace CylaNo
{
    public class ActorComponent_InvincibleItem : ActorComponent
    {
        #region ConstVariables
        #endregion
        public override Type.EPriority GetPriority()
        {
            return Type.EPriority.Critical;
        }
        public override void Init()
        {
            base.Init();
            m_duration = 1.0f;
        }
        public override void OnAttach()
        {
            m_actor.Add(Type.EActorCondition.InvincibleItem);
        }
        public override void OnDetach()
        {
            // Density 0 hides the overlay; the color last written stays on the materials.
            SetDensity(0f);
            m_actor.Sub(Type.EActorCondition.InvincibleItem);
            Init();
            m_pool.Release(this);
        }
        public override bool OnUpdate(float delta_time)
        {
            m_elapsed_time += Time.deltaTime;
            if (m_duration < m_elapsed_time)
            {
                return false;
            }

            // PingPong bounces its input between 0 and m_anim_density, and scaling time by density
            // and 2 × speed makes one rise and fall take 1 / m_anim_speed seconds. Example: speed
            // 2 and density 0.5 give input 0.5 at elapsed 0.25, the peak 0.5, and input 1.0 at
            // elapsed 0.5, back to 0.
            float density = Mathf.PingPong(m_elapsed_time * m_anim_density * m_anim_speed * 2.0f, m_anim_density);
            SetColor(m_anim_color);
            SetDensity(density);

            return true;
        }
        public override bool OnBehaviourChanged(ActorBehaviour last, ActorBehaviour active)
        {
            if (null != active && active.Name.Equals("dead"))
            {
                return false;
            }

            return true;
        }
        private void SetColor(Color color)
        {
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
        public static ActorComponent_InvincibleItem New(Actor actor, float duration, int anim_speed, float anim_density, Color anim_color)
        {
            ActorComponent_InvincibleItem component = m_pool.New();
            component.m_actor = actor;
            component.m_unique_id = "ActorComponent_InvincibleItem".GetHashCode();
            component.m_duration = duration;
            component.m_anim_speed = anim_speed;
            component.m_anim_density = anim_density;
            component.m_anim_color = anim_color;
            return component;
        }
        #region PrivateVariables
        private static SimplePool<ActorComponent_InvincibleItem> m_pool = new SimplePool<ActorComponent_InvincibleItem>(20);
        protected float m_duration = 1.0f;
        /// <summary>
        /// Init resets only the duration, but New always sets speed, density and color, so values
        /// from a pooled instance's last use are replaced.
        /// </summary>
        protected int m_anim_speed = 2;
        protected float m_anim_density = 0.5f;
        protected Color m_anim_color = Color.white;
        #endregion
    }
}
