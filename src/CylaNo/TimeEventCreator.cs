/*
 * Factory of timed operator events for actor behaviours. Each method wraps a closure in
 * OperatorTimeEvent.New together with the actor and a fire time, captures its arguments at
 * creation, and does its real work only when the closure runs. That work includes raising user
 * events, playing sound, effects or animation, changing movement values, moving the actor along
 * swing, hang or zipline blocks, and toggling conditions. Callbacks that follow a block or wait
 * for a clip set op.IsDone back to false when they run, and optional IF predicates are evaluated
 * at run time, not at build time.
 */
using UnityEngine;
using System;

namespace CylaNo
{
	public static class TimeEventCreator
	{
		/// <summary>
		/// Optional gate checked against the actor when the event runs; null means always run.
		/// </summary>
		public delegate bool IF(Actor actor);
		public static OperatorTimeEvent UserEvent(Actor actor, float fire_time, Type.EUserEvent user_event)
		{
			return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
				// The event goes through the actor's OnUserEvent, so for a Player it is dropped
				// while paused only if it counts as device input.
				actor.OnUserEvent(user_event);
			});
		}

        public static OperatorTimeEvent Sfx(Actor actor, float fire_time, bool attach, string name, IF condition = null)
        {
            return OperatorTimeEvent.New(actor, true, fire_time, delegate (IOperator op, float anim_time) {
				// Both the condition and the global sound setting must allow it; attach is handed
				// to the sound player along with the actor's transform.
				if (condition == null || condition(actor))
				{
                    if (Setting.m_use_sfx)
                    {
                        GameSystem.Get().Sound.Play(name, -1, false, attach, actor.Transform);
                    }
				}
            });
        }

        public static OperatorTimeEvent Vfx(Actor actor, float fire_time, string name, Vector3 offset, IF condition = null)
        {
            return OperatorTimeEvent.New(actor, true, fire_time, delegate (IOperator op, float anim_time) {
				if (condition == null || condition(actor))
				{
                    // The offset is rotated with the facing, mirroring it for left: an offset of
                    // (1, 0, 2) becomes (-1, 0, -2).
                    var rot = Quaternion.identity;
                    if (Type.EDirection.Left == actor.LookAt)
                    {
                        rot = Quaternion.Euler(0, 180, 0);
                    }
                    GameSystem.Get().Effect.Play(name, -1, actor.Transform.position + rot * offset, rot);
                }
            });
        }

		public static OperatorTimeEvent Vibrate(Actor actor, float fire_time, float duration, IF condition = null)
		{
            return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
				if (condition == null || condition(actor))
				{
					GameSystem.Get().Vibrate(duration);
				}
			});
		}

        public static OperatorTimeEvent Animation(Actor actor, float fire_time, bool force, string anim_name, float blend_time)
		{
            // The wrap mode is changed when the event is built and stays on the shared state;
            // ClampForever holds the last frame instead of stopping, so a non-loop clip's
            // normalizedTime can pass 1, which AnimationQueue checks for.
            var anim_state = actor.Animation[anim_name];
            if (WrapMode.Loop != anim_state.wrapMode)
            {
                anim_state.wrapMode = WrapMode.ClampForever;
            }
			return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
                // With force, a clip that is already playing is stopped along with all others so
                // the check below restarts it; without force, an already playing clip is left
                // alone.
                if (force)
                {
                    if (actor.Animation.IsPlaying(anim_name))
                    {
                        actor.Animation.Stop();
                    }
                }
                if (!actor.Animation.IsPlaying(anim_name))
                {
                    actor.ActivedAnimState = anim_state;
                    // While the jump clip plays, the new clip starts at once instead of
                    // crossfading.
                    if (0.001f < blend_time && !actor.Animation.IsPlaying("jump"))
                    {
                        actor.Animation.CrossFade(anim_name, blend_time);
                    }
                    else
                    {
                        actor.Animation.Play(anim_name);
                    }
                }
			});
		}

		public static OperatorTimeEvent AnimationQueue(Actor actor, float fire_time, string anim_name, float blend_time)
		{
            var anim_state = actor.Animation[anim_name];
            if (WrapMode.Loop != anim_state.wrapMode)
            {
                anim_state.wrapMode = WrapMode.ClampForever;
            }
			return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
				if (actor.Animation.IsPlaying(anim_name))
				{
					return;
				}
				// Waits for the current clip: the new one starts only when nothing is active, the
				// active clip loops, or a clamped clip has run past its end; otherwise op.IsDone
				// is set to false and nothing plays on this call.
				if (null == actor.ActivedAnimState
					|| 1f < actor.ActivedAnimState.normalizedTime
					|| WrapMode.Loop == actor.ActivedAnimState.wrapMode)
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
				else
				{
					op.IsDone = false;
				}
			});
		}

		public static OperatorTimeEvent MovementScale(Actor actor, float fire_time, float movement_scale)
		{
			return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
				actor.Movement.MovementScale = movement_scale;
			});
		}

		public static OperatorTimeEvent GravityScale(Actor actor, float fire_time, float gravity_scale)
		{
			return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
				actor.Movement.GravityScale = gravity_scale;
			});
		}

		public static OperatorTimeEvent Jump(Actor actor, float jump_scale)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				var velocity = actor.Movement.Velocity;
				// Only the vertical component is replaced: a jump speed of 8 and a scale of 1.5
				// give y = 12, with x and z unchanged.
				velocity.y = actor.m_curr_jump_speed * jump_scale;
				actor.Movement.Velocity = velocity;
			});
		}

		public static OperatorTimeEvent ResetForce(Actor actor)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				actor.Movement.Force = Vector3.zero;
			});
		}

		public static OperatorTimeEvent FireReady(Actor actor)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				var handle = TriggerBlockFire.FireTrigger();
				if (null != handle)
				{
					handle.OnActor(actor);
				}
			});
		}

		public static OperatorTimeEvent Swing(Actor actor)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				// Without a swing handle, the sound still plays.
				var handle = TriggerBlockSwing.SwingTrigger();
				if (null != handle)
				{
                    handle.SetActorPos(actor, true);
				}
                if (Setting.m_use_sfx)
                {
                    GameSystem.Get().Sound.Play(Setting.m_base_path_sfx + "swing", -1, false, false, actor.Transform);
                }
			});
		}

		public static OperatorTimeEvent SwingUpdate(Actor actor)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				// Set before the handle check, so every call leaves the operator not done, whether
				// or not a block is found.
				op.IsDone = false;
				var handle = TriggerBlockSwing.SwingTrigger();
				if (null != handle)
				{
					// While the block is shown, the actor follows it; once the block is hidden,
					// the actor is unparented and sent Air_Fall. HangUpdate and ZiplineUpdate use
					// the same follow-or-fall rule.
					if (handle.m_block.GetShow())
					{
						handle.SetActorPos(actor, false);
					}
					else
					{
						actor.Transform.SetParent(null);
						actor.OnUserEvent(Type.EUserEvent.Air_Fall);
					}
				}
			});
		}

		public static OperatorTimeEvent Hang(Actor actor)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				var handle = TriggerBlockHang.HangTrigger();
				if (null != handle)
				{
					handle.SetActorPos(actor, true);
				}
                if (Setting.m_use_sfx)
                {
                    GameSystem.Get().Sound.Play(Setting.m_base_path_sfx + "hang", -1, false, false, actor.Transform);
                }
			});
		}

		public static OperatorTimeEvent HangUpdate(Actor actor)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				op.IsDone = false;
				var handle = TriggerBlockHang.HangTrigger();
				if (null != handle)
				{
					if (handle.m_block.GetShow())
					{
						handle.SetActorPos(actor, false);
					}
					else
					{
						actor.Transform.SetParent(null);
						actor.OnUserEvent(Type.EUserEvent.Air_Fall);
					}
				}
			});
		}

		public static OperatorTimeEvent ZiplineReady(Actor actor, Type.EUserEvent zipline_type)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				var handle = TriggerBlockZipline.ZiplineTrigger();
				if (null != handle)
				{
					handle.SetActorPos(actor, true, 0f);
				}
                if (Setting.m_use_sfx)
                {
                    GameSystem.Get().Sound.Play(Setting.m_base_path_sfx + "zipline_ready", -1, false, false, actor.Transform);
                }
			});
		}

		public static OperatorTimeEvent ZiplineUpdate(Actor actor, Type.EUserEvent zipline_type)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				op.IsDone = false;
				var handle = TriggerBlockZipline.ZiplineTrigger();
				if (null != handle)
				{
					if (handle.m_block.GetShow())
					{
						// Offset along the line for this step. ZiplineA moves in the facing
						// direction, while ZiplineB keeps the sign of the current z velocity, with
						// a dead zone of 0.001 on either side giving no motion. Example: a run
						// speed of 5 and a fixed step of 0.02 move 0.1 per call.
						float dz = 0f;
                        if (Type.EUserEvent.ZiplineA == zipline_type)
                        {
                            if (Type.EDirection.Left == actor.LookAt)
                            {
                                dz = -actor.m_run_speed;
                            }
                            else
                            {
                                dz = actor.m_run_speed;
                            }
                        }
                        else if (Type.EUserEvent.ZiplineB == zipline_type)
                        {
                            if (-0.001f > actor.Movement.Velocity.z)
                            {
                                dz = -actor.m_run_speed;
                            }
                            else if (0.001f < actor.Movement.Velocity.z)
                            {
                                dz = actor.m_run_speed;
                            }
                        }
						// The step comes from Time.fixedDeltaTime, not from the anim_time
						// argument.
						handle.SetActorPos(actor, false, dz * Time.fixedDeltaTime);
					}
					else
					{
						actor.Transform.SetParent(null);
						actor.OnUserEvent(Type.EUserEvent.Air_Fall);
					}
				}
			});
		}

		public static OperatorTimeEvent Freeze(Actor actor)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				// Stops both the movement component and the rigidbody, halts all clips and
				// unparents the actor in one call.
				actor.Movement.Bounce = 0f;
				actor.Movement.Force = Vector3.zero;
				actor.Movement.Velocity = Vector3.zero;
				actor.RigidBody.velocity = Vector3.zero;
				actor.Animation.Stop();
                actor.Transform.SetParent(null);
			});
		}
		public static OperatorTimeEvent Show(Actor actor, float fire_time, bool show)
		{
			return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
				actor.Show(show);
			});
		}
		public static OperatorTimeEvent Release(Actor actor, float fire_time)
		{
			return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
				GameSystem.Get().Actor.ReleaseActor(actor, true);
			});
		}
		public static OperatorTimeEvent Blink(Actor actor, float duration)
		{
			return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
				actor.AddActorComponent(ActorComponent_Blink.New(actor, duration, 0f));
			});
		}

		public static OperatorTimeEvent Condition(Actor actor, float fire_time, Type.EActorCondition condition, bool on)
		{
			return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
				// on adds the condition and off removes it.
				if (on)
				{
					actor.Add(condition);
				}
				else
				{
					actor.Sub(condition);
				}
			});
		}

        public static OperatorTimeEvent PlayerDeadAnimBegin(Actor actor)
		{
            return OperatorTimeEvent.New(actor, true, 0f, delegate(IOperator op, float anim_time){
                var pos = actor.Transform.position;
                // Shifts the body along x by the death depth before detaching; SetParent(null)
                // keeps the world position.
                pos.x += Setting.m_player_death_depth;
                actor.Transform.position = pos;
                actor.Transform.SetParent(null);
                if (Setting.m_use_sfx)
                {
                    GameSystem.Get().Sound.Play(Setting.m_base_path_sfx + "dead", -1, false, false, actor.Transform);
                }
            });
		}
        public static OperatorTimeEvent PlayerDeadAnimEnd(Actor actor, float fire_time)
		{
            return OperatorTimeEvent.New(actor, true, fire_time, delegate(IOperator op, float anim_time){
				// Both scales are set to zero rather than a negative value, so a later behaviour's
				// OnEnter overwrites them only where its own scales are non-negative.
				actor.Movement.MovementScale = 0f;
				actor.Movement.GravityScale = 0f;
            });
		}

        public static OperatorTimeEvent GameEvent(Actor actor, float fire_time, string event_name)
        {
            return OperatorTimeEvent.New(actor, true, fire_time, delegate (IOperator op, float anim_time) {
				// Passes the actor as the event argument, unlike the behaviour change event raised
				// in OnEnter, which passes null.
				GameSystem.OnGameEvent(event_name, actor);
            });
        }
	}
}
