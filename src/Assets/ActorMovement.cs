/*
 * Moves an actor kinematically with capsule sweeps instead of the physics solver. Each FixedUpdate
 * decays any bounce, then sweeps the z-axis motion built from direction, run speed, force and
 * bounce. It then applies gravity on y and sweeps that, sliding once along a hit surface in each
 * pass. The gravity pass decides whether the actor is grounded, hit a ceiling, or is rising or
 * falling, and reports that to the actor as a user event. The step ends by parenting the actor to
 * the ground it stands on and reporting Damage if it is stuck; collision callbacks push the actor
 * out of overlaps only between steps, and every move fires overlapping query triggers.
 */
using System;
using UnityEngine;
using Type = CylaNo.Type;
using static CylaNo.Type;

namespace CylaNo {
    public class ActorMovement
    {
        #region ConstVariables
        /// <summary>
        /// y velocity set while grounded; a small downward pull keeps the next gravity sweep
        /// touching the ground so the ground is detected again.
        /// </summary>
        public const float default_gravity_velocity = -1f;
        /// <summary>
        /// Gap kept between the capsule and any surface it is swept against.
        /// </summary>
        public const float m_collider_offset = 0.005f;
        /// <summary>
        /// Horizontal moves that hit surfaces tilted between these angles stop instead of sliding,
        /// unless the actor is rising.
        /// </summary>
        public const float m_slope_limit_min = 45f;
        public const float m_slope_limit_max = 89f;
        /// <summary>
        /// During gravity moves, surfaces tilted at most this many degrees count as floor and stop
        /// the slide.
        /// </summary>
        public const float m_gravity_slide_limit = 30f;
        /// <summary>
        /// Downward speed given when the head hits a ceiling.
        /// </summary>
        public const float m_gravity_bounce_scale = 5f;
        public const float m_bounce_decrease_scale = 1f;
        public const float m_bounce_velocity_scale = 0.15f;
        #endregion
        #region PrivateVariables
        private Actor m_actor;// 연결된 Actor
        private bool m_sleep;// 동작 중지
        /// <summary>
        /// Layer masks: bit 8 selects layer 8 only.
        /// </summary>
        private int m_collision_layer = 1 << 8;// Actor 충돌 레이어
        private int m_trigger_layer = 1 << 8;// Actor 트리거 레이어
        private Vector3 m_velocity = Vector3.zero;// 속도 벡터
        private Vector3 m_force = Vector3.zero;// 외부힘 벡터
        private float m_bounce;// 바운스힘
        private float m_movement_scale = 1f;// 이동 제한 변수
        private float m_gravity_scale = 1f;// 중력 제한 변수
        /// <summary>
        /// Vertical state from the last gravity pass: Ground, Air_Rise, Air_Fall, or None while
        /// gravity is off.
        /// </summary>
        private Type.EUserEvent m_last_air = Type.EUserEvent.Ground;
        private float m_air_fall_start;// 추락거리 측정용
        /// <summary>
        /// True during FixedUpdate, so collision callbacks do not push the actor in the middle of a
        /// step.
        /// </summary>
        private bool m_updating;
        /// <summary>
        /// Transforms hit above and below in the current step; cleared at the start of each
        /// FixedUpdate and set by UpdateGravity.
        /// </summary>
        private Transform m_last_above_tm;
        private Transform m_last_below_tm;
        #endregion
        #region Properties
        public Actor Actor
        {
            get { return m_actor; }
            set { m_actor = value; }
        }
        public bool Sleep
        {
            get { return m_sleep; }
            set { m_sleep = value; }
        }
        public int CollisionLayer
        {
            get { return m_collision_layer; }
            set { m_collision_layer = value; }
        }
        public int TriggerLayer
        {
            get { return m_trigger_layer; }
            set { m_trigger_layer = value; }
        }
        public Vector3 Velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }
        public Vector3 Force
        {
            get { return m_force; }
            set { m_force = value; }
        }
        public float Bounce
        {
            get { return m_bounce; }
            set { m_bounce = value; }
        }
        public float MovementScale
        {
            get { return m_movement_scale; }
            set { m_movement_scale = value; }
        }
        public float GravityScale
        {
            get { return m_gravity_scale; }
            set { m_gravity_scale = value; }
        }
        public Type.EUserEvent LastAir
        {
            get { return m_last_air; }
            set { m_last_air = value; }
        }
        #endregion
        /// <summary>
        /// One result buffer shared by every instance; overlap queries return at most 100 colliders
        /// and drop the rest.
        /// </summary>
        public static Collider[] ms_overlap = new Collider[100];
        public void OnCollisionEnter(Collision collision)
        {
            OnCollisionStay(collision);
        }
        public void OnCollisionStay(Collision collision)
        {
            if (m_updating)
            {
                return;
            }

            // The ground from the last step is skipped, so standing contact does not push the
            // actor upward.
            if (m_last_below_tm == collision.transform)
            {
                return;
            }

            if (0 != collision.contacts.Length)
            {
                Vector3 depenetration = Vector3.zero;
                // Each contact closer than the offset, or penetrating, pushes out along its normal
                // by the shortfall, and the sum is averaged over all contacts. Example:
                // separations -0.02 and 0.1 give pushes of 0.025 and 0, averaging 0.0125 along the
                // first normal.
                for (int i = 0; i < collision.contacts.Length; i++)
                {
                    if (m_collider_offset > collision.contacts[i].separation)
                    {
                        depenetration += collision.contacts[i].normal * (m_collider_offset - collision.contacts[i].separation);
                    }
                }
                depenetration /= (float)collision.contacts.Length;
                if (0.001f < depenetration.magnitude)
                {
                    RaycastHit hit_info;
                    // The rigidbody sweep stops the push at the first obstacle, so depenetrating
                    // does not drive the actor into another collider.
                    if (m_actor.RigidBody.SweepTest(depenetration.normalized, out hit_info, depenetration.magnitude))
                    {
                        m_actor.Transform.position = m_actor.Transform.position + depenetration.normalized * hit_info.distance;
                    }
                    else
                    {
                        m_actor.Transform.position = m_actor.Transform.position + depenetration;
                    }
                }
            }
        }
        public void OnCollisionExit(Collision collision)
        {

        }
        /// <summary>
        /// Computes the centers of the capsule's end spheres, pulled inward by offset. Example:
        /// height 2 and radius 0.5 give a half length of 0.5 above and below the center; offset 0.2
        /// reduces it to 0.3.
        /// </summary>
        public void CapsulePoint(out Vector3 p0, out Vector3 p1, float offset = 0)
        {
            p0 = p1 = m_actor.Transform.position + m_actor.Collider.center;
            float half_length = m_actor.Collider.height * 0.5f - m_actor.Collider.radius - offset;
            p0.y -= half_length;
            p1.y += half_length;
        }
        /// <summary>
        /// Handles a sweep hit: fires every enabled ITrigger on the hit collider, then returns the
        /// leftover move projected onto the hit surface, or zero when the surface should stop
        /// motion.
        /// </summary>
        public Vector3 OnHit(ref RaycastHit hit, Vector3 delta, bool gravity)
        {
            ITrigger[] triggers = hit.collider.GetComponents<ITrigger>();
            for (int i = 0; i < triggers.Length; i++)
            {
                if (triggers[i].enabled)
                {
                    triggers[i].OnUserEvent(m_actor);
                }
            }
            triggers = null;

            float angle = Vector3.Angle(Vector3.up, hit.normal);
            if (gravity)
            {
                // Under gravity, floors up to 30 degrees and ceilings from 150 degrees stop the
                // slide, and steeper walls in between let the actor slide down them.
                if (m_gravity_slide_limit >= angle
                    || 150 <= angle)
                {
                    return Vector3.zero;
                }
            }
            else if (m_last_air != Type.EUserEvent.Air_Rise
                     && m_slope_limit_min < angle
                     && angle < m_slope_limit_max)
            {
                return Vector3.zero;
            }

            // Cross(n, Cross(d, n)) removes the normal part of the move, leaving its direction
            // along the surface, and its length is what the sweep did not cover. Example: a move
            // of 0.5 hitting at 0.2 gives 0.5 - 0.195 = 0.305.
            Vector3 slide = Vector3.Cross(hit.normal, Vector3.Cross(delta, hit.normal));
            slide = slide.normalized * (delta.magnitude - (hit.distance - m_collider_offset));
            return slide;
        }
        /// <summary>
        /// Reports whether a slightly shrunk capsule overlaps any non-trigger collider on the
        /// collision layer; the 0.2 shrink in radius and length lets surfaces in ordinary contact
        /// pass. Returns false when the collider is off or a jump event is reserved.
        /// </summary>
        public bool IsStuck()
        {
            if (m_actor.Collider.enabled == false)
            {
                return false;
            }

            // 꼈는지 불검사 현재 Behavior가 점프 중일 경우 통과
            Type.EUserEvent reserved = m_actor.BehaviourController.ActivedBehaviour.ReservedEvent;
            if (reserved == Type.EUserEvent.Jump_1
                || reserved == Type.EUserEvent.Jump_2
                || reserved == Type.EUserEvent.Jump_3
                || reserved == Type.EUserEvent.Jump_4
                || reserved == Type.EUserEvent.Jump_5)
            {
                return false;
            }

            float offset = 0.2f;
            Vector3 p0, p1;
            CapsulePoint(out p0, out p1, offset);
            int count = Physics.OverlapCapsuleNonAlloc(p0, p1, m_actor.Collider.radius - offset, ms_overlap, m_collision_layer, QueryTriggerInteraction.Ignore);
            if (1 <= count)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sets the position directly, then fires OnUserEvent on enabled ITrigger components of
        /// overlapping trigger colliders whose IsQueryTriggerInteraction is true, so triggers fire
        /// even for a zero move.
        /// </summary>
        public void MovePosition(Vector3 delta)
        {
            m_actor.Transform.position = m_actor.Transform.position + delta;
            if (m_actor.Collider.enabled == false)
            {
                return;
            }

            Vector3 p0, p1;
            CapsulePoint(out p0, out p1);
            int count;
            count = Physics.OverlapCapsuleNonAlloc(p0, p1, m_actor.Collider.radius, ms_overlap, m_trigger_layer, QueryTriggerInteraction.Collide);
            for (int i = 0; i < count; i++)
            {
                if (ms_overlap[i].enabled && ms_overlap[i].isTrigger)
                {
                    ITrigger[] triggers = ms_overlap[i].GetComponents<ITrigger>();
                    foreach (ITrigger trigger in triggers)
                    {
                        if (trigger.enabled)
                        {
                            if (trigger.IsQueryTriggerInteraction())
                            {
                                trigger.OnUserEvent(m_actor);
                            }
                        }
                    }
                }
            }
        }
        public void FixedUpdate(float fixed_delta_time)
        {
            if (m_sleep)
            {
                return;
            }
            m_updating = true;

            // 충돌 및 on/off 검사용 변수 초기화
            m_last_below_tm = null;
            m_last_above_tm = null;

            // Order matters: bounce decays before it feeds the horizontal move, and the gravity
            // pass runs last so it can record the ground hit used for parenting below.
            UpdateBounce(fixed_delta_time);
            // X,Z 축 이동 갱신
            UpdateTranslate(fixed_delta_time);
            // Y 축(중력) 갱신
            UpdateGravity(fixed_delta_time);

            // The actor is parented to what it landed on, or unparented when nothing is below, so
            // it moves with that transform; this is skipped while gravity is off.
            if (m_last_below_tm != m_actor.Transform.parent)
            {
                if (!Mathf.Approximately(0f, m_gravity_scale))
                {
                    m_actor.Transform.SetParent(m_last_below_tm);
                }
            }

            // 꼈는가?
            if (m_actor.Collider.enabled && IsStuck())
            {
                m_actor.OnUserEvent(Type.EUserEvent.Damage, false);
            }
            m_updating = false;
            // Clears any velocity left on the rigidbody, so the next step's motion comes only from
            // these sweeps.
            m_actor.RigidBody.velocity = Vector3.zero;
        }
        /// <summary>
        /// Decays bounce toward zero by run speed × delta time and clamps at zero. Example: bounce
        /// 3, run speed 4 and step 0.02 leave 2.92.
        /// </summary>
        private void UpdateBounce(float delta_time)
        {
            if (0f == m_bounce)
            {
                return;
            }
            if (0f < m_bounce)
            {
                m_bounce -= (m_actor.m_run_speed * m_bounce_decrease_scale * delta_time);
                if (0f > m_bounce)
                {
                    m_bounce = 0f;
                }
            }
            else
            {
                m_bounce += (m_actor.m_run_speed * m_bounce_decrease_scale * delta_time);
                if (0f < m_bounce)
                {
                    m_bounce = 0f;
                }
            }
        }
        private void UpdateTranslate(float delta_time)
        {
            // Builds the z move from force, bounce and walking direction. Example: direction 1,
            // current run speed 4, scale 1 and step 0.02 give 0.08; while bouncing, the walking
            // part is scaled by 0.15, giving 0.012.
            Vector3 delta = m_force * delta_time;
            if (0f != m_bounce)
            {
                delta.z += (m_bounce * delta_time);
            }
            if (0f != m_movement_scale)
            {
                delta.z += (m_velocity.z * (m_actor.m_curr_run_speed * m_movement_scale * delta_time) * (0 == m_bounce ? 1.0f : m_bounce_velocity_scale));
            }
            UpdateTranslate(delta);
        }
        /// <summary>
        /// Sweeps the capsule along delta, stops at the first hit minus the offset, then tries one
        /// slide along the hit surface, and a second hit just stops the slide. A zero delta still
        /// calls MovePosition so triggers fire.
        /// </summary>
        public void UpdateTranslate(Vector3 delta)
        {
            if (Vector3.zero == delta)
            {
                MovePosition(Vector3.zero);
                return;
            }

            if (m_actor.Collider.enabled)
            {
                Vector3 p0, p1;
                CapsulePoint(out p0, out p1, 0);
                RaycastHit hit_info;
                if (Physics.CapsuleCast(p0, p1, m_actor.Collider.radius, delta.normalized, out hit_info, delta.magnitude, m_collision_layer, QueryTriggerInteraction.Ignore))
                {
                    //충돌 발생
                    MovePosition(delta.normalized * (hit_info.distance - m_collider_offset));

                    Vector3 slide_delta = OnHit(ref hit_info, delta, false);
                    if (Vector3.zero != slide_delta)
                    {
                        CapsulePoint(out p0, out p1, 0);
                        if (Physics.CapsuleCast(p0, p1, m_actor.Collider.radius, slide_delta.normalized, out hit_info, slide_delta.magnitude, m_collision_layer, QueryTriggerInteraction.Ignore))
                        {
                            //충돌 발생
                            MovePosition(slide_delta.normalized * (hit_info.distance - m_collider_offset));

                            OnHit(ref hit_info, slide_delta, false);
                        }
                        else
                        {
                            //충돌 없음
                            MovePosition(slide_delta.normalized * (slide_delta.magnitude - m_collider_offset));
                        }
                    }

                    // m_last_air still holds the previous gravity pass, so a horizontal hit while
                    // airborne cancels the bounce and sends Bounce to the actor.
                    if (Type.EUserEvent.Ground != m_last_air)
                    {
                        m_bounce = 0f;
                        m_actor.OnUserEvent(Type.EUserEvent.Bounce, false);
                    }
                }
                else
                {
                    //충돌 없음
                    MovePosition(delta.normalized * (delta.magnitude - m_collider_offset));
                }
            }
            else
            {
                //충돌 없음( 비활성화)
                MovePosition(delta.normalized * (delta.magnitude - m_collider_offset));
            }
        }
        /// <summary>
        /// Applies rise or fall gravity to y velocity, sweeps the vertical move with one slide, and
        /// classifies the result; with gravity off it only sets m_last_air to None and leaves y
        /// untouched.
        /// </summary>
        private void UpdateGravity(float delta_time)
        {
            if (0f == m_gravity_scale)
            {
                m_last_air = Type.EUserEvent.None;
                return;
            }

            if (0 < m_velocity.y)
            {
                m_velocity.y = m_velocity.y + m_actor.m_rise_gravity * m_gravity_scale * delta_time;
            }
            else
            {
                m_velocity.y = m_velocity.y + m_actor.m_fall_gravity * m_gravity_scale * delta_time;
            }
            // Max clamps the speed because fall speeds are negative. Example: velocity -10, fall
            // gravity -30 and step 0.02 give -10.6, and a max fall speed of -8 raises it to -8.
            m_velocity.y = Mathf.Max(m_velocity.y, m_actor.m_max_fall_speed);

            Vector3 delta = Vector3.zero;
            delta.y = m_velocity.y * delta_time;

            if (m_actor.Collider.enabled)
            {
                Vector3 p0, p1;
                CapsulePoint(out p0, out p1, 0);
                RaycastHit hit_info;
                if (Physics.CapsuleCast(p0, p1, m_actor.Collider.radius, delta.normalized, out hit_info, delta.magnitude, m_collision_layer, QueryTriggerInteraction.Ignore))
                {
                    // Keeps the last surface hit, the slide hit when there was one, for the below
                    // and above test.
                    RaycastHit last_hit = hit_info;
                    //충돌 발생
                    MovePosition(delta.normalized * (hit_info.distance - m_collider_offset));

                    // 미끌어지고 있는가?
                    Vector3 slide_delta = OnHit(ref hit_info, delta, true);
                    if (Vector3.zero != slide_delta)
                    {
                        CapsulePoint(out p0, out p1, 0);
                        if (Physics.CapsuleCast(p0, p1, m_actor.Collider.radius, slide_delta.normalized, out hit_info, slide_delta.magnitude, m_collision_layer, QueryTriggerInteraction.Ignore))
                        {
                            //충돌 발생
                            last_hit = hit_info;
                            MovePosition(slide_delta.normalized * (hit_info.distance - m_collider_offset));

                            OnHit(ref hit_info, slide_delta, true);
                        }
                        else
                        {
                            //충돌 없음
                            MovePosition(slide_delta.normalized * (slide_delta.magnitude - m_collider_offset));
                        }
                    }

                    // 하강 중인가?
                    if (-0.001f > m_velocity.y)
                    {
                        // 충돌한 곳이 내 아래인가?
                        if (m_actor.Collider.bounds.center.y - 0.2f > last_hit.point.y)
                        {
                            // Only a hit at least 0.2 below the collider's center counts as
                            // ground, so a wall contact while falling does not.
                            m_last_below_tm = last_hit.transform;
                        }
                    }
                    // 상승 중인가?
                    else if (0.001f < m_velocity.y)
                    {
                        // 충돌한 곳이 내 위인가?
                        if (m_actor.Collider.bounds.center.y + 0.2f < last_hit.point.y)
                        {
                            m_last_above_tm = last_hit.transform;
                        }
                    }
                }
                else
                {
                    //충돌 없음
                    MovePosition(delta.normalized * (delta.magnitude - m_collider_offset));
                }

                // 지상에 있음?
                if (null != m_last_below_tm)
                {
                    // Landing resets y speed, cancels bounce and sends Ground on every step the
                    // actor stays on the ground.
                    m_velocity.y = default_gravity_velocity;
                    m_actor.OnUserEvent(Type.EUserEvent.Ground, false);
                    m_last_air = Type.EUserEvent.Ground;
                    m_bounce = 0f;
                }
                // 천장에 부팃?
                else if (null != m_last_above_tm)
                {
                    if (m_last_air != Type.EUserEvent.Air_Fall)
                    {
                        // The fall start height is recorded only on entering the fall, so it holds
                        // the top of the fall.
                        m_air_fall_start = m_actor.Transform.position.y;
                    }
                    m_velocity.y = -m_gravity_bounce_scale;// 솨아악~
                    m_actor.OnUserEvent(Type.EUserEvent.Air_Fall, false);
                    m_last_air = Type.EUserEvent.Air_Fall;
                }
                else
                {
                    // A zero vertical move is treated as falling.
                    if (0 < delta.y)
                    {
                        m_actor.OnUserEvent(Type.EUserEvent.Air_Rise, false);
                        m_last_air = Type.EUserEvent.Air_Rise;
                    }
                    else
                    {
                        if (m_last_air != Type.EUserEvent.Air_Fall)
                        {
                            m_air_fall_start = m_actor.Transform.position.y;
                        }
                        m_actor.OnUserEvent(Type.EUserEvent.Air_Fall, false);
                        m_last_air = Type.EUserEvent.Air_Fall;
                    }
                }
            }
            else
            {
                //충돌 없음(비활성화)
                MovePosition(delta.normalized * (delta.magnitude - m_collider_offset));
            }
        }
        /// <summary>
        /// Maps movement events to the z direction: Idle stops, Left gives -1 and Right gives +1;
        /// other events leave it as it is.
        /// </summary>
        public void OnUserEvent(Type.EUserEvent evt)
        {
            if (Type.EUserEvent.Idle == evt)
            {
                m_velocity.z = 0f;
            }
            else if (Type.EUserEvent.Left == evt)
            {
                m_velocity.z = -1f;
            }
            else if (Type.EUserEvent.Right == evt)
            {
                m_velocity.z = 1f;
            }
        }
    }
}
