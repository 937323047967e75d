/*
 * Player actor: it builds its behaviour set before the base initialization runs, ignores device
 * input while paused, and on revival restarts itself with temporary invincibility and blinking.
 */
using UnityEngine;

namespace CylaNo
{
    public class Player : Actor
    {
        public override void Initialize()
        {
            PlayerCreator.CreateBehaviour(this);
            base.Initialize();
        }

        public override void OnUpdate(float delta_time)
        {
            base.OnUpdate(delta_time);
        }

        public override void OnFixedUpdate(float fixed_delta_time)
        {
            base.OnFixedUpdate(fixed_delta_time);
        }

        public override void OnUserEvent(Type.EUserEvent evt, bool change = false)
        {
            // Only device input is dropped during pause; other events still reach the behaviours.
            if (m_pause && Type.IsDeviceInput(evt))
            {
                return;
            }
            base.OnUserEvent(evt, change);
        }

        public void OnRevival()
        {
            // The disable and enable cycle resets the actor before the two protection components
            // are added, both lasting the same revival time.
            OnDisabled();
            OnEnabled();
            AddActorComponent(ActorComponent_Invincible.New(this, Setting.m_player_revival_invincible_time));
            AddActorComponent(ActorComponent_Blink.New(this, Setting.m_player_revival_invincible_time, 0f));
        }
    }
}
