/*
 * A tutorial condition that is met on any frame where at least one referenced input action was
 * performed. It can be created as an asset from Unity's Create menu.
 */
using Rentetor.Tools.Inputs;
using Rentetor.Tools.Tutorials.Flow;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.Tools.Tutorials.Introduction
{
    [CreateAssetMenu(fileName = "TutorialInputActionCondition.condition.asset", menuName = "Rentetor/Tutorials/TutorialInputActionCondition")]
    internal class TutorialInputActionCondition : TutorialValidatorCondition
    {
        public override bool Evaluate()
        {
            return TryGetPerformedAction(out _);
        }

        protected override void UpdateController(TutorialStateContext context)
        {
            // Requests validation on the frame an action fires. Otherwise it leaves the context
            // untouched.
            if (!TryGetPerformedAction(out _)) { return; }
            context.RequestValidate();
        }

        private bool TryGetPerformedAction(out InputAction performed)
        {
            performed = null;
            // A null _actions reference or an empty list counts as nothing performed.
            var actionReferences = _actions?.GetValue;
            if (actionReferences.IsNullOrEmpty()) { return false; }

            foreach (InputActionReference reference in actionReferences)
            {
                // Null references and actions with no action are skipped. The first action
                // performed this frame wins.
                if (reference?.action == null || !reference.action.WasPerformedThisFrame()) { continue; }
                performed = reference.action;
                return true;
            }
            
            return false;
        }

        [SerializeField] private InputActionListValueRef _actions = default;
    }
}
