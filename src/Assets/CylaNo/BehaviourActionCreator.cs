/*
 * Factory methods that each wrap a BehaviourActionDoIt lambda in BehaviourAction.New, along with
 * the trigger event and a reuse flag. Lookups such as animation states, bone transforms, resource
 * paths and hashes are done once when the action is created, and the lambda captures them. The
 * lambda gets the action and the current animation time and returns an event. Most return their
 * trigger, but the fire, swing and hang actions return Damage when no matching trigger block is
 * active, and fire returns None when its path is blocked.
 */
using System;
using UnityEngine;

namespace CylaNo
{
    public static class BehaviourActionCreator
    {
        /// <summary>
        /// Nothing happens until anim_time reaches input_lock_time. From then on, every call sets
        /// gravity scale back to 1 and the vertical velocity to -1. Example with a lock of 0.3:
        /// calls at 0.1 and 0.2 change nothing, and a call at 0.35 sets velocity.y to -1.
        /// </summary>
        public static BehaviourAction OnBounce(Type.EUserEvent trigger, Actor actor, float input_lock_time)
        {
            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                if (anim_time >= input_lock_time)
                {
                    actor.Movement.GravityScale = 1.0f;
                    var vec = actor.Movement.Velocity;
                    vec.y = -1.0f;
                    actor.Movement.Velocity= vec;
                }

                return trigger;
            };

            return BehaviourAction.New(trigger, true, doit);
        }

        public static BehaviourAction OnFire(Type.EUserEvent trigger, Actor actor)
        {
            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                // The actor is detached from any parent before the trigger lookup, so it is
                // unparented even when the call returns Damage.
                actor.Transform.SetParent(null);

                TriggerBlockFire fire = TriggerBlockFire.FireTrigger();
                if (null == fire)
                {
                    return Type.EUserEvent.Damage;
                }

                // The block event is raised before the clearance test below, so it has already run
                // even when the launch is cancelled and None is returned.
                fire.m_block.OnBlockEvent(true);

                // The launch direction is the block's SubTransform up axis when one exists, and
                // otherwise the block's own up axis.
                Vector3 fire_direction = Vector3.zero;

                if (null != fire.m_block.SubTransform)
                {
                    fire_direction = fire.m_block.SubTransform.up;
                }
                else
                {
                    fire_direction = fire.m_block.Transform.up;
                }

                Vector3 cast_pos_0, cast_pos_1;
                actor.Movement.CapsulePoint(out cast_pos_0, out cast_pos_1);

                RaycastHit hit;
                // Sweeps the actor's capsule one grid size along the launch direction against its
                // collision layer, ignoring trigger colliders. Any hit cancels the launch.
                if (Physics.CapsuleCast(cast_pos_0, cast_pos_1, actor.Collider.radius, fire_direction, out hit, Setting.m_grid_size, actor.Movement.CollisionLayer, QueryTriggerInteraction.Ignore))
                {
                    return Type.EUserEvent.None;
                }

                actor.Transform.SetParent(null);

                // The launch is applied as a force of magnitude fire speed along the unit up axis.
                actor.Movement.Force = fire_direction * fire.m_fire_speed;

                // Facing follows the sign of the direction's z, with a dead zone of 0.001, so a
                // nearly vertical launch keeps the current facing.
                if (-0.001f > fire_direction.z)
                {
                    actor.LookAt = Type.EDirection.Left;
                }
                else if (0.001f < fire_direction.z)
                {
                    actor.LookAt = Type.EDirection.Right;
                }

                fire.OnFire(actor);

                return trigger;
            };

