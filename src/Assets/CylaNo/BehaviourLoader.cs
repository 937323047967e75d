/*
 * Reads a behaviour data file from base_path/name and fills existing behaviours with operators.
 * Each entry is matched by name against the dictionary, and names with no match are logged and
 * skipped. Each operator record goes through IOperator.NewOperator by hash, and records with no
 * matching operator are skipped. The rest get the behaviour's actor, load their data, and are
 * added to the behaviour's OperatorController in file order.
 */
using System.Collections.Generic;
using UnityEngine;
using Type = CylaNo.Type;

namespace CylaNo
{
    public static class BehaviourLoader
    {
        public static void Load(Dictionary<string, ActorBehaviour> behaviours, string base_path, string name)
        {
            string path = base_path + "/" + name;

            x2bBehaviour x2b = new x2bBehaviour();
            x2b.Load(path);

            for (int i = 0; i < x2b.m_behaviour.Count; ++i)
            {
                x2bBehaviour_data data = x2b.m_behaviour[i];

                if (false == behaviours.ContainsKey(data.m_name))
                {
                    Debug.LogError("BehaviourLoader.Load ( false == behaviours.ContainsKey( behaviour_name ) ) : " + data.m_name);
                    continue;
                }

                LoadOperators(behaviours[data.m_name], data);
            }

            x2b = null;
        }

        public static void LoadOperators(ActorBehaviour behaviour, x2bBehaviour_data x2b)
        {
            for (int i = 0; i < x2b.m_op.Count; ++i)
            {
                x2bBehaviour_op op = x2b.m_op[i];

                // A hash that NewOperator cannot map gives null and is skipped without logging.
                IOperator actor_op = IOperator.NewOperator(op.m_hash);
                if (null == actor_op)
                {
                    continue;
                }

                // The actor is assigned before Load, so the operator's Load can already use it.
                actor_op.Actor = behaviour.Actor;
                actor_op.Load(op);

                behaviour.OperatorController.Add(actor_op);
            }
        }

    }
}
