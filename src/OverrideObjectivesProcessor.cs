/*
 * Sets the main and secondary objective overrides on the flow's objectives context as a
 * synchronous step, with no routine. It can be created as an asset from Unity's Create menu.
 */
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Objectives;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Introduction
{
    [CreateAssetMenu(fileName = "OverrideObjectivesProcessor.flow.asset", menuName = "Rentetor/Tutorials/OverrideObjectivesProcessor")]
    internal class OverrideObjectivesProcessor : FlowPostProcessor
    {
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = null;
            
            ObjectivesContext objectivesContext = _flow.Objectives;
            // Without an objectives context, neither override is applied.
            if (objectivesContext == null) { return false; }
            
            // Both overrides are set inside one LockUpdate scope, which is disposed only after the
            // second override.
            using (objectivesContext.LockUpdate())
            {
                objectivesContext.SetOverride(EMissionRewardCategory.MAIN, _main);
                objectivesContext.SetOverride(EMissionRewardCategory.SECONDARY, _secondary);
            }
            
            return false;
        }

        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private SOverride<MissionObjective> _main = default;
        [SerializeField] private SOverride<MissionObjective> _secondary = default;
    }
}
