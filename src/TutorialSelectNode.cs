namespace Rentetor.Tools.Tutorials.Introduction {
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using Rentetor;
    using Rentetor.MetalSlug;
    using Rentetor.MetalSlug.LevelBuilding;
    using Rentetor.MetalSlug.Pathfinding;
    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.MetalSlug.TacticMap.Flow;
    using Rentetor.Tools.Tutorials.Flow;

    using Values;

    /// <summary>
    /// Tutorial condition that accepts only the nodes that are valid spawn points for the
    /// configured spawn data, and publishes them for highlights, tooltips and camera focus.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialSelectNode.condition.asset", menuName = "Rentetor/Tutorials/TutorialSelectNode")]
    internal class TutorialSelectNode : ATutorialReferenceCondition<Node, NodeReference> {
        /// <summary>
        /// The <see cref="TacticMapFlowManager"/> instance to use to determine the valid <see cref="Node"/>.
        /// </summary>
        [SerializeField]
        private TacticMapFlowManager _flow;
        /// <summary>
        /// The <see cref="SpecialSpawnData"/> to use to determine the valid <see cref="Node"/>
        /// </summary>
        [SerializeField]
        private SpecialSpawnData _spawn;
        /// <summary>
        /// Whether to include occupied points.
        /// </summary>
        [SerializeField]
        private bool _allowOccupied = true;
        /// <summary>
        /// The <see cref="NodeListValue"/> instance in which to store the valid <see cref="Node"/>.
        /// </summary>
        [SerializeField]
        private NodeListValue _valid;
        /// <summary>
        /// The <see cref="NodeRangeReference"/> instance in which to store the valid <see cref="Node"/> as a single <see cref="NodeRange"/>.
        /// </summary>
        [SerializeField]
        private NodeRangeReference _validRange;
        /// <summary>
        /// The <see cref="NodeRangeList"/> instance in which to store the valid <see cref="Node"/> as a list of connex <see cref="NodeRange"/>.
        /// </summary>
        [SerializeField]
        private NodeRangeList _validRanges;
        /// <summary>
        /// Moves the camera to the centre of the valid nodes whenever that set changes.
        /// </summary>
        [SerializeField]
        private bool _focus = true;
        [SerializeField]
        private NodeRangeReference _tooltipTargetsRange;
        [SerializeField]
        private SpecialSpawnData _tooltipTargetSpawn;

        /// <summary>
        /// Last published node set, kept so an unchanged set does not refocus the camera or rebuild
        /// the ranges.
        /// </summary>
        List<Node> _last;
        List<Node> Last => _last ?? (_last = new List<Node>());

        protected override void Activate(TutorialStateContext context) {
            base.Activate(context);
            // Tooltip targets fall back to the main spawn data when no tooltip spawn data is
            // assigned.
            var spawnData = _tooltipTargetSpawn.IsNotNull() ? _tooltipTargetSpawn : _spawn;
            // Both pooled lists are given back when the using blocks end, so they are only read
            // inside them.
            using(_flow.TacticMap.PoolSpecialSpawnPoints(_spawn, _allowOccupied, out var nodes))
                using(_flow.TacticMap.PoolSpecialSpawnPoints(spawnData, _allowOccupied, out var tooltipTargets)) {
                    SetupValidNodes(nodes);
                    // An empty tooltip target set falls back to the valid nodes, so tooltips
                    // always point somewhere when there is a valid node.
                    if(tooltipTargets.IsNullOrEmpty()) {
                        tooltipTargets.Synchronize(nodes);
                    }
                    SetupTooltipTargets(tooltipTargets);
                }
        }

        /// <summary>
        /// Frees the pooled ranges before resetting their references; resetting first would drop
        /// them without returning them to the pool.
        /// </summary>
        protected override void Deactivate(TutorialStateContext context) {
            // Clearing the cache lets the next activation publish again, even when it sees the
            // same nodes.
            _last?.Clear();
            _valid.Safe().Clear();
            _validRanges.SafeGetValue()?.FreeAndClear();
            _validRange.SafeGetObject()?.Free();
            _validRange.Safe()?.Reset();
            _tooltipTargetsRange.SafeGetObject()?.Free();
            _tooltipTargetsRange.Safe()?.Reset();
            base.Deactivate(context);
        }

        protected override bool Evaluate(Node value) => _valid.Contains(value);

        protected void SetupValidNodes(List<Node> nodes) {
            // An identical set in the same order is skipped; the same nodes in a different order
            // still republish.
            if(nodes.IdenticalInOrder(_last)) {
                return;
            }
            if(_focus) {
                _flow.Camera.Focus(nodes.Barycentre(), true);
            }
            Last.Synchronize(nodes);
            _valid.SafeSynchronize(nodes);
            if(_validRange.IsNotNull()) {
                // The existing range is reused when there is one, and a pooled one is taken only
                // the first time.
                var range = _validRange.Object ?? NodeRange.Get();
                range.Synchronize(nodes);
                range.CallUpdateCallback();
                _validRange.SetObject(range);
            }
            if(_validRanges.IsNull()) {
                return;
            }
            using(PoolableList<NodeRange>.Pool(out var ranges)) {
                FrontierRangeComputer.SplitConnexZones(nodes, ranges);
                // The previous zones are freed before the new ones replace them, so pooled ranges
                // are not leaked.
                _validRanges.SafeGetValue()?.FreeAndClear();
                _validRanges.SafeSynchronize(ranges);
            }
        }

        protected void SetupTooltipTargets(List<Node> tooltipTargets) {
            if(_tooltipTargetsRange.IsNotNull()) {
                var range = _tooltipTargetsRange.Object ?? NodeRange.Get();
                range.Synchronize(tooltipTargets);
                range.CallUpdateCallback();
                _tooltipTargetsRange.SetObject(range);
            }
        }
    }
}
