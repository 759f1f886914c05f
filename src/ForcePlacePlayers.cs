/*
 * Places the player party's character instances on the tactic map's player spawn nodes, facing
 * each spawn's direction, and then shows them. PostProcess always supplies the Routine iterator
 * and returns true. The iterator never yields a value, so all placement happens on its first step.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Introduction
{
    internal class ForcePlacePlayers : FlowPostProcessor
    {
        protected override bool PostProcess(out IEnumerator postProcess) { postProcess = Routine(); return true; }
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private CharacterParty _playerParty = default;
        
        private IEnumerator Routine()
        {
            using (_playerParty.Instances.Pool(out List<CharacterInstance> instances))
            using (_flow.TacticMap.PoolPlayerSpawnsDirections(out Dictionary<Node, EDirection> spawns))
            {
                int index = 0;
                foreach (KeyValuePair<Node, EDirection> spawn in spawns)
                {
                    // Instances are matched to spawns in dictionary enumeration order. With 3
                    // instances and 5 spawns, the fourth spawn stops the loop, and both pooled
                    // collections are still disposed.
                    if (index >= instances.Count) { yield break; }
                    
                    CharacterInstance agent = instances[index];
                    index++;
                    agent.SetNode(spawn.Key);
                    
                    CharacterInstanceView agentView = agent.View;
                    agentView.ResetDirection(spawn.Value);
                    agentView.Show();
                    // Runs only after the node, facing and visibility are set.
                    agent.CallUpdateCallback();
                }
            }
        }
    }
}
