/*
 * Builds the player's behaviour state machine. CreateBehaviour creates twenty-two named behaviours
 * in one dictionary keyed by name. It then gives each one a transition table from
 * BuildTransaction, and adds input actions, physics flags and timed operators to it. Finally it
 * sets "ready" as the default and passes the whole set to BehaviourAppender and BehaviourLoader.
 * BuildTransaction maps a behaviour's name to the events it reacts to, and reads each target
 * behaviour from that same dictionary. For that reason, every behaviour must be in the dictionary
 * before the first transition table is built.
 */
using System.Collections.Generic;
using UnityEngine;


namespace CylaNo
{
    /// <summary>
    /// Stateless static helper. Each call to CreateBehaviour works only on the player passed in and
    /// on the local objects it builds for that call.
    /// </summary>
    public static class PlayerCreator
    {
        /// <summary>
        /// Returns true unless the actor's LastBehaviour is named "ready". It is passed as the last
        /// argument of the landing Vfx event on "normal". For example, ready goes to normal on
        /// Fire, so LastBehaviour.Name is "ready" and this returns false. After a jump lands
        /// through Ground → normal, the name is "jump_1" and it returns true. The comparison is
        /// string.Equals, which is ordinal and case-sensitive. A null BehaviourController,
        /// LastBehaviour or Name throws NullReferenceException.
        /// </summary>
        public static bool IsLandingFx(Actor actor)
        {
            return !actor.BehaviourController.LastBehaviour.Name.Equals("ready");
        }

