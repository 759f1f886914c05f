/*
 * Resets the tactic map flow and prepares a tutorial mission. It clears the flow, synchronises the
 * player party with the template party, points the mission reference at the configured sheet, and
 * rebuilds the party save from the template's characters. The work happens inside PostProcess,
 * which returns false.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.PlayerRun;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using Values;
using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Introduction
{
    internal class SetupTutorialMission : FlowPostProcessor
    {
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            _flow.ClearAll(true);
            postProcess = CoroutineHelper.Null;
            _playerParty.SafeSynchronize(_template.SafeGetValue());
            _reference.SafeSetObject(_sheet);
            
            // Clearing first means the save afterwards holds the template characters added below,
            // not units from before.
            _save.Clear();
            
            foreach (var character in _template.SafeGetValue())
            {
                _save.AddUnit(character);
            }
            
            return false;
        }

        [SerializeField] private PartySaveData _save = default;
        [SerializeField] private CharacterParty _template = default;
        [SerializeField] private CharacterParty _playerParty = default;
        [SerializeField] private MissionSheet _sheet = default;
        [SerializeField] private MissionSheetReference _reference = default;
        [SerializeField] private TacticMapFlowManager _flow = default;
    }
}
