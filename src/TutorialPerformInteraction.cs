/*
 * Extends the node-selection condition so the valid nodes are the interaction context's current
 * targets. It runs after the base update.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools.Tutorials.Flow;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Introduction
{
    [CreateAssetMenu(fileName = "TutorialPerformInteraction.condition.asset", menuName = "Rentetor/Tutorials/TutorialPerformInteraction")]
    internal class TutorialPerformInteraction : TutorialSelectNode
    {
        protected override void UpdateController(TutorialStateContext context)
        {
            base.UpdateController(context);
            List<Node> targets = _context.SafeGetObject()?.ValidTargets;
            // With no context or no targets, the nodes set by the base update are left as they
            // are.
            if (targets.IsNullOrEmpty()) { return; }
            SetupValidNodes(targets);
        }

        [SerializeField] private InteractibleContextReference _context = default;
    }
}
