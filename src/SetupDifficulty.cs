/*
 * Writes the configured difficulty setting into the shared difficulty reference through
 * SafeSetObject. The step runs synchronously and returns false with no routine.
 */
using Rentetor.MetalSlug.Difficulty;
using Rentetor.Tools.FSM;
using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Introduction
{
    [CreateAssetMenu(fileName = "SetupDifficulty.flow.asset", menuName = "MetalSlug/Tutorials/SetupDifficulty")]
    internal class SetupDifficulty : FlowPostProcessor
    {
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = null;
            _difficultyReference.SafeSetObject(_difficulty);
            return false;
        }

        [SerializeField] private DifficultySettingReference _difficultyReference = default;
        [SerializeField] private DifficultySetting _difficulty = default;
    }
}
