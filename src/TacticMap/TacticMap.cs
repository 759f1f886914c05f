/*
 * The map's runtime model: rooms of nodes with spawn points and neighbour links, the units
 * standing on them, a history of position snapshots, and which rooms are revealed. Spawn and
 * special-spawn queries look only at revealed rooms and hand back pooled collections that the
 * caller must dispose. The factory creates hidden units; the flow shows them and the camera glides
 * to rooms. Several members are routines that do nothing until a caller iterates them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools.Extensions;
using UnityEngine;
using Values;

namespace Rentetor.MetalSlug.TacticMap
{
    public class CharacterMissionConfig : ScriptableObject
    {
        public CharacterSheet Sheet => _sheet;

        [SerializeField] private CharacterSheet _sheet = default;
    }

    public class CharacterParty : ListValue<CharacterMissionConfig>
    {
        public List<CharacterInstance> Instances { get; } = new();
    }

    /// <summary>
    /// A unit on the map: its config, the node it stands on, and whether it may act this turn.
    /// </summary>
    public class CharacterInstance : MonoBehaviour
    {
        public event Action OnUpdate;

        public CharacterMissionConfig Config { get; set; }
        /// <summary>
        /// Read through the config on every access, so it follows whatever config the unit holds.
        /// </summary>
        public CharacterSheet Sheet => Config.Sheet;
        public Node CurrentNode { get; private set; }
        public bool CanAct { get; private set; }
        /// <summary>
        /// Fetched with GetComponent on each access, not cached.
        /// </summary>
        public CharacterInstanceView View => gameObject.GetComponent<CharacterInstanceView>();

        public void SetNode(Node node)
        {
            CurrentNode = node;
            // The unit's transform jumps to the node's elevated position, such as (4, 0.5, 0) for
            // node (4, 0).
            transform.position = node.ElevatedPosition;
        }

        public void Show() => View.Show();

        /// <summary>
        /// As a routine, the unit can act only after a caller iterates it; calling NewTurn alone
        /// changes nothing.
        /// </summary>
        public IEnumerator NewTurn()
        {
            CanAct = true;
            yield break;
        }

        public void CallUpdateCallback() => OnUpdate?.Invoke();
    }

    public class CharacterInstanceView : MonoBehaviour
    {
        public EDirection Direction { get; private set; }
        public void ResetDirection(EDirection direction) => Direction = direction;
        public void Show() => gameObject.SetActive(true);
    }

    public class TacticMapRoom
    {
        public List<Node> Nodes { get; } = new();
        public Dictionary<Node, EDirection> PlayerSpawns { get; } = new();
        public Dictionary<EDirection, TacticMapRoom> Neighbours { get; } = new();
    }

    public class RevealedRoomsContext
    {
        public List<TacticMapRoom> RevealedRooms { get; } = new();
    }

    public enum EHistoryRecordType { MISC }
    /// <summary>
    /// Positions maps each unit to its node at the time of recording. Units off the map are
    /// recorded with a null node.
    /// </summary>
    public record HistoryRecord(EHistoryRecordType Type, Dictionary<CharacterInstance, Node> Positions);

    /// <summary>
    /// The map: its rooms, the units on it, its history, and which rooms are revealed.
    /// </summary>
    [Serializable]
    public class TacticMapGraph
    {
        public List<TacticMapRoom> Rooms { get; } = new();
        public List<CharacterInstance> Units { get; } = new();
        public List<HistoryRecord> History { get; } = new();
        public RevealedRoomsContext RevealedRoomsContext { get; } = new();

        public IDisposable PoolPlayerSpawnsDirections(out Dictionary<Node, EDirection> spawns)
        {
            // Dictionary.Add throws if the same node is a spawn in two revealed rooms. With only
            // West revealed this gives (0,0) and (0,2), both facing east.
            IDisposable scope = Poolable<Dictionary<Node, EDirection>>.Pool(out spawns);
            foreach (TacticMapRoom room in RevealedRoomsContext.RevealedRooms)
            {
                foreach (KeyValuePair<Node, EDirection> spawn in room.PlayerSpawns) { spawns.Add(spawn.Key, spawn.Value); }
            }
            return scope;
        }

        public IDisposable PoolSpecialSpawnPoints(SpecialSpawnData data, bool allowOccupied, out List<Node> nodes)
        {
            IDisposable scope = PoolableList<Node>.Pool(out nodes);
            foreach (TacticMapRoom room in RevealedRoomsContext.RevealedRooms)
            {
                foreach (Node node in room.Nodes)
                {
                    // A null data argument matches every unmarked node. Example: with a unit on
                    // (2,2) and occupied nodes not allowed, only (2,0) is returned.
                    if (node.SpecialSpawn == data && (allowOccupied || IsNodeFree(node))) { nodes.Add(node); }
                }
            }
            return scope;
        }

        public bool IsNodeFree(Node node) => !Units.Exists(unit => unit.CurrentNode == node);
        /// <summary>
        /// Returns the first room containing the node, or null.
        /// </summary>
        public TacticMapRoom GetNodeRoom(Node node) => Rooms.Find(room => room.Nodes.Contains(node));

        public void RecordMisc()
        {
            var positions = new Dictionary<CharacterInstance, Node>();
            Units.ForEach(unit => positions[unit] = unit.CurrentNode);
            History.Add(new HistoryRecord(EHistoryRecordType.MISC, positions));
        }
    }

    public class TacticMapFactory : ScriptableObject
    {
        // A new hidden unit, on the node when one is given.
        public IEnumerator SpawnPlayerUnit(TacticMapGraph map, CharacterMissionConfig config, EDirection direction, Node node, PoolableWrapper<CharacterInstance> wrapper)
        {
            // The object is made inactive before its components are added, so the unit starts
            // hidden until something calls Show. It takes the config's name.
            var unitObject = new GameObject(config.name);
            unitObject.SetActive(false);
            unitObject.AddComponent<CharacterInstanceView>().ResetDirection(direction);
            CharacterInstance unit = unitObject.AddComponent<CharacterInstance>();
            unit.Config = config;
            // Without a node, CurrentNode stays null and the unit stays at the origin.
            if (node != null) { unit.SetNode(node); }
            map.Units.Add(unit);
            // Through the optional holder a caller can get the new unit back from the routine.
            wrapper?.value = unit;
            yield break;
        }
    }

    public class TacticMapCamera : MonoBehaviour
    {
        /// <summary>
        /// Runs on the camera's own coroutine. FocusTargets instead returns the routine for the
        /// caller to run or wait on.
        /// </summary>
        public void Focus(Vector3 position, bool immediate) => StartCoroutine(Glide(position, immediate));
        public IEnumerator FocusTargets(List<Node> nodes, bool immediate) => Glide(nodes.Barycentre(), immediate);

        /// <summary>
        /// Immediate means a zero duration, so the camera snaps to the target on the first step.
        /// </summary>
        private IEnumerator Glide(Vector3 target, bool immediate) => transform.LerpPosition(immediate ? 0f : _glideDuration, target, _curve);

        [SerializeField] private float _glideDuration = 0.5f;
        [SerializeField] private AnimationCurve _curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    }

    public class SpecialActionProxy : ScriptableObject { }
    public class SpecialActionProxyReference : ObjectReference<SpecialActionProxy> { }
    public class CharacterInstanceReference : ObjectReference<CharacterInstance> { }

    public class WeaponInstance : ScriptableObject
    {
        public WeaponSheet Sheet => _sheet;

        [SerializeField] private WeaponSheet _sheet = default;
    }
}

namespace Rentetor.MetalSlug.TacticMap.Weapons
{
    public class WeaponInstanceReference : ObjectReference<WeaponInstance> { }
}

namespace Rentetor.MetalSlug.TacticMap.Props
{
    public class InteractibleContext
    {
        public List<Node> ValidTargets { get; } = new();
    }

    public class InteractibleContextReference : ObjectReference<InteractibleContext> { }
}
