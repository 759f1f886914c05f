/*
 * Map flow, objectives and special-action rects. The flow manager works through the map graph it
 * holds: it reveals rooms and shows the units standing in them, resets history and revealed rooms,
 * spawns missing units from the save, and copies the map's units into the player party.
 * ObjectivesContext answers each category from a set override, else from the referenced mission
 * sheet. SpecialActionElement reports a button's world rect only while its GameObject is active.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.PlayerRun;
using Rentetor.MetalSlug.TacticMap.Objectives;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// Runs the map's flow: reveals rooms, resets the map, and restores the party from the save.
    /// </summary>
    public class TacticMapFlowManager : ScriptableObject
    {
        public TacticMapGraph TacticMap => _tacticMap;
        public TacticMapCamera Camera => _camera;
        public ObjectivesContext Objectives => _objectives;

        // Null when the last revealed room has no unrevealed neighbour that way.
        public IEnumerator ForceReveal(EDirection direction, bool initSpawnedUnits, bool resetCamera)
        {
            List<TacticMapRoom> revealed = _tacticMap.RevealedRoomsContext.RevealedRooms;
            // Example: with only West revealed, EAST finds East and returns its reveal. Asked
            // again after that, East is already revealed and the result is null.
            if (!revealed.Last().Neighbours.TryGetValue(direction, out TacticMapRoom room) || revealed.Contains(room)) { return null; }
            return Reveal(room, initSpawnedUnits, resetCamera);
        }

        private IEnumerator Reveal(TacticMapRoom room, bool initSpawnedUnits, bool resetCamera)
        {
            // The room counts as revealed as soon as the routine starts, before any unit is shown.
            _tacticMap.RevealedRoomsContext.RevealedRooms.Add(room);
            foreach (CharacterInstance unit in _tacticMap.Units)
            {
                if (!room.Nodes.Contains(unit.CurrentNode)) { continue; }
                unit.Show();
                // NewTurn is itself a routine, so yielding it here is what actually sets the unit
                // able to act.
                if (initSpawnedUnits) { yield return unit.NewTurn(); }
            }
            // The camera glides to the room's centre, which for East is (4, 0.5, 1).
            if (resetCamera) { yield return _camera.FocusTargets(room.Nodes, false); }
        }

        public void ClearAll(bool destroyUnits)
        {
            _tacticMap.History.Clear();
            List<TacticMapRoom> revealed = _tacticMap.RevealedRoomsContext.RevealedRooms;
            revealed.Clear();
            // After a reset only the graph's first room is revealed.
            revealed.Add(_tacticMap.Rooms.First());
            if (!destroyUnits) { return; }
            // Units are destroyed and the list emptied only when asked; otherwise they stay on the
            // map.
            _tacticMap.Units.ForEach(unit => Destroy(unit.gameObject));
            _tacticMap.Units.Clear();
        }

        public IEnumerator RestoreCharacters()
        {
            foreach (CharacterMissionConfig unit in _save.Units)
            {
                // Configs already on the map are skipped, so calling this twice spawns no
                // duplicates.
                if (!_tacticMap.Units.Exists(instance => instance.Config == unit))
                {
                    // Restored units get no node, the default NORTH facing and no result holder,
                    // so they start hidden and off the map.
                    yield return _factory.SpawnPlayerUnit(_tacticMap, unit, default, null, null);
                }
            }
        }

        public IEnumerator ForceSetParty()
        {
            // Party values become the units' configs in map order, and the instance list follows
            // the same order.
            _playerParty.Synchronize(_tacticMap.Units.ConvertAll(unit => unit.Config));
            _playerParty.Instances.Synchronize(_tacticMap.Units);
            yield break;
        }

        [SerializeField] private TacticMapGraph _tacticMap = default;
        [SerializeField] private TacticMapCamera _camera = default;
        [SerializeField] private ObjectivesContext _objectives = default;
        [SerializeField] private CharacterParty _playerParty = default;
        [SerializeField] private PartySaveData _save = default;
        [SerializeField] private TacticMapFactory _factory = default;
    }
}

namespace Rentetor.MetalSlug.TacticMap.Objectives
{
    /// <summary>
    /// The mission's objective per category: the override when one is set, else the current mission sheet's.
    /// </summary>
    public class ObjectivesContext : LockableUpdateObject
    {
        public MissionObjective GetObjective(EMissionRewardCategory category) =>
            _overrides.TryGetValue(category, out SOverride<MissionObjective> value) && value.Override ? value.Value : _mission.SafeGetObject()?.GetObjective(category);

        public void SetOverride(EMissionRewardCategory category, SOverride<MissionObjective> value)
        {
            _overrides[category] = value;
            // Goes through the lockable callback, so inside a lock several overrides produce a
            // single update.
            CallUpdateCallback();
        }

        [SerializeField] private MissionSheetReference _mission = default;
        private readonly Dictionary<EMissionRewardCategory, SOverride<MissionObjective>> _overrides = new();
    }
}

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// A special-action button: while shown, its rect is its size around its position.
    /// </summary>
    public class SpecialActionElement : MonoBehaviour, IRectProvider
    {
        public bool TryGetWorldRect(out Rect rect)
        {
            Vector3 position = transform.position;
            // The rect is centred on the position. At (1.5, 0) with the default size it spans x 1
            // to 2 and y -0.5 to 0.5. An inactive button gives an empty rect and false.
            rect = gameObject.activeSelf ? new Rect(position.x - _width / 2f, position.y - _height / 2f, _width, _height) : default;
            return gameObject.activeSelf;
        }

        [SerializeField] private float _width = 1f;
        [SerializeField] private float _height = 1f;
    }

    public class SpecialActionElementTable : Dictionary<SpecialActionProxy, SpecialActionElement> { }
}
