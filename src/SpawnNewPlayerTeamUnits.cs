/*
 * Spawns extra player units during the tactic map flow and drops them into place. Each configured
 * teammate takes the next usable spawn node, is added to the party save, and is created by the
 * factory. Once every unit has spawned, the camera focus and one drop-in animation per unit start
 * together. Restoring characters and forcing the party then run while those animations play, and
 * the routine waits for all of them at the end.
 */
using Rentetor.MetalSlug.Fx;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.PlayerRun;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using Values;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Node = Rentetor.MetalSlug.Pathfinding.Node;
using Direction = Rentetor.MetalSlug.Pathfinding.EDirection;

namespace Rentetor.Tools.Tutorials.Introduction
{
    internal class SpawnNewPlayerTeamUnits : FlowPostProcessor
    {
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            var teamMates = _teamUnits.SafeGetValue();
            // A null or empty teammate list gives no routine.
            if (teamMates.IsNullOrEmpty()) { postProcess = null; return false; }
            postProcess = SpawnAndReveal(teamMates);
            return postProcess != null;
        }
        
        private IEnumerator SpawnAndReveal(List<CharacterMissionConfig> teamMates)
        {
            var map = _flow.TacticMap;
            // Taken once, before any spawn, so every spawn is checked against the same room.
            var lastRoom = map.RevealedRoomsContext.RevealedRooms.Last();
            
            var save = _save.Safe();
            using LockUpdateScope lockSave = save?.LockUpdate();
            using (map.PoolPlayerSpawnsDirections(out Dictionary<Node, Direction> spawns))
                using (PoolableList<CharacterInstance>.Pool(out var instances))
                    using (PoolableList<Node>.Pool(out var nodes))
                        using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (CharacterMissionConfig mate in teamMates)
                {
                    if (!TryPopValidSpawn(map, lastRoom, spawns, out var node, out var direction))
                    {
                        // Running out of valid spawns ends the loop; units already spawned are
                        // still revealed and the party restored.
                        break;
                    }
                    
                    // The unit goes into the save before its spawn routine runs.
                    save?.AddUnit(mate);
                    
                    using (var poolableWrapper = PoolableWrapper<CharacterInstance>.Pool())
                    {
                        // The factory fills poolableWrapper, so value is read only after this
                        // yield resumes.
                        yield return _factory.SpawnPlayerUnit(map, mate, direction, node, poolableWrapper);
                        var agent = poolableWrapper.value;

                        if (_initAfterSpawn) { yield return agent.NewTurn(); }
                        // The no-duplicate adds keep a unit or node from being revealed or focused
                        // twice.
                        instances.AddNotNullNoDuplicate(agent);
                        nodes.AddNotNullNoDuplicate(node);
                    }
                }

                if (_focus)
                {
                    // Started here, not awaited, so the camera moves while the units drop in.
                    // WaitForRoutines below collects it.
                    CoroutineHelper.StartAndAddRoutine(_flow.Camera.FocusTargets(nodes, _focusImmediate), routines);
                }
                
                foreach (CharacterInstance agent in instances)
                {
                    CoroutineHelper.StartAndAddRoutine(Reveal(agent), routines);
                }
                
                // Runs while the reveal routines play.
                yield return _flow.RestoreCharacters();
                yield return _flow.ForceSetParty();
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        /// <summary>
        /// Pulls spawn entries until one is usable and removes each tried entry, so a failed node
        /// is never retried. Each recursive call therefore sees a smaller dictionary. Example with
        /// room filtering on: A is occupied, B is free in another room, C is free in the last room.
        /// A and B are discarded, and C is returned. A null key from First() ends the search with
        /// false.
        /// </summary>
        private bool TryPopValidSpawn(TacticMapGraph tacticMap, TacticMapRoom lastRoom, Dictionary<Node, Direction> spawns, out Node node, out Direction direction)
        {
            var spawn = spawns.First();
            node = spawn.Key;
            direction = spawn.Value;
            if (node == null) { return false; }
            
            // Removed before the checks, so even the node returned is gone from spawns.
            spawns.Remove(node);
            if (!tacticMap.IsNodeFree(node))
            {
                return TryPopValidSpawn(tacticMap, lastRoom, spawns, out node, out direction);
            }
            
            if (!_spawnFromLastRevealedRoomOnly) { return true; }
            
            var nodeRoom = tacticMap.GetNodeRoom(node);
            if (lastRoom == nodeRoom) { return true; }
            return TryPopValidSpawn(tacticMap, lastRoom, spawns, out node, out direction);
        }

        private IEnumerator Reveal(CharacterInstance agent)
        {
            var transform = agent.transform;
            // Lifts the unit by _verticalOffset so it can fall onto its node.
            transform.SetPosY(transform.position.y + _verticalOffset);
            agent.Show();

            // The effect is placed at the landing point and disposed only after it has played.
            using (FxConfig fx = _onTouchGroundFx.Get(agent.CurrentNode.ElevatedPosition))
            {
                // Moves the unit to the node's elevated position over _revealDuration, shaped by
                // _revealCurve, before the touch-ground effect plays.
                yield return transform.LerpPosition(_revealDuration, agent.CurrentNode.ElevatedPosition, _revealCurve);
                yield return FxPlayer.Play(fx);
            }
        }
        
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private TacticMapFactory _factory = default;
        [SerializeField] private PartySaveData _save = default;
        [SerializeField] private CharacterParty _teamUnits = default;
        [SerializeField] private FxHandle _onTouchGroundFx = default;
        [SerializeField] private FloatValueRef _verticalOffset = default;
        [SerializeField] private CurveValueRef _revealCurve = default;
        [SerializeField] private FloatValueRef _revealDuration = default;
        [SerializeField] private bool _spawnFromLastRevealedRoomOnly = true;
        [SerializeField] private bool _initAfterSpawn = true;
        [SerializeField] private bool _focus = true;
        [SerializeField] private bool _focusImmediate = false;
    }
}
