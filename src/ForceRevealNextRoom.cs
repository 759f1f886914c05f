/*
 * Hands back the flow manager's ForceReveal routine, built from the configured direction,
 * unit-initialisation flag and camera-reset flag. It reports true only when a routine was
 * produced.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Introduction
{
    internal class ForceRevealNextRoom : FlowPostProcessor
    {
        protected override bool PostProcess(out IEnumerator postProcess) { postProcess = _flow.ForceReveal(_direction, _initSpawnedUnits, _resetCamera); return postProcess != null; }
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private EDirection _direction = default;
        [SerializeField] private bool _initSpawnedUnits = true;
        [SerializeField] private bool _resetCamera = true;
    }
}