        /// <summary>
        /// Works in fixed phases: create every behaviour, build all transition tables, attach
        /// actions, set per-state flags and operators, add the shared jump and fall events, set the
        /// default, then append and load. Transition tables are built before any action or property
        /// is set, and the final Append and Load calls come after all of it.
        /// </summary>
        public static void CreateBehaviour(Player actor)
        {
            // Keys are the behaviour names. Dictionary.Add throws on a duplicate key, so every
            // name here must be unique. Each string BuildTransaction looks up must match one of
            // these names exactly.
            var behaviours = new Dictionary<string, ActorBehaviour>();

            // idle
            var readyBehaviour = new ActorBehaviour("ready");
            // Three classes are used. NormalBehaviour is used only for "normal". AirBehaviour is
            // used for the five jumps, the four fall states, swing_jump, hang_jump and dead. Plain
            // ActorBehaviour is used for the rest. Every AirBehaviour, and no other behaviour,
            // gets a SetParam call further down.
            behaviours.Add(readyBehaviour.Name, readyBehaviour);

            // normal
            var normalBehaviour = new NormalBehaviour("normal");
            behaviours.Add(normalBehaviour.Name, normalBehaviour);

            // air
            var airJump_1Behaviour = new AirBehaviour("jump_1");
            // The five numbered jumps differ in their name, their event (Jump_1 to Jump_5) and the
            // Jump scale they get from Setting.m_actor_jump_scales further down.
            behaviours.Add(airJump_1Behaviour.Name, airJump_1Behaviour);

            var airJump_2Behaviour = new AirBehaviour("jump_2");
            behaviours.Add(airJump_2Behaviour.Name, airJump_2Behaviour);

            var airJump_3Behaviour = new AirBehaviour("jump_3");
            behaviours.Add(airJump_3Behaviour.Name, airJump_3Behaviour);

            var airJump_4Behaviour = new AirBehaviour("jump_4");
            behaviours.Add(airJump_4Behaviour.Name, airJump_4Behaviour);

            var airJump_5Behaviour = new AirBehaviour("jump_5");
            behaviours.Add(airJump_5Behaviour.Name, airJump_5Behaviour);

            // "fall" is entered from normal on Air_Rise or Air_Fall, and from the numbered jumps
            // and fire on Air_Fall.
            var airFallBehaviour = new AirBehaviour("fall");
            behaviours.Add(airFallBehaviour.Name, airFallBehaviour);

            // fire
            var fireReadyBehaviour = new ActorBehaviour("fire_ready");
            // fire_ready and fire form a pair: fire_ready moves to fire on Fire, and fire moves on
            // to a jump, fall, ground or attach state.
            behaviours.Add(fireReadyBehaviour.Name, fireReadyBehaviour);

            var fireBehaviour = new ActorBehaviour("fire");
            behaviours.Add(fireBehaviour.Name, fireBehaviour);

            // trick
            var swingBehaviour = new ActorBehaviour("swing");
            // Each attachment (swing, hang) has its own jump and fall behaviour. This keeps their
            // Air_Fall transitions inside the same family instead of going to the shared "fall".
            behaviours.Add(swingBehaviour.Name, swingBehaviour);

            var swingJumpBehaviour = new AirBehaviour("swing_jump");
            behaviours.Add(swingJumpBehaviour.Name, swingJumpBehaviour);

            var swingFallBehaviour = new AirBehaviour("swing_fall");
            behaviours.Add(swingFallBehaviour.Name, swingFallBehaviour);

            var hangBehaviour = new ActorBehaviour("hang");
            // The hang family mirrors the swing family: hang, then hang_jump, then hang_fall.
            behaviours.Add(hangBehaviour.Name, hangBehaviour);

            var hangJumpBehaviour = new AirBehaviour("hang_jump");
            behaviours.Add(hangJumpBehaviour.Name, hangJumpBehaviour);

            var hangFallBehaviour = new AirBehaviour("hang_fall");
            behaviours.Add(hangFallBehaviour.Name, hangFallBehaviour);

            var ziplineABehaviour = new ActorBehaviour("zipline_a");
            // zipline_a and zipline_b are separate behaviours. Each one is driven by its own event
            // (ZiplineA or ZiplineB) in the ZiplineReady and ZiplineUpdate operators below. Both
            // fall into the shared zipline_fall.
            behaviours.Add(ziplineABehaviour.Name, ziplineABehaviour);

            var ziplineBBehaviour = new ActorBehaviour("zipline_b");
            behaviours.Add(ziplineBBehaviour.Name, ziplineBBehaviour);

            var ziplineFallBehaviour = new AirBehaviour("zipline_fall");
            behaviours.Add(ziplineFallBehaviour.Name, ziplineFallBehaviour);

            // event
            var deadBehaviour = new AirBehaviour("dead");
            // dead is an AirBehaviour. Unlike goal and freeze, its GravityScale property is never
            // set to 0, and it also gets a Jump event and SetParam(15).
            behaviours.Add(deadBehaviour.Name, deadBehaviour);

            var goalBehaviour = new ActorBehaviour("goal");
            behaviours.Add(goalBehaviour.Name, goalBehaviour);

            var freezeBehaviour = new ActorBehaviour("freeze");
            // dead, goal and freeze get empty transition tables from BuildTransaction, so that
            // table offers no event leading out of them.
            behaviours.Add(freezeBehaviour.Name, freezeBehaviour);

            // set transaction

            readyBehaviour.Initialize(actor, BuildTransaction(behaviours, readyBehaviour));
            // Initialize runs only after all 22 behaviours are in the dictionary. BuildTransaction
            // fetches targets with the indexer, which throws KeyNotFoundException for a name not
            // yet added. Each call builds a new, separate dictionary for its behaviour.
            normalBehaviour.Initialize(actor, BuildTransaction(behaviours, normalBehaviour));
            airJump_1Behaviour.Initialize(actor, BuildTransaction(behaviours, airJump_1Behaviour));
            airJump_2Behaviour.Initialize(actor, BuildTransaction(behaviours, airJump_2Behaviour));
            airJump_3Behaviour.Initialize(actor, BuildTransaction(behaviours, airJump_3Behaviour));
            airJump_4Behaviour.Initialize(actor, BuildTransaction(behaviours, airJump_4Behaviour));
            airJump_5Behaviour.Initialize(actor, BuildTransaction(behaviours, airJump_5Behaviour));
            airFallBehaviour.Initialize(actor, BuildTransaction(behaviours, airFallBehaviour));
            fireReadyBehaviour.Initialize(actor, BuildTransaction(behaviours, fireReadyBehaviour));
            fireBehaviour.Initialize(actor, BuildTransaction(behaviours, fireBehaviour));
            swingBehaviour.Initialize(actor, BuildTransaction(behaviours, swingBehaviour));
            swingJumpBehaviour.Initialize(actor, BuildTransaction(behaviours, swingJumpBehaviour));
            swingFallBehaviour.Initialize(actor, BuildTransaction(behaviours, swingFallBehaviour));
            hangBehaviour.Initialize(actor, BuildTransaction(behaviours, hangBehaviour));
            hangJumpBehaviour.Initialize(actor, BuildTransaction(behaviours, hangJumpBehaviour));
            hangFallBehaviour.Initialize(actor, BuildTransaction(behaviours, hangFallBehaviour));
            ziplineABehaviour.Initialize(actor, BuildTransaction(behaviours, ziplineABehaviour));
            ziplineBBehaviour.Initialize(actor, BuildTransaction(behaviours, ziplineBBehaviour));
            ziplineFallBehaviour.Initialize(actor, BuildTransaction(behaviours, ziplineFallBehaviour));
            deadBehaviour.Initialize(actor, BuildTransaction(behaviours, deadBehaviour));
            goalBehaviour.Initialize(actor, BuildTransaction(behaviours, goalBehaviour));
            freezeBehaviour.Initialize(actor, BuildTransaction(behaviours, freezeBehaviour));

            // set action

            var leftAction = BehaviourActionCreator.LookAt(Type.EUserEvent.Left, actor);
            // leftAction and rightAction are created once, and the same two instances are added to
            // every behaviour below. They go to normal, the five jumps, fall, swing_fall,
            // hang_fall, zipline_b and zipline_fall. They are not added to ready, fire_ready,
            // fire, swing, hang, swing_jump, hang_jump, zipline_a or the event states.
            var rightAction = BehaviourActionCreator.LookAt(Type.EUserEvent.Right, actor);
            normalBehaviour.AddAction(leftAction);
            normalBehaviour.AddAction(rightAction);
            airJump_1Behaviour.AddAction(leftAction);
            airJump_1Behaviour.AddAction(rightAction);
            airJump_2Behaviour.AddAction(leftAction);
            airJump_2Behaviour.AddAction(rightAction);
            airJump_3Behaviour.AddAction(leftAction);
            airJump_3Behaviour.AddAction(rightAction);
            airJump_4Behaviour.AddAction(leftAction);
            airJump_4Behaviour.AddAction(rightAction);
            airJump_5Behaviour.AddAction(leftAction);
            airJump_5Behaviour.AddAction(rightAction);
            airFallBehaviour.AddAction(leftAction);
            airFallBehaviour.AddAction(rightAction);
            swingFallBehaviour.AddAction(leftAction);
            swingFallBehaviour.AddAction(rightAction);
            hangFallBehaviour.AddAction(leftAction);
            hangFallBehaviour.AddAction(rightAction);
            // zipline_b receives the LookAt actions and zipline_a does not.
            ziplineBBehaviour.AddAction(leftAction);
            ziplineBBehaviour.AddAction(rightAction);
            ziplineFallBehaviour.AddAction(leftAction);
            ziplineFallBehaviour.AddAction(rightAction);

            // ready behaviour

            readyBehaviour.Collision = false;
            readyBehaviour.MovementScale = 0;
            readyBehaviour.GravityScale = 0;
            readyBehaviour.OperatorController.Add(TimeEventCreator.Animation(actor, 0, true, "idle", 0));

            // normal behaviour

            normalBehaviour.AddAction(BehaviourActionCreator.Animation(Type.EUserEvent.Left, "run", 0.1f, actor));
            // normal answers Left and Right with both a LookAt action from above and a run
            // animation. Both are registered for the same event on the same behaviour.
            normalBehaviour.AddAction(BehaviourActionCreator.Animation(Type.EUserEvent.Right, "run", 0.1f, actor));
            // The Idle event gets an IdleAnimation built from two clip names, "idle" and
            // "balance", with the same 0.1f value as the run actions.
            normalBehaviour.AddAction(
                BehaviourActionCreator.IdleAnimation(Type.EUserEvent.Idle, "idle", "balance", 0.1f, actor));
            // The landing effect is the only Vfx event here given a predicate (IsLandingFx); the
            // jump Vfx passes null. The asset path is a plain string concatenation, so
            // Setting.m_base_path_vfx must carry any separator itself.
            normalBehaviour.OperatorController.Add(TimeEventCreator.Vfx(actor, 0, Setting.m_base_path_vfx + "landing",
                Vector3.zero, IsLandingFx));

            // fire ready behaviour

            fireReadyBehaviour.Show = false;
            // fire_ready also sets Show to false, which no other behaviour does. Fire is handled
            // twice here: by the OnFire action added below, and by the transition table entry Fire
            // → fire.
            fireReadyBehaviour.MovementScale = 0;
            fireReadyBehaviour.GravityScale = 0;
            fireReadyBehaviour.OperatorController.Add(TimeEventCreator.Animation(actor, 0, true, "fire", 0));
            fireReadyBehaviour.OperatorController.Add(TimeEventCreator.FireReady(actor));
            fireReadyBehaviour.AddAction(BehaviourActionCreator.OnFire(Type.EUserEvent.Fire, actor));

            // fire behaviour

            fireBehaviour.ResetForce = false;
            // fire, swing_jump and hang_jump are the only behaviours that set ResetForce to false.
            fireBehaviour.MovementScale = 0;
            fireBehaviour.GravityScale = 0;
            fireBehaviour.OperatorController.Add(TimeEventCreator.Animation(actor, 0, false, "fire", 0));
            // Bounce and Fire both get an OnBounce action with the same 0.1f value, so a change to
            // one is usually needed on both.
            fireBehaviour.AddAction(BehaviourActionCreator.OnBounce(Type.EUserEvent.Bounce, actor, 0.1f));
            fireBehaviour.AddAction(BehaviourActionCreator.OnBounce(Type.EUserEvent.Fire, actor, 0.1f));
            // This is the only operator made with OperatorVfx.New instead of TimeEventCreator. Its
            // asset name "Fire_Loop" is given without Setting.m_base_path_vfx, and it is raised
            // 0.5 on the y axis.
            fireBehaviour.OperatorController.Add(OperatorVfx.New(actor, 0, Type.EPlayMode.Once, "", true,
                "Fire_Loop", new Vector3(0, 0.5f, 0)));

            // swing behaviour

            swingBehaviour.MovementScale = 0;
            // swing holds the actor with zero movement and gravity and plays "balance". It adds
            // the Swing operator and then SwingUpdate. Fire triggers the OnSwingJump action here
            // and also the Fire → swing_jump transition.
            swingBehaviour.GravityScale = 0;
            swingBehaviour.OperatorController.Add(TimeEventCreator.Animation(actor, 0, true, "balance", 0));
            swingBehaviour.OperatorController.Add(TimeEventCreator.Swing(actor));
            swingBehaviour.OperatorController.Add(TimeEventCreator.SwingUpdate(actor));
            swingBehaviour.AddAction(BehaviourActionCreator.OnSwingJump(Type.EUserEvent.Fire, actor, 1.42f, 1.42f));

            // swing jump behaviour

            swingJumpBehaviour.OperatorController.Add(TimeEventCreator.Jump(actor, 0.6f));
            // swing_jump's Jump scale 0.6f is fixed here, not read from
            // Setting.m_actor_jump_scales. hang_jump uses the same 0.6f.
            swingJumpBehaviour.ResetForce = false;

            // hang behaviour

            hangBehaviour.MovementScale = 0;
            // hang follows the same pattern as swing: zero movement and gravity, an animation, and
            // a setup operator (Hang) followed by HangUpdate. The animation here is "run".
            hangBehaviour.GravityScale = 0;
            hangBehaviour.OperatorController.Add(TimeEventCreator.Animation(actor, 0, true, "run", 0));
            hangBehaviour.OperatorController.Add(TimeEventCreator.Hang(actor));
            hangBehaviour.OperatorController.Add(TimeEventCreator.HangUpdate(actor));
            // Fire both runs OnHangJump and, through the transition table, switches to hang_jump.
            hangBehaviour.AddAction(BehaviourActionCreator.OnHangJump(Type.EUserEvent.Fire, actor, 0.85f, 0.85f));

            // hang jump behavior
            
            hangJumpBehaviour.OperatorController.Add(TimeEventCreator.Jump(actor, 0.6f));
            // hang_jump copies swing_jump: Jump(0.6f) and ResetForce false. Its Air_Fall goes to
            // hang_fall instead of swing_fall.
            hangJumpBehaviour.ResetForce = false;

            // zipline a behaviour

            ziplineABehaviour.MovementScale = 0;
            // zipline_a and zipline_b are configured the same way except for the event passed to
            // ZiplineReady and ZiplineUpdate. That event must match the one whose transition
            // entered the behaviour (ZiplineA → zipline_a, ZiplineB → zipline_b).
            ziplineABehaviour.GravityScale = 0;
            ziplineABehaviour.OperatorController.Add(TimeEventCreator.Animation(actor, 0, true, "run", 0));
            ziplineABehaviour.OperatorController.Add(TimeEventCreator.ZiplineReady(actor, Type.EUserEvent.ZiplineA));
            ziplineABehaviour.OperatorController.Add(TimeEventCreator.ZiplineUpdate(actor, Type.EUserEvent.ZiplineA));

            // zipline b behaviour

            ziplineBBehaviour.MovementScale = 0;
            ziplineBBehaviour.GravityScale = 0;
            ziplineBBehaviour.OperatorController.Add(TimeEventCreator.Animation(actor, 0, true, "run", 0));
            ziplineBBehaviour.OperatorController.Add(TimeEventCreator.ZiplineReady(actor, Type.EUserEvent.ZiplineB));
            ziplineBBehaviour.OperatorController.Add(TimeEventCreator.ZiplineUpdate(actor, Type.EUserEvent.ZiplineB));

            // zipline fall behaviour

            ziplineFallBehaviour.OperatorController.Add(TimeEventCreator.Jump(actor, -0.2f));

            // dead behaviour

            deadBehaviour.Collision = false;
            deadBehaviour.MovementScale = 0;
            deadBehaviour.OperatorController.Add(TimeEventCreator.Animation(actor, 0, true, "dead", 0));
            deadBehaviour.OperatorController.Add(TimeEventCreator.PlayerDeadAnimBegin(actor));
            // The event names are passed as exact strings, so whatever listens for them must use
            // the same text ("PlayerDeadAnimBegin", "PlayerDeadAnimEnd", "PlayerGoalAnimEnd").
            deadBehaviour.OperatorController.Add(TimeEventCreator.GameEvent(actor, 0, "PlayerDeadAnimBegin"));
            deadBehaviour.OperatorController.Add(TimeEventCreator.GravityScale(actor, 1, 0));
            // PlayerDeadAnimEnd and its matching GameEvent both pass 1.5f, while the begin pair
            // both pass 0. Keep each pair equal when changing either one.
            deadBehaviour.OperatorController.Add(TimeEventCreator.PlayerDeadAnimEnd(actor, 1.5f));
            deadBehaviour.OperatorController.Add(TimeEventCreator.GameEvent(actor, 1.5f, "PlayerDeadAnimEnd"));

            // goal behaviour

            goalBehaviour.Collision = false;
            // goal uses the same three settings as ready and freeze. Its end event uses 1.5f, the
            // same value as dead's end events.
            goalBehaviour.MovementScale = 0;
            goalBehaviour.GravityScale = 0;
            goalBehaviour.OperatorController.Add(TimeEventCreator.Animation(actor, 0, true, "goal", 0));
            goalBehaviour.OperatorController.Add(TimeEventCreator.GameEvent(actor, 1.5f, "PlayerGoalAnimEnd"));

            // freeze behaviour

            freezeBehaviour.Collision = false;
            // freeze's only operator is Freeze. Every behaviour except dead, goal and freeze
            // itself maps the Freeze event to this behaviour.
            freezeBehaviour.MovementScale = 0;
            freezeBehaviour.GravityScale = 0;
            freezeBehaviour.OperatorController.Add(TimeEventCreator.Freeze(actor));

            // set jump event

            airJump_1Behaviour.OperatorController.Add(TimeEventCreator.Jump(actor, Setting.m_actor_jump_scales[0]));
            // Jump_n uses index n-1 of Setting.m_actor_jump_scales, so the setting must hold at
            // least five entries or this indexing throws. These Jump events are added before the
            // shared animation, sound and effect events below, so each jump controller receives
            // them in that order.
            airJump_2Behaviour.OperatorController.Add(TimeEventCreator.Jump(actor, Setting.m_actor_jump_scales[1]));
            airJump_3Behaviour.OperatorController.Add(TimeEventCreator.Jump(actor, Setting.m_actor_jump_scales[2]));
            airJump_4Behaviour.OperatorController.Add(TimeEventCreator.Jump(actor, Setting.m_actor_jump_scales[3]));
            airJump_5Behaviour.OperatorController.Add(TimeEventCreator.Jump(actor, Setting.m_actor_jump_scales[4]));
            // dead's Jump uses a literal 0.8f rather than a settings entry.
            deadBehaviour.OperatorController.Add(TimeEventCreator.Jump(actor, 0.8f));

            // set param

            airJump_1Behaviour.SetParam(10);
            // The value depends on the kind of air state. It is 10 for the five jumps, swing_jump
            // and hang_jump, 8 for fall, swing_fall, hang_fall and zipline_fall, and 15 for dead.
            airJump_2Behaviour.SetParam(10);
            airJump_3Behaviour.SetParam(10);
            airJump_4Behaviour.SetParam(10);
            airJump_5Behaviour.SetParam(10);
            swingJumpBehaviour.SetParam(10);
            swingFallBehaviour.SetParam(8);
            hangJumpBehaviour.SetParam(10);
            hangFallBehaviour.SetParam(8);
            ziplineFallBehaviour.SetParam(8);
            airFallBehaviour.SetParam(8);
            deadBehaviour.SetParam(15);

            // share event

            var animation_jump = TimeEventCreator.Animation(actor, 0, true, "jump", 0);
            var animation_next = TimeEventCreator.AnimationQueue(actor, 0.1f, "run", 0.2f);
            var sfx_jump = TimeEventCreator.Sfx(actor, 0, false, Setting.m_base_path_sfx + "jump", null);
            var vfx_jump = TimeEventCreator.Vfx(actor, 0, Setting.m_base_path_vfx + "jump_start", Vector3.zero, null);

            // In each numbered jump controller the order is the Jump event, animation_jump,
            // animation_next, sfx_jump, vfx_jump.
            airJump_1Behaviour.OperatorController.Add(animation_jump);
            airJump_1Behaviour.OperatorController.Add(animation_next);

            airJump_2Behaviour.OperatorController.Add(animation_jump);
            airJump_2Behaviour.OperatorController.Add(animation_next);

            airJump_3Behaviour.OperatorController.Add(animation_jump);
            airJump_3Behaviour.OperatorController.Add(animation_next);

            airJump_4Behaviour.OperatorController.Add(animation_jump);
            airJump_4Behaviour.OperatorController.Add(animation_next);

            airJump_5Behaviour.OperatorController.Add(animation_jump);
            airJump_5Behaviour.OperatorController.Add(animation_next);
            
            // swing_jump and hang_jump receive the two shared jump animations but not sfx_jump or
            // vfx_jump.
            swingJumpBehaviour.OperatorController.Add(animation_jump);
            swingJumpBehaviour.OperatorController.Add(animation_next);

            hangJumpBehaviour.OperatorController.Add(animation_jump);
            hangJumpBehaviour.OperatorController.Add(animation_next);

            // The jump sound and start effect are added only to the five numbered jumps.
            airJump_1Behaviour.OperatorController.Add(sfx_jump);
            airJump_1Behaviour.OperatorController.Add(vfx_jump);

            airJump_2Behaviour.OperatorController.Add(sfx_jump);
            airJump_2Behaviour.OperatorController.Add(vfx_jump);

            airJump_3Behaviour.OperatorController.Add(sfx_jump);
            airJump_3Behaviour.OperatorController.Add(vfx_jump);

            airJump_4Behaviour.OperatorController.Add(sfx_jump);
            airJump_4Behaviour.OperatorController.Add(vfx_jump);

            airJump_5Behaviour.OperatorController.Add(sfx_jump);
            airJump_5Behaviour.OperatorController.Add(vfx_jump);

            // animation_fall is one shared instance. It is the only operator added in this section
            // to fall and swing_fall, and is added alongside other operators on hang_fall and
            // zipline_fall.
            var animation_fall = TimeEventCreator.AnimationQueue(actor, 0, "run", 0.1f);

            airFallBehaviour.OperatorController.Add(animation_fall);
            swingFallBehaviour.OperatorController.Add(animation_fall);
            hangFallBehaviour.OperatorController.Add(animation_fall);
            // zipline_fall also carries the Jump(-0.2f) event added earlier. This is the only
            // negative scale passed to Jump in this method.
            ziplineFallBehaviour.OperatorController.Add(animation_fall);

            // default behaviour

            actor.BehaviourController.DefaultBehaviour = readyBehaviour;

            // append all

            BehaviourAppender.Append(actor, behaviours);
            // Runs after DefaultBehaviour is set to ready and after every behaviour is fully
            // configured. Append and then Load receive the complete dictionary. Load also gets the
            // path "Script/Behaviour" and the actor's m_type as a string.
            BehaviourLoader.Load(behaviours, "Script/Behaviour", actor.m_type.ToString());
        }

