/*
 * Records a misc entry on the tactic map and runs no routine. If _flow.Safe() gives null, nothing
 * is recorded.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Introduction
{
    internal class HistoryRecordMisc : FlowPostProcessor
    {
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            _flow.Safe()?.TacticMap.RecordMisc();
            postProcess = null;
            return false;
        }

        [SerializeField] private TacticMapFlowManager _flow = default;
    }
}
