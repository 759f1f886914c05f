/*
 * Grid nodes with their neighbour links and spawn markers, pooled node ranges, and the split of a
 * node set into linked zones. SplitConnexZones fills a caller's list with pooled NodeRange
 * objects, one per connected group, and FreeAndClear gives them all back, so the two are meant to
 * be used as a pair around each use of the ranges.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;
using Values;

namespace Rentetor.MetalSlug
{
    public static class NodeExt
    {
        /// <summary>
        /// The plain average of the elevated positions. East's nine nodes give (4, 0.5, 1).
        /// </summary>
        public static Vector3 Barycentre(this List<Node> nodes)
        {
            var sum = new Vector3();
            foreach (Node node in nodes) { sum += node.ElevatedPosition; }
            return sum / nodes.Count;
        }
    }
}

namespace Rentetor.MetalSlug.Pathfinding
{
    public enum EDirection { NORTH, EAST, SOUTH, WEST }

    public class Node
    {
        public Node(Vector3 elevatedPosition) => ElevatedPosition = elevatedPosition;

        public Vector3 ElevatedPosition { get; }
        /// <summary>
        /// Links are only what callers add; Node itself does not keep them symmetric.
        /// </summary>
        public List<Node> Neighbours { get; } = new();
        public SpecialSpawnData SpecialSpawn { get; set; }
    }

    /// <summary>
    /// A pooled set of nodes.
    /// </summary>
    public class NodeRange : List<Node>
    {
        public event Action OnUpdate;

        public static NodeRange Get() => ObjectPool<NodeRange>.Get();

        /// <summary>
        /// The range is cleared first so the next Get starts empty.
        /// </summary>
        public void Free()
        {
            Clear();
            ObjectPool<NodeRange>.Return(this);
        }

        public void CallUpdateCallback() => OnUpdate?.Invoke();
    }

    public class NodeReference : ObjectReference<Node> { }
    public class NodeRangeReference : ObjectReference<NodeRange> { }
    public class NodeListValue : ListValue<Node> { }
    public class NodeRangeList : ListValue<NodeRange> { }

    public static class FrontierRangeComputer
    {
        // One pooled range per group of linked nodes.
        public static void SplitConnexZones(List<Node> nodes, List<NodeRange> ranges)
        {
            // Only nodes in the given list can join a zone, so links to nodes outside it are not
            // followed.
            var left = new HashSet<Node>(nodes);
            foreach (Node seed in nodes)
            {
                // A node already taken by an earlier zone is skipped, so each node lands in
                // exactly one range.
                if (!left.Remove(seed)) { continue; }
                NodeRange range = NodeRange.Get();
                range.Add(seed);
                // Breadth-first flood: the loop reads Count each pass, so nodes added during the
                // scan are visited too. From the grid, (0,0), (1,0) and (3,0) give two ranges,
                // [(0,0), (1,0)] and [(3,0)].
                for (int i = 0; i < range.Count; i++)
                {
                    foreach (Node neighbour in range[i].Neighbours)
                    {
                        if (left.Remove(neighbour)) { range.Add(neighbour); }
                    }
                }
                // Ranges are appended to whatever the list already holds, so callers clear it
                // first with FreeAndClear.
                ranges.Add(range);
            }
        }

        public static void FreeAndClear(this List<NodeRange> ranges)
        {
            ranges.ForEach(range => range.Free());
            ranges.Clear();
        }
    }
}