        /// <summary>
        /// Returns a new dictionary that maps each event the named behaviour reacts to onto a
        /// BehaviourTrans for its target. A name with no matching case falls through the switch and
        /// yields an empty dictionary, the same result as dead, goal and freeze. Every target is
        /// read with the indexer, so the dictionary must already hold every name used. Within a
        /// case, Add throws if the same event is listed twice.
        /// </summary>
        public static Dictionary<Type.EUserEvent, BehaviourTrans> BuildTransaction(
            Dictionary<string, ActorBehaviour> behaviours, ActorBehaviour behaviour)
        {
            var transaction = new Dictionary<Type.EUserEvent, BehaviourTrans>();
            // The switch matches the name exactly. Renaming a behaviour at creation without
            // renaming its case here produces an empty table for that behaviour.
            switch (behaviour.Name)
            {
                case "ready":
                    // From ready, only Fire (to normal) and Freeze lead anywhere. Damage and Goal
                    // have no entry here.
                    transaction.Add(Type.EUserEvent.Fire, new BehaviourTrans(behaviours["normal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));
                    break;
                case "normal":
                    // normal can start any of the five numbered jumps. Each jump target is paired
                    // with its own event, so Jump_n → jump_n.
                    transaction.Add(Type.EUserEvent.Jump_1,
                        new BehaviourTrans(behaviours["jump_1"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_2,
                        new BehaviourTrans(behaviours["jump_2"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_3,
                        new BehaviourTrans(behaviours["jump_3"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_4,
                        new BehaviourTrans(behaviours["jump_4"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_5,
                        new BehaviourTrans(behaviours["jump_5"], 0, float.MaxValue));
                    // normal is the only behaviour that maps Air_Rise. Both Air_Rise and Air_Fall
                    // lead to "fall".
                    transaction.Add(Type.EUserEvent.Air_Rise, new BehaviourTrans(behaviours["fall"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Air_Fall, new BehaviourTrans(behaviours["fall"], 0, float.MaxValue));

                    // The remaining entries send normal to its special states, and Damage, Goal
                    // and Freeze go to dead, goal and freeze. Every behaviour other than ready and
                    // the three event states has the same three entries.
                    transaction.Add(Type.EUserEvent.Fire_Ready,
                        new BehaviourTrans(behaviours["fire_ready"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Swing,
                        new BehaviourTrans(behaviours["swing"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Hang,
                        new BehaviourTrans(behaviours["hang"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineA,
                        new BehaviourTrans(behaviours["zipline_a"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineB,
                        new BehaviourTrans(behaviours["zipline_b"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));
                    break;
                case "jump_1":
                case "jump_2":
                case "jump_3":
                case "jump_4":
                case "jump_5":
                    // The five jump states share one table. The only difference is the second
                    // argument for the state's own event, which is 0.1f, while every other entry
                    // passes 0. For example, for "jump_3", Jump_3 → jump_3 gets 0.1f, and Jump_1,
                    // Jump_2, Jump_4 and Jump_5 get 0.
                    transaction.Add(Type.EUserEvent.Jump_1,
                        new BehaviourTrans(behaviours["jump_1"], behaviour.Name.Equals("jump_1") ? 0.1f : 0,
                            float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_2,
                        new BehaviourTrans(behaviours["jump_2"], behaviour.Name.Equals("jump_2") ? 0.1f : 0,
                            float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_3,
                        new BehaviourTrans(behaviours["jump_3"], behaviour.Name.Equals("jump_3") ? 0.1f : 0,
                            float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_4,
                        new BehaviourTrans(behaviours["jump_4"], behaviour.Name.Equals("jump_4") ? 0.1f : 0,
                            float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_5,
                        new BehaviourTrans(behaviours["jump_5"], behaviour.Name.Equals("jump_5") ? 0.1f : 0,
                            float.MaxValue));
                    // Ground returns to normal, and Air_Fall goes to the shared "fall". Jump
                    // states have no Air_Rise entry.
                    transaction.Add(Type.EUserEvent.Ground, new BehaviourTrans(behaviours["normal"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Air_Fall, new BehaviourTrans(behaviours["fall"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Fire_Ready,
                        new BehaviourTrans(behaviours["fire_ready"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Swing,
                        new BehaviourTrans(behaviours["swing"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Hang,
                        new BehaviourTrans(behaviours["hang"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineA,
                        new BehaviourTrans(behaviours["zipline_a"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineB,
                        new BehaviourTrans(behaviours["zipline_b"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));
                    break;
                case "fall":
                case "swing_fall":
                case "hang_fall":
                case "zipline_fall":
                    // The four fall states share one table: any jump, Ground, the special states
                    // and the event states. There is no Air_Fall or Air_Rise entry, so those
                    // events do not move a fall state anywhere. Every jump target passes 0.
                    transaction.Add(Type.EUserEvent.Jump_1,
                        new BehaviourTrans(behaviours["jump_1"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_2,
                        new BehaviourTrans(behaviours["jump_2"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_3,
                        new BehaviourTrans(behaviours["jump_3"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_4,
                        new BehaviourTrans(behaviours["jump_4"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_5,
                        new BehaviourTrans(behaviours["jump_5"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Ground, new BehaviourTrans(behaviours["normal"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Fire_Ready,
                        new BehaviourTrans(behaviours["fire_ready"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Swing,
                        new BehaviourTrans(behaviours["swing"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Hang,
                        new BehaviourTrans(behaviours["hang"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineA,
                        new BehaviourTrans(behaviours["zipline_a"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineB,
                        new BehaviourTrans(behaviours["zipline_b"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));
                    break;
                // fire_ready reacts to no jump, ground or fall event. Fire → fire is its only
                // non-event exit.
                case "fire_ready":
                    transaction.Add(Type.EUserEvent.Fire, new BehaviourTrans(behaviours["fire"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));

                    break;
                case "fire":
                    // fire uses the fall table plus Air_Fall → "fall". Fire has no entry, and
                    // re-firing only goes through Fire_Ready → fire_ready.
                    transaction.Add(Type.EUserEvent.Jump_1,
                        new BehaviourTrans(behaviours["jump_1"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_2,
                        new BehaviourTrans(behaviours["jump_2"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_3,
                        new BehaviourTrans(behaviours["jump_3"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_4,
                        new BehaviourTrans(behaviours["jump_4"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_5,
                        new BehaviourTrans(behaviours["jump_5"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Ground, new BehaviourTrans(behaviours["normal"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Fire_Ready,
                        new BehaviourTrans(behaviours["fire_ready"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Swing,
                        new BehaviourTrans(behaviours["swing"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Hang,
                        new BehaviourTrans(behaviours["hang"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineA,
                        new BehaviourTrans(behaviours["zipline_a"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineB,
                        new BehaviourTrans(behaviours["zipline_b"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Air_Fall, new BehaviourTrans(behaviours["fall"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));

                    break;
                case "swing":
                    // swing has no Ground or jump entries. Fire goes to swing_jump, and Air_Fall
                    // keeps the actor in the swing family through swing_fall.
                    transaction.Add(Type.EUserEvent.Fire,
                        new BehaviourTrans(behaviours["swing_jump"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Air_Fall,
                        new BehaviourTrans(behaviours["swing_fall"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));

                    break;
                case "hang":
                    // hang mirrors swing: Fire → hang_jump, Air_Fall → hang_fall.
                    transaction.Add(Type.EUserEvent.Fire,
                        new BehaviourTrans(behaviours["hang_jump"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Air_Fall,
                        new BehaviourTrans(behaviours["hang_fall"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));

                    break;
                case "swing_jump":
                    // swing_jump has fire's table, except Air_Fall goes to swing_fall instead of
                    // "fall". A fall after a swing jump therefore stays in the swing family.
                    transaction.Add(Type.EUserEvent.Jump_1,
                        new BehaviourTrans(behaviours["jump_1"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_2,
                        new BehaviourTrans(behaviours["jump_2"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_3,
                        new BehaviourTrans(behaviours["jump_3"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_4,
                        new BehaviourTrans(behaviours["jump_4"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_5,
                        new BehaviourTrans(behaviours["jump_5"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Ground, new BehaviourTrans(behaviours["normal"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Fire_Ready,
                        new BehaviourTrans(behaviours["fire_ready"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Swing,
                        new BehaviourTrans(behaviours["swing"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Hang,
                        new BehaviourTrans(behaviours["hang"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineA,
                        new BehaviourTrans(behaviours["zipline_a"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineB,
                        new BehaviourTrans(behaviours["zipline_b"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Air_Fall,
                        new BehaviourTrans(behaviours["swing_fall"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));

                    break;
                case "hang_jump":
                    // hang_jump mirrors swing_jump, with Air_Fall going to hang_fall.
                    transaction.Add(Type.EUserEvent.Jump_1,
                        new BehaviourTrans(behaviours["jump_1"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_2,
                        new BehaviourTrans(behaviours["jump_2"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_3,
                        new BehaviourTrans(behaviours["jump_3"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_4,
                        new BehaviourTrans(behaviours["jump_4"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_5,
                        new BehaviourTrans(behaviours["jump_5"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Ground, new BehaviourTrans(behaviours["normal"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Fire_Ready,
                        new BehaviourTrans(behaviours["fire_ready"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Swing,
                        new BehaviourTrans(behaviours["swing"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Hang,
                        new BehaviourTrans(behaviours["hang"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineA,
                        new BehaviourTrans(behaviours["zipline_a"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineB,
                        new BehaviourTrans(behaviours["zipline_b"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Air_Fall,
                        new BehaviourTrans(behaviours["hang_fall"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));

                    break;
                case "zipline_a":
                    // zipline_a includes entries back to itself (ZiplineA → zipline_a) and to
                    // zipline_b. It is the only zipline state where Fire leads to zipline_fall,
                    // alongside Air_Fall.
                    transaction.Add(Type.EUserEvent.Jump_1,
                        new BehaviourTrans(behaviours["jump_1"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_2,
                        new BehaviourTrans(behaviours["jump_2"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_3,
                        new BehaviourTrans(behaviours["jump_3"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_4,
                        new BehaviourTrans(behaviours["jump_4"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_5,
                        new BehaviourTrans(behaviours["jump_5"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Ground, new BehaviourTrans(behaviours["normal"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Fire_Ready,
                        new BehaviourTrans(behaviours["fire_ready"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Swing,
                        new BehaviourTrans(behaviours["swing"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Hang,
                        new BehaviourTrans(behaviours["hang"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineA,
                        new BehaviourTrans(behaviours["zipline_a"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineB,
                        new BehaviourTrans(behaviours["zipline_b"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Fire,
                        new BehaviourTrans(behaviours["zipline_fall"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Air_Fall,
                        new BehaviourTrans(behaviours["zipline_fall"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));

                    break;
                case "zipline_b":
                    // zipline_b has zipline_a's table without the Fire entry. Only Air_Fall takes
                    // it to zipline_fall.
                    transaction.Add(Type.EUserEvent.Jump_1,
                        new BehaviourTrans(behaviours["jump_1"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_2,
                        new BehaviourTrans(behaviours["jump_2"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_3,
                        new BehaviourTrans(behaviours["jump_3"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_4,
                        new BehaviourTrans(behaviours["jump_4"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Jump_5,
                        new BehaviourTrans(behaviours["jump_5"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Ground, new BehaviourTrans(behaviours["normal"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Fire_Ready,
                        new BehaviourTrans(behaviours["fire_ready"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Swing,
                        new BehaviourTrans(behaviours["swing"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Hang,
                        new BehaviourTrans(behaviours["hang"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineA,
                        new BehaviourTrans(behaviours["zipline_a"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.ZiplineB,
                        new BehaviourTrans(behaviours["zipline_b"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Air_Fall,
                        new BehaviourTrans(behaviours["zipline_fall"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Damage,
                        new BehaviourTrans(behaviours["dead"], 0, float.MaxValue));
                    transaction.Add(Type.EUserEvent.Goal,
                        new BehaviourTrans(behaviours["goal"], 0, float.MaxValue));

                    transaction.Add(Type.EUserEvent.Freeze,
                        new BehaviourTrans(behaviours["freeze"], 0, float.MaxValue));
                    break;
                case "dead":
                    // dead, goal and freeze deliberately add nothing, so their tables stay empty.
                    break;
                case "goal":
                    break;
                case "freeze":
                    break;
            }

            // The caller receives the new dictionary. Each call builds a separate one, even for
            // names that share a case.
            return transaction;
        }
    }
}