            return BehaviourAction.New(trigger, true, doit);
        }

        /// <summary>
        /// Bounce is run speed scaled by one of the two forces, picked by the swing direction's z
        /// and the actor's facing. Example with run speed 4 and forward_force 1.5: z of 0 while
        /// facing Left gives -6. z of -1 while facing Right uses backward_force, so backward 0.5
        /// gives -2. Any z that is neither exactly 0 nor below -0.001, including small negatives,
        /// takes the last branch.
        /// </summary>
        public static BehaviourAction OnSwingJump(Type.EUserEvent trigger, Actor actor, float forward_force, float backward_force)
        {
            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                actor.Transform.SetParent(null);

                TriggerBlockSwing swing = TriggerBlockSwing.SwingTrigger();
                if (null == swing)
                {
                    return Type.EUserEvent.Damage;
                }

                // This is an exact float comparison. Only a z of exactly 0 uses the facing-signed
                // forward force.
                if (0 == swing.SwingDir.z)
                {
                    float sign_y = (actor.LookAt == Type.EDirection.Left) ? -(forward_force) : (forward_force);
                    actor.Movement.Bounce = actor.m_run_speed * sign_y;
                }
                else if (-0.001f > swing.SwingDir.z)
                {
                    float sign_z = (actor.LookAt == Type.EDirection.Left) ? (forward_force) : (backward_force);
                    actor.Movement.Bounce = -actor.m_run_speed * sign_z;
                }
                else
                {
                    float sign_z = (actor.LookAt == Type.EDirection.Right) ? (forward_force) : (backward_force);
                    actor.Movement.Bounce = actor.m_run_speed * sign_z;
                }

                // The sound is played only while sfx are enabled. The -1 hash, false and false
                // flags, and actor transform are passed to Sound.Play unchanged.
                if (Setting.m_use_sfx)
                {
                    GameSystem.Get().Sound.Play(Setting.m_base_path_sfx + "swing_jump", -1, false, false, actor.Transform);
                }

                return trigger;
            };

            return BehaviourAction.New(trigger, true, doit);
        }

        /// <summary>
        /// Works like OnSwingJump, but reads the direction from the active hang trigger and plays
        /// the hang jump sound.
        /// </summary>
        public static BehaviourAction OnHangJump(Type.EUserEvent trigger, Actor actor, float forward_force, float backward_force)
        {
            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                actor.Transform.SetParent(null);

                TriggerBlockHang hang = TriggerBlockHang.HangTrigger();
                if (null == hang)
                {
                    return Type.EUserEvent.Damage;
                }

                if (0 == hang.SwingDir.z)
                {
                    float sign_y = (actor.LookAt == Type.EDirection.Left) ? -(forward_force) : (forward_force);
                    actor.Movement.Bounce = actor.m_run_speed * sign_y;
                }
                else if (-0.001f > hang.SwingDir.z)
                {
                    float sign_z = (actor.LookAt == Type.EDirection.Left) ? (forward_force) : (backward_force);
                    actor.Movement.Bounce = -actor.m_run_speed * sign_z;
                }
                else
                {
                    float sign_z = (actor.LookAt == Type.EDirection.Right) ? (forward_force) : (backward_force);
                    actor.Movement.Bounce = actor.m_run_speed * sign_z;
                }

                if (Setting.m_use_sfx)
                {
                    GameSystem.Get().Sound.Play(Setting.m_base_path_sfx + "hang_jump", -1, false, false, actor.Transform);
                }

                return trigger;
            };

            return BehaviourAction.New(trigger, true, doit);
        }

        /// <summary>
        /// A Left or Right trigger turns the actor that way. Any other trigger leaves the facing as
        /// it is and is still returned.
        /// </summary>
        public static BehaviourAction LookAt(Type.EUserEvent trigger, Actor actor)
        {
            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                if (Type.EUserEvent.Left == trigger)
                {
                    if (actor.LookAt != Type.EDirection.Left)
                    {
                        actor.LookAt = Type.EDirection.Left;
                    }
                }
                else if (Type.EUserEvent.Right == trigger)
                {
                    if (actor.LookAt != Type.EDirection.Right)
                    {
                        actor.LookAt = Type.EDirection.Right;
                    }
                }

                return trigger;
            };

            return BehaviourAction.New(trigger, true, doit);
        }

        public static BehaviourAction Animation(Type.EUserEvent trigger, string anim_name, float blend_time, Actor actor)
        {
            // The indexer result is used directly. The named state must already be loaded on the
            // actor's Animation.
            AnimationState anim_state = actor.Animation[anim_name];
            // Runs once at creation and changes the shared AnimationState. Any wrap mode other
            // than Once becomes Loop for every user of that clip.
            if (WrapMode.Once != anim_state.wrapMode)
            {
                anim_state.wrapMode = WrapMode.Loop;
            }

            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                // The clip is started only when it is not already playing, so calling again every
                // frame does not restart it. A blend time above 0.001 cross-fades, and anything
                // else switches at once.
                if (!actor.Animation.IsPlaying(anim_name))
                {
                    actor.ActivedAnimState = anim_state;

                    if (0.001f < blend_time)
                    {
                        actor.Animation.CrossFade(anim_name, blend_time);
                    }
                    else
                    {
                        actor.Animation.Play(anim_name);
                    }
                }

                return trigger;
            };

            return BehaviourAction.New(trigger, true, doit);
        }

        /// <summary>
        /// Picks between the idle and cliff animations each call, using the same play, cross-fade
        /// and wrap rules as Animation. The cliff test runs only while the actor has a parent.
        /// </summary>
        public static BehaviourAction IdleAnimation(Type.EUserEvent trigger, string anim_idle_name, string anim_cliff_name, float blend_time, Actor actor)
        {
            AnimationState idle_anim_state = actor.Animation[anim_idle_name];
            if (WrapMode.Once != idle_anim_state.wrapMode)
            {
                idle_anim_state.wrapMode = WrapMode.Loop;
            }

            AnimationState cliff_anim_state = actor.Animation[anim_cliff_name];
            if (WrapMode.Once != cliff_anim_state.wrapMode)
            {
                cliff_anim_state.wrapMode = WrapMode.Loop;
            }

            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                bool is_on_air = false;

                if (null != actor.Transform.parent)
                {
                    // The actor counts as past the edge only when its local z is more than 0.05
                    // past the parent's origin in the direction it faces. For example, facing
                    // Right at local z 0.08 passes, and facing Left needs z below -0.05.
                    float bias = 0.05f;
                    if (actor.LookAt == Type.EDirection.Right)
                    {
                        if (actor.Transform.localPosition.z > bias)
                        {
                            is_on_air = true;
                        }
                    }
                    else if (actor.LookAt == Type.EDirection.Left)
                    {
                        if (actor.Transform.localPosition.z < -bias)
                        {
                            is_on_air = true;
                        }
                    }

                    if (is_on_air)
                    {
                        Vector3 cliff_center = actor.Collider.bounds.center;
                        // The extents are half the collider size, so shifting by twice the z
                        // extent moves the box one full collider depth ahead. It is also dropped
                        // 0.2 below the collider centre.
                        Vector3 cliff_extents = actor.Collider.bounds.size * 0.5f;
                        cliff_center.y -= 0.2f;
                        if (actor.LookAt == Type.EDirection.Right)
                        {
                            cliff_center.z += cliff_extents.z * 2;
                        }
                        else if (actor.LookAt == Type.EDirection.Left)
                        {
                            cliff_center.z -= cliff_extents.z * 2;
                        }
                        // If the probe box overlaps nothing on the collision layer (trigger
                        // colliders ignored), there is no ground ahead and the cliff animation is
                        // chosen.
                        is_on_air = !Physics.CheckBox(cliff_center, cliff_extents, Quaternion.identity, actor.Movement.CollisionLayer, QueryTriggerInteraction.Ignore);
                    }
                }

                string anim_name = (is_on_air) ? anim_cliff_name : anim_idle_name;
                AnimationState anim_state = (is_on_air) ? cliff_anim_state : idle_anim_state;

                if (!actor.Animation.IsPlaying(anim_name))
                {
                    actor.ActivedAnimState = anim_state;

                    if (0.001f < blend_time)
                    {
                        actor.Animation.CrossFade(anim_name, blend_time);
                    }
                    else
                    {
                        actor.Animation.Play(anim_name);
                    }
                }

                return trigger;
            };

            return BehaviourAction.New(trigger, true, doit);
        }

        public static BehaviourAction Remove(Type.EUserEvent trigger, Actor actor)
        {
            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                // Hands the actor to the actor manager for release, passing true. The trigger is
                // still returned afterwards.
                GameSystem.Get().Actor.ReleaseActor(actor, true);
                return trigger;
            };

            return BehaviourAction.New(trigger, true, doit);
        }

        public static BehaviourAction Transaction(Type.EUserEvent trigger, BehaviourController controller, ActorBehaviour behaviour)
        {
            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                controller.Change(behaviour);
                return trigger;
            };

            // Unlike the other factories, this action is created with reuse set to false. When it
            // runs, the controller switches to the given behaviour.
            return BehaviourAction.New(trigger, false, doit);
        }

        public static BehaviourAction Sfx(Type.EUserEvent trigger, bool reuse, Actor actor, string bone, bool attach, string name)
        {
            // The bone transform, path and hash are resolved once at creation. The sfx setting is
            // checked each time the action runs, so turning sfx on or off takes effect on the next
            // run.
            Transform target_tm = actor.FindTransform(bone);
            string path = Setting.m_base_path_sfx + name;
            // The hash is taken from the lowercased path, so names that differ only in case give
            // the same hash.
            int hash = path.ToLower().GetHashCode();

            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                if (Setting.m_use_sfx)
                {
                    GameSystem.Get().Sound.Play(path, hash, false, attach, target_tm);
                }

                return trigger;
            };

            return BehaviourAction.New(trigger, reuse, doit);
        }

        public static BehaviourAction Vfx(Type.EUserEvent trigger, bool reuse, Actor actor, string bone, bool attach, string name, Vector3 offset)
        {
            Transform target_tm = actor.FindTransform(bone);
            string path = Setting.m_base_path_vfx + name;
            int hash = path.ToLower().GetHashCode();

            BehaviourActionDoIt doit = (action, anim_time) =>
            {
                // The offset is rotated by the bone's rotation at play time, so it is applied in
                // the bone's orientation. Unlike Sfx, no setting gates the effect.
                GameSystem.Get().Effect.Play(path, hash, attach, target_tm, target_tm.rotation * offset);
                return trigger;
            };

            return BehaviourAction.New(trigger, reuse, doit);
        }

    }
}
