/*
 * Sets the run-animation parameters of each player actor's "normal" behaviour. Append picks a
 * per-type routine from the actor's m_type. That routine passes the actor's "run" AnimationState
 * and a fixed list of values to NormalBehaviour.SetParam. The dictionary must already hold a
 * NormalBehaviour under "normal", and the actor's Animation must have a "run" state. A missing key
 * throws, and an entry of another type becomes null through the as cast.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CylaNo
{
    public static class BehaviourAppender
    {
        public static void Append(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            // There is one case for each of the sixteen player types. Several types share
            // identical value lists, so a change to one list does not carry over to the others.
            switch (actor.m_type)
            {
                case Type.EActor.Player_1: Append_Player_1(actor, behaviours); break;
                case Type.EActor.Player_2: Append_Player_2(actor, behaviours); break;
                case Type.EActor.Player_3: Append_Player_3(actor, behaviours); break;
                case Type.EActor.Player_4: Append_Player_4(actor, behaviours); break;
                case Type.EActor.Player_5: Append_Player_5(actor, behaviours); break;
                case Type.EActor.Player_6: Append_Player_6(actor, behaviours); break;
                case Type.EActor.Player_7: Append_Player_7(actor, behaviours); break;
                case Type.EActor.Player_8: Append_Player_8(actor, behaviours); break;
                case Type.EActor.Player_9: Append_Player_9(actor, behaviours); break;
                case Type.EActor.Player_10: Append_Player_10(actor, behaviours); break;
                case Type.EActor.Player_11: Append_Player_11(actor, behaviours); break;
                case Type.EActor.Player_12: Append_Player_12(actor, behaviours); break;
                case Type.EActor.Player_13: Append_Player_13(actor, behaviours); break;
                case Type.EActor.Player_14: Append_Player_14(actor, behaviours); break;
                case Type.EActor.Player_15: Append_Player_15(actor, behaviours); break;
                case Type.EActor.Player_16: Append_Player_16(actor, behaviours); break;
                // Unknown actor types are only logged, and the behaviours are left unchanged.
                default:
                    {
                        Debug.LogError("BehaviourAppender.Append : " + actor.m_type);
                    }
                    break;
            }
        }

        private static void Append_Player_1(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                // The "normal" entry is read by key with a cast. If the entry is missing, the
                // indexer throws before SetParam is reached.
                var behaviour = behaviours["normal"] as NormalBehaviour;
                // Two ascending values 0.5 apart. Player_4, 13, 14 and 15 use the same pair.
                behaviour.SetParam(actor.Animation["run"], 0.17f, 0.67f);
            }
        }

        private static void Append_Player_2(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                // Three ascending values with gaps of 0.32 and 0.34. This is the only list with
                // three values.
                behaviour.SetParam(actor.Animation["run"], 0.05f, 0.37f, 0.71f);
            }
        }

        private static void Append_Player_3(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                // Six ascending values about a sixth apart, from 0.085 to 0.925. Player_5, 7, 8, 9
                // and 10 use the same list.
                behaviour.SetParam(actor.Animation["run"], 0.085f, 0.25f, 0.425f, 0.585f, 0.75f, 0.925f);
            }
        }

        private static void Append_Player_4(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                behaviour.SetParam(actor.Animation["run"], 0.17f, 0.67f);
            }
        }

        private static void Append_Player_5(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                behaviour.SetParam(actor.Animation["run"], 0.085f, 0.25f, 0.425f, 0.585f, 0.75f, 0.925f);
            }
        }

        private static void Append_Player_6(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                // Four values spaced evenly 0.25 apart, starting at 0.12.
                behaviour.SetParam(actor.Animation["run"], 0.12f, 0.37f, 0.62f, 0.87f);
            }
        }

        private static void Append_Player_7(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                behaviour.SetParam(actor.Animation["run"], 0.085f, 0.25f, 0.425f, 0.585f, 0.75f, 0.925f);
            }
        }

        private static void Append_Player_8(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                behaviour.SetParam(actor.Animation["run"], 0.085f, 0.25f, 0.425f, 0.585f, 0.75f, 0.925f);
            }
        }

        private static void Append_Player_9(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                behaviour.SetParam(actor.Animation["run"], 0.085f, 0.25f, 0.425f, 0.585f, 0.75f, 0.925f);
            }
        }

        private static void Append_Player_10(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                behaviour.SetParam(actor.Animation["run"], 0.085f, 0.25f, 0.425f, 0.585f, 0.75f, 0.925f);
            }
        }

        private static void Append_Player_11(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                // Two values 0.575 apart, which is a wider gap than the 0.5 used by the other
                // two-value types.
                behaviour.SetParam(actor.Animation["run"], 0.2f, 0.775f);
            }
        }

        private static void Append_Player_12(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                // The same six-value spacing as Player_3, with most values 0.025 earlier. The
                // fourth value is 0.02 earlier.
                behaviour.SetParam(actor.Animation["run"], 0.06f, 0.225f, 0.4f, 0.565f, 0.725f, 0.9f);
            }
        }

        private static void Append_Player_13(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                behaviour.SetParam(actor.Animation["run"], 0.17f, 0.67f);
            }
        }

        private static void Append_Player_14(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                behaviour.SetParam(actor.Animation["run"], 0.17f, 0.67f);
            }
        }

        private static void Append_Player_15(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                behaviour.SetParam(actor.Animation["run"], 0.17f, 0.67f);
            }
        }

        private static void Append_Player_16(Actor actor, Dictionary<string, ActorBehaviour> behaviours)
        {
            {
                var behaviour = behaviours["normal"] as NormalBehaviour;
                // The same even 0.25 spacing as Player_6, with each value 0.04 earlier.
                behaviour.SetParam(actor.Animation["run"], 0.08f, 0.33f, 0.58f, 0.83f);
            }
        }
    }
}
